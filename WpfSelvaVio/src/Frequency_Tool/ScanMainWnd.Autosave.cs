/*
 * Checks, before autosave is turned on, that at least one entry is checked across all devices and
 * that every checked entry uses the same frequency step. Each device's scan control is reached
 * through a plugin interface looked up by device model and queried dynamically. A first pass
 * collects the distinct steps of checked entries. If they differ, the user is asked whether to set
 * all checked entries to the smallest one.
 */
namespace Wpf_SelvaVio.Frequency_Tool
{
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reactive.Linq;
    using System.Windows;

    using Aga.Controls.Tree;

    using ReactiveUI;

    using Wpf_SelvaVio.Frequency_Tool.ViewModels;
    using Wpf_SelvaVio.Plugin;

    /// <summary>
    /// Interaction logic for ScanMainWnd.xaml
    /// </summary>
    public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
    {
        /// <summary>
        /// Returns true only when checked entries share one step or were just set to one. It
        /// returns false when nothing is checked, the user declines, setting a step fails, or no
        /// checked entry reported a step of zero or more.
        /// </summary>
        private bool ClearStepsForAutosave()
        {
            try
            {
                var iSelChkCount = 0;
                var listSteps = new List<int>();
                for (var i = 0; i < _ListDevices.Count; ++i)
                {
                    // A failure on one device is logged and skipped, so the other devices are
                    // still counted.
                    try
                    {
                        dynamic ScanControl = PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);

                        int usNum = ScanControl.GetNum(this._ListDevices[i].ScanControl);
                        for (var j = 0; j < usNum; ++j)
                        {
                            if (ScanControl.IsClicked(this._ListDevices[i].ScanControl, j))
                            {
                                iSelChkCount++;

                                int iStep = ScanControl.GetSelStepFreq(this._ListDevices[i].ScanControl, j);
                                // Negative steps still count as a selection but are kept out of
                                // the comparison.
                                if (iStep >= 0)
                                {
                                    // listSteps holds distinct values only; steps 25, 25 and 12
                                    // give [25, 12].
                                    if (listSteps.IndexOf(iStep) == -1)
                                        listSteps.Add(iStep);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "ClearStepsForAutosave");
                    }
                }

                if (iSelChkCount == 0)
                {
                    MessageBox.Show("No receiver selected", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (listSteps.Count > 0)
                {
                    if (listSteps.Count > 1)
                    {
                        var retVal = MessageBox.Show("With Autosave checked steps must be the same for all receivers", "Info", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                        if (retVal == MessageBoxResult.Yes)
                        {
                            // The minimum starts at 1000000000, so any smaller collected step
                            // replaces it; [25, 12] yields 12.
                            var iMinStep = 1000000000;
                            for (var i = 0; i < listSteps.Count; ++i)
                            {
                                if (listSteps[i] < iMinStep)
                                    iMinStep = listSteps[i];
                            }

                            for (var i = 0; i < _ListDevices.Count; ++i)
                            {
                                try
                                {
                                    dynamic ScanControl = PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);

                                    int usNum = ScanControl.GetNum(this._ListDevices[i].ScanControl);
                                    for (var j = 0; j < usNum; ++j)
                                    {
                                        if (ScanControl.IsClicked(this._ListDevices[i].ScanControl, j))
                                        {
                                            // Only checked entries are changed; unchecked ones
                                            // keep their step.
                                            ScanControl.SetSelStepFreq(this._ListDevices[i].ScanControl, j, iMinStep);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.WriteStringToLog(e, "ClearStepsForAutosave");
                                    // Unlike the collecting pass, a failure here stops at once,
                                    // and devices handled earlier already hold the new step.
                                    return false;
                                }

                            }

                            return true;

                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Exactly one distinct step, so nothing needs changing.
                    return true;
                }

            }
            catch(Exception e)
            {
                Log.WriteStringToLog(e, "ClearStepsForAutosave");
            }

            // Reached when entries are checked but none had a step of zero or more, or after an
            // outer exception.
            return false;
        }
    }
}
