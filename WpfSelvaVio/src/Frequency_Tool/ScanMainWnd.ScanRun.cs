/*
 * Runs frequency-scan operations over the window's device list. Each routine walks _ListDevices
 * and skips null entries and entries with no Device. For the rest it looks up the device model's
 * scan-control plugin through PluginMgr and calls it late-bound (dynamic) with that item's
 * ScanControl. Most routines catch exceptions for each device and log them, so one failing device
 * does not stop the others. The start button switches between starting the selected scan and
 * stopping every device, and window loading runs Init before the device list is filled.
 */
namespace Wpf_SelvaVio.Frequency_Tool
{
    using MahApps.Metro.Controls;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Windows;
    using System.Windows.Controls;
    using Wpf_SelvaVio.Frequency_Tool.ViewModels;
    using Wpf_SelvaVio.Plugin;
    
    public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
    {
        #region Methods

        /// <summary>
        /// Старт сканирования
        /// </summary>
        private void StartScan()
        {
            // The outer catch only logs; per-device failures are handled inside the loop.
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    ScanDeviceItem SDevice = _ListDevices[i];

                    if (SDevice != null)
                    {
                        if (SDevice.Device != null)
                        {
                            try
                            {
                                // The interface is resolved per device because each model may use
                                // a different plugin; calls are bound at run time, so a missing
                                // member throws here and is caught below.
                                dynamic ScanInterface = PluginMgr.GetScanControlInterface(SDevice.Device.DeviceModel);

                                ScanInterface.StartScanAction(SDevice.ScanControl);
                                // Marked started only after StartScanAction returns without
                                // throwing.
                                SDevice.Started(true);
                            }
                            catch (Exception ex)
                            {
                                // Unlike StopScan, a start failure is shown to the user as well as
                                // logged, then the loop moves on to the next device.
                                ExceptionHandler.ShowError(ex, "Scan start error");
                                Log.WriteStringToLog(ex, "StartScan");
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "StartScan");
            }
        }

        /// <summary>
        /// Остановка сканирования
        /// </summary>
        private void StopScan()
        {
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    // This per-iteration try keeps the loop going after an error with any single
                    // item.
                    try
                    {
                        ScanDeviceItem SDevice = _ListDevices[i];

                        if (SDevice != null)
                        {
                            if (SDevice.Device != null)
                            {
                                try
                                {
                                    dynamic ScanInterface = PluginMgr.GetScanControlInterface(SDevice.Device.DeviceModel);

                                    // StopScanAction is sent only to devices the plugin reports as
                                    // running.
                                    if (ScanInterface.IsRunning(SDevice.ScanControl))
                                        ScanInterface.StopScanAction(SDevice.ScanControl);

                                    // The item is marked stopped even if it was not running, so
                                    // item states are reset after every stop.
                                    SDevice.Started(false);
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteStringToLog(ex, "StopScan");
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.WriteStringToLog(exc, "StopScan");
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "StopScan");
            }
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // Toggles: start when no scan is running, otherwise stop.
            if (!IsScanRunning())
            {
                // Graph data is loaded only when StartSelectedScan reports success.
                if (StartSelectedScan())
                    LoadGraphData();
            }
            else
            {
                StopScan();
                // Controls are re-enabled only after every device has been told to stop.
                EnableControlsForScan(true);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs before the device list is filled from the plugin manager's frequency-scan
            // devices.
            Init();
            GetDevices(PluginMgr.GetFreqScanDevices());
        }

        /// <summary>
        /// Adds entries to the caller's dictionary and does not clear it first. The key is
        /// "min_max" for a selected range, and the inner map counts how many times each device has
        /// that range selected.
        /// </summary>
        private void GetAllDevicesRanges(ItemCollection ListItems, ref Dictionary<string, Dictionary<ScanDeviceItem, int>> Dict)
        {
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    ScanDeviceItem SDevice = _ListDevices[i];

                    if (SDevice != null)
                    {
                        // Only devices whose CheckEnabled flag is set take part.
                        if ((SDevice.Device != null) && (SDevice.CheckEnabled))
                        {
                            try
                            {
                                dynamic ScanInterface = PluginMgr.GetScanControlInterface(SDevice.Device.DeviceModel);

                                int SelectedCount = ScanInterface.GetNumSelected(SDevice.ScanControl);

                                dynamic IsScanEnabled = ScanInterface.IsScanEnabled(SDevice.ScanControl);

                                // IsScanEnabled is dynamic, so its run-time result is used as the
                                // condition; a device with scanning disabled or nothing selected
                                // adds no entries.
                                if (IsScanEnabled && (SelectedCount > 0))
                                {
                                    for (int j = 0; j  < SelectedCount; j++)
                                    {
                                        // Two devices or two selections with the same bounds share
                                        // one key. For example, min 100 and max 200 give
                                        // "100_200".
                                        string str = string.Format("{0}_{1}", ScanInterface.GetSelMinFreq(SDevice.ScanControl, j), ScanInterface.GetSelMaxFreq(SDevice.ScanControl, j));

                                        if (Dict.ContainsKey(str))
                                        {
                                            if (Dict[str].ContainsKey(SDevice))
                                            {
                                                int Count = Dict[str][SDevice];

                                                // Removing and re-adding the entry stores the count
                                                // plus one. A device with "100_200" selected twice
                                                // ends with a count of 2 under that key.
                                                Dict[str].Remove(SDevice);
                                                Dict[str].Add(SDevice, Count + 1);
                                            }
                                            else
                                                Dict[str].Add(SDevice, 1);
                                        }
                                        else
                                        {
                                            // The first device to report a range creates its inner
                                            // map with a count of 1.
                                            Dictionary<ScanDeviceItem, int> DictDevice = new Dictionary<ScanDeviceItem, int>();
                                            DictDevice.Add(SDevice, 1);

                                            Dict.Add(str, DictDevice);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex, "GetAllDevicesRanges");
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "GetAllDevicesRanges");
            }
        }

        private void SelectAllDevices(bool Selected)
        {
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    ScanDeviceItem SDevice = _ListDevices[i];

                    if (SDevice != null)
                    {
                        // Only items that are checked and currently visible are affected, so items
                        // hidden from the list keep their selection.
                        if ((SDevice.Device != null) && (SDevice.CheckEnabled) && (SDevice.ItemVisibility == Visibility.Visible))
                        {
                            try
                            {
                                dynamic ScanInterface = PluginMgr.GetScanControlInterface(SDevice.Device.DeviceModel);

                                // The plugin selects or clears the ranges in the item's
                                // ScanControl.
                                ScanInterface.SelectAll(SDevice.ScanControl, Selected);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex, "SelectAllDevices");
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "SelectAllDevices");
            }
        }

        private void EnableAllDevices(bool CheckEnabled)
        {
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    ScanDeviceItem SDevice = _ListDevices[i];

                    if (SDevice != null)
                    {
                        // Unlike SelectAllDevices, this ignores visibility and sets the flag on
                        // every item that has a Device.
                        if (SDevice.Device != null)
                            SDevice.CheckEnabled = CheckEnabled;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "EnableAllDevices");
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it first. An item qualifies when it is
        /// checked, selected and has a Device.
        /// </summary>
        private void FindSelectedDevices(ref List<ScanDeviceItem> ListDevices)
        {
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    ScanDeviceItem SDevice = _ListDevices[i];

                    if (SDevice != null)
                    {
                        if ((SDevice.CheckEnabled) && (SDevice.Selected))
                        {
                            if (SDevice.Device != null)
                                ListDevices.Add(SDevice);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // On failure the whole list is cleared, including entries the caller added before
                // the call, so a partial result is never returned.
                ListDevices.Clear();
                Log.WriteStringToLog(exc, "FindSelectedDevices");
            }
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Selects all checked, visible devices; the deselect button below clears the same set.
            SelectAllDevices(true);
        }

        private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAllDevices(false);
        }

        #endregion
    }
}
