/*
 * Handles multi-device item selection for the scan window and switches its controls on or off
 * around a scan. Three selection-change handlers, one per scan-control event-args type, forward
 * the same sender, selected flag and index to SelectionDevices. It reaches each device's control
 * through a dynamic interface looked up by device model in PluginMgr, reads item counts and
 * selection state, and applies Shift range, Ctrl additive or plain single selection across
 * _ListDevices. EnableControlsForScan toggles the window's buttons and every device control
 * together, using the same per-model lookup.
 */
using System;
using System.Linq;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ScanControl;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;

namespace Wpf_SelvaVio.Frequency_Tool
{
    public partial class ScanMainWnd : ReactiveUI.ReactiveWindow<ScanMainWndViewModel>
    {
        /// <summary>
        /// Items are addressed as (device position in _ListDevices, item index within that device's
        /// control), so Shift ranges can span several devices.
        /// </summary>
        private void SelectionDevices(object sender, bool selected, int index)
        {
            // While a call is running, any nested call returns at once, so the SetSelected calls
            // below cannot re-enter this method through a selection event.
            if (_isSelecting)
                return;
            _isSelecting = true;

            try
            {
                if (selected)
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                    {
                        //ищем первый выбранный
                        var iStart = 1_000_000;
                        // Start and end are found in one pass. iStart changes only at the first
                        // selected item met, so jStart becomes that item's index. iEnd and jEnd
                        // are overwritten by every selected item at or after iEnd, so they end on
                        // the last selected item. If nothing is selected, iStart stays 1,000,000
                        // and iEnd stays -1, and the range loop selects nothing.
                        var iEnd = -1;
                        var jStart = 1_000_000;
                        var jEnd = -1;

                        for (var i = 0; i < _ListDevices.Count; i++)
                        {
                            // The control is dynamic, so GetNum, IsSelected and SetSelected are
                            // bound at runtime. A control without them throws, and the catch below
                            // logs it.
                            dynamic control =
                                PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                            var count = control.GetNum(_ListDevices[i].ScanControl);
                            for (var j = 0; j < count; j++)
                            {
                                if (control.IsSelected(_ListDevices[i].ScanControl, j))
                                {
                                    if (iStart > i)
                                    {
                                        iStart = i;
                                        if (jStart > j)
                                            jStart = j;
                                    }

                                    if (iEnd <= i)
                                    {
                                        iEnd = i;
                                        jEnd = j;
                                    }
                                }
                            }
                        }

                        //обработка дипазона
                        for (var i = 0; i < _ListDevices.Count; i++)
                        {
                            // Example: device 0 has item 3 selected out of 0..4, and device 2 has
                            // item 1 selected. Then iStart=0, jStart=3, iEnd=2 and jEnd=1. The
                            // loop selects 0:3 and 0:4, every item of device 1, and 2:0 and 2:1.
                            if (i < iStart || i > iEnd)
                                continue;
                            dynamic control =
                                PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                            var count = control.GetNum(_ListDevices[i].ScanControl);
                            for (var j = 0; j < count; j++)
                            {
                                if (i == iStart)
                                {
                                    // When the range starts and ends in the same device, both the
                                    // start and the end bound apply here.
                                    if (j >= jStart && (i != iEnd || j <= jEnd))
                                    {
                                        control.SetSelected(_ListDevices[i].ScanControl,j,true);
                                    }
                                }
                                else if (i == iEnd)
                                {
                                    if (j <= jEnd)
                                    {
                                        control.SetSelected(_ListDevices[i].ScanControl,j,true);
                                    }
                                }
                                else
                                {
                                    control.SetSelected(_ListDevices[i].ScanControl, j, true);
                                }
                            }
                        }
                    }
                    else if (!System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) &&
                             !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                    {
                        //убираем все выделения кроме выбранного
                        for (var i = 0; i < _ListDevices.Count; i++)
                        {
                            // This compares references, so only the control that raised the event
                            // keeps its clicked item. With Ctrl held, this branch is skipped and
                            // existing selections stay as they are.
                            if (_ListDevices[i].ScanControl != sender)
                            {
                                dynamic control =
                                    PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                                var count = control.GetNum(_ListDevices[i].ScanControl);
                                for (var j = 0; j < count; j++)
                                {
                                    control.SetSelected(_ListDevices[i].ScanControl, j, false);
                                }
                            }
                            else
                            {
                                dynamic control =
                                    PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                                var count = control.GetNum(_ListDevices[i].ScanControl);
                                for (var j = 0; j < count; j++)
                                {
                                    // The clicked item is not set here; it keeps whatever state
                                    // its own control gave it.
                                    if (j != index)
                                    {
                                        control.SetSelected(_ListDevices[i].ScanControl, j, false);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Все снимаются
                    for (var i = 0; i < _ListDevices.Count; i++)
                    {
                        // A deselect clears every item on every device, including the clicked one.
                        dynamic control =
                            PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                        var count = control.GetNum(_ListDevices[i].ScanControl);
                        for (var j = 0; j < count; j++)
                        {
                            control.SetSelected(_ListDevices[i].ScanControl, j, false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteStringToLog(exception, "SelectionDevices");
            }
            // This line is reached after any exception too, because the catch above handles every
            // Exception. If it were not reached, the guard would block all later selections.
            _isSelecting = false;
        }

        /// <summary>
        /// The three handlers differ only in their event-args type. Exceptions that escape are
        /// logged and then passed to ExceptionHandler.
        /// </summary>
        private void ScanControl_SelectionChange(object sender, ScanControl.SelectionChangeEventArgs e)
        {
            try
            {
                SelectionDevices(sender, e.Selected, e.Index);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ScanControl_SelectionChange");
                ExceptionHandler.Handle(ex, true);
            }
        }

        private void ScanMCR42_SelectionChange(object sender, MCR42.ScanControl.ScanControl.SelectionChangeEventArgs e)
        {
            try
            {
                SelectionDevices(sender, e.Selected, e.Index);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ScanMCR42_SelectionChange");
                ExceptionHandler.Handle(ex, true);
            }
        }

        private void ScanMRK9x0_SelectionChange(object sender, MRK9x0.ScanControl.ScanControl.SelectionChangeEventArgs e)
        {
            try
            {
                SelectionDevices(sender, e.Selected, e.Index);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ScanMRK9x0_SelectionChange");
                ExceptionHandler.Handle(ex, true);
            }
        }

        /// <summary>
        /// Enable is applied to the window's buttons and selectors, then to each device row's check
        /// flag and scan control.
        /// </summary>
        private void EnableControlsForScan(bool Enable)
        {
            try
            {
                btnFindDevices.IsEnabled = Enable;
                m_btnSelectAll.IsEnabled = Enable;
                m_btnDeselectAll.IsEnabled = Enable;
                btnDivideScan.IsEnabled = Enable;
                btnClearRanges.IsEnabled = Enable;
                btnSetRanges.IsEnabled = Enable;
                cmbSelRegion.IsEnabled = Enable;
                m_btnLoadScan.IsEnabled = Enable;
                m_btnSaveScan.IsEnabled = Enable;
                m_btnClearAll.IsEnabled = Enable;
                m_btnClearFile.IsEnabled = Enable;
                chkAutosave.IsEnabled = Enable;

                for (var i = 0; i < _ListDevices.Count; i++)
                {
                    // Each device has its own try, so a failing control is logged and the
                    // remaining devices are still switched. Null rows and rows without a device
                    // are skipped.
                    try
                    {
                        var item = _ListDevices[i];
                        if (item != null && item.Device != null)
                        {
                            item.CheckEnabled = Enable;
                            dynamic control =
                                PluginMgr.GetScanControlInterface(item.Device.DeviceModel);
                            control.Enable(item.ScanControl, Enable);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.WriteStringToLog(exception, "EnableControlsForScan");
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteStringToLog(exception, "EnableControlsForScan");
            }

        }

    }
}
