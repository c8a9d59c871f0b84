/*
 * Lets the user apply one frequency range, and optionally one step, to receiver channels on the
 * devices in _ListDevices. Each device is driven through a dynamic scan-control interface that
 * PluginMgr returns for its device model. SetSelectedRanges gathers the matching channels, their
 * overall frequency span and the distinct steps they offer, and shows ScanRangeEditWnd bounded by
 * that span. On confirmation it converts the chosen kHz values back to Hz and passes them to
 * SetScanRanges, which calls SetScanRange for each device. A menu handler instead applies a
 * predefined range to every channel of the one device highlighted in the list.
 */
using Log;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Logique d'interaction pour ScanMainWnd.xaml
    /// </summary>
    public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
    {
        /// <summary>
        /// When selected is true, channels are matched with IsSelected; when false, with IsClicked.
        /// The same flag is passed on to SetScanRanges so that the same channels are edited.
        /// </summary>
        private void SetSelectedRanges(bool selected)
        {
            try
            {
                int nbSelected = 0;
                // The sentinels 1e9 and -1 ensure that the first matching channel replaces both
                // bounds.
                double minFreqMin = 1e9;
                double maxFreqMax = -1;

                // Used as a set of distinct step values; the stored int value is always 0 and is
                // never read.
                Dictionary<int, int> dicSteps = new Dictionary<int, int>();

                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    // interface control
                    dynamic iControl = PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);

                    int nbRf = iControl.GetNum(_ListDevices[i].ScanControl);

                    for (int j = 0; j < nbRf; j++)
                    {
                        bool ok = false;
                        if (selected)
                            ok = iControl.IsSelected(_ListDevices[i].ScanControl, j);
                        else
                            ok = iControl.IsClicked(_ListDevices[i].ScanControl, j);

                        if (ok == true)
                        {
                            nbSelected++;

                            double minFreqMinTmp = iControl.GetMinFreq(_ListDevices[i].ScanControl, j);
                            double maxFreqMaxTmp = iControl.GetMaxFreq(_ListDevices[i].ScanControl, j);
                            // GetSteps returns one list of steps per channel, so it is indexed
                            // here by channel j.
                            List<List<int>> stepArray = iControl.GetSteps(_ListDevices[i].ScanControl);

                            if (minFreqMinTmp < minFreqMin)
                                minFreqMin = minFreqMinTmp;

                            if (maxFreqMaxTmp > maxFreqMax)
                                maxFreqMax = maxFreqMaxTmp;

                            // Steps shared by several channels are kept only once.
                            for (int k = 0; k < stepArray[j].Count; k++)
                            {
                                if (!dicSteps.ContainsKey(stepArray[j][k]))
                                    dicSteps.Add(stepArray[j][k], 0);
                            }
                        }
                    }
                }

                if (nbSelected > 0)
                {
                    // Bounds are converted to kHz and rounded to three decimals, for example
                    // 88000500 Hz becomes 88000.5. Both the min field and the max field get the
                    // same limits.
                    ScanRangeEditWnd scanRangeEditWnd = new ScanRangeEditWnd
                    {
                        Owner = this,
                        ChannelMinFreqMinimum = Convert.ToDecimal(Math.Round(minFreqMin / 1000.0, 3)),
                        ChannelMinFreqMaximum = Convert.ToDecimal(Math.Round(maxFreqMax / 1000.0, 3)),

                        ChannelMaxFreqMinimum = Convert.ToDecimal(Math.Round(minFreqMin / 1000.0, 3)),
                        ChannelMaxFreqMaximum = Convert.ToDecimal(Math.Round(maxFreqMax / 1000.0, 3)),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    List<double> listSteps = new List<double>();
                    foreach (var step in dicSteps)
                    {
                        listSteps.Add((double)step.Key);
                    }

                    scanRangeEditWnd.StepList = listSteps;
                    // Preselects the first step enumerated from dicSteps.
                    scanRangeEditWnd.Step = listSteps[0];

                    // ShowDialog returns a nullable bool, and the range is applied only when it is
                    // true.
                    if (scanRangeEditWnd.ShowDialog().Value)
                    {
                        SetScanRanges(DataConverter.FreqKHzToHz((double)scanRangeEditWnd.ChannelMinFreqValue.Value), DataConverter.FreqKHzToHz((double)scanRangeEditWnd.ChannelMaxFreqValue.Value), selected, scanRangeEditWnd.Step);
                    }
                }
                else
                {
                    MessageBox.Show("No receiver selected", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the dynamic plugin calls, is logged here and
                // not rethrown.
                Log.WriteStringToLog(ex, "SetSelectedRanges");
            }
        }

        /// <summary>
        /// A step of -1 leaves each channel's step unchanged. When force is true, every channel is
        /// targeted regardless of selection.
        /// </summary>
        private void SetScanRanges(double min, double max, bool selected, double step = -1, bool force = false)
        {
            for (int i = 0; i < _ListDevices.Count; i++)
            {
                SetScanRange(_ListDevices[i], min, max, selected, step, force);
            }
        }

        private void SetScanRange(ScanDeviceItem item, double min, double max, bool selected, double step = -1, bool force = false)
        {
            // interface control
            dynamic iControl = PluginMgr.GetScanControlInterface(item.Device.DeviceModel);

            int nbRf = iControl.GetNum(item.ScanControl);

            for (int j = 0; j < nbRf; j++)
            {
                bool ok = false;
                // When force is true, the selection test is bypassed and every channel of the
                // device qualifies.
                if (force == false)
                {
                    if (selected)
                        ok = iControl.IsSelected(item.ScanControl, j);
                    else
                        ok = iControl.IsClicked(item.ScanControl, j);
                }
                else
                    ok = true;

                if (ok == true)
                {
                    // Only a positive step is sent, and it is truncated to int before
                    // SetSelStepFreq.
                    if (step > 0)
                    {
                        iControl.SetSelStepFreq(item.ScanControl, j, (int)step);
                    }

                    iControl.SetRangeScan(item.ScanControl, min, max, j, false);
                }
            }
        }

        private void BtnClearRanges_Click(object sender, RoutedEventArgs e)
        {
            ClearRanges(true);
        }

        private void BtnPredefinedScanRange_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                var rsr = (SeldeVo.RemoteScanRange)item.Tag;
                if (rsr != null)
                {
                    // Applies only to the highlighted device, forcing all of its channels and
                    // leaving their steps unchanged, since step is -1.
                    if (lvwDevices.SelectedItem != null)
                        SetScanRange((ScanDeviceItem)lvwDevices.SelectedItem, rsr.MinFreqHz, rsr.MaxFreqHz, false, -1, true);
                }
            }
        }
    }

}
