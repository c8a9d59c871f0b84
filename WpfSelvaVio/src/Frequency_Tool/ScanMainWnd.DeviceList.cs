/*
 * Keeps the scan window's device list in step with discovered devices and controls which entries
 * are shown. ProcessDeviceFounded builds a device-specific scan panel through the plugin manager.
 * It then does one of three things: fills an empty entry that already holds the same connection,
 * adds a new entry, or leaves the list alone when a device with the same serial is already on that
 * connection. Each panel it stores is wired to the window's selection-change handler for its
 * concrete type. The solo, revert and hide handlers take a list entry as sender and only toggle
 * ItemVisibility across _ListDevices. Entries are never removed here, and ShowAllDevices brings
 * back anything the other two collapsed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using SeldeVo;
using System.Windows.Threading;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;
using Wpf_SelvaVio.Plugin;
using Log.Core;
using Serilog.Events;
using Serilog.Core;

namespace Wpf_SelvaVio.Frequency_Tool
{
    public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
    {

        /// <summary>
        /// Does nothing when Device is null. Entries are matched on ConnectionData with ==, and
        /// only the first entry whose connection matches is ever considered.
        /// </summary>
        private void ProcessDeviceFounded(SeldeVo.WDevice Device, int minfreqHz, int maxfreqHz, Norberio.Physical.ConnectionData ConnData)
        {
			// Every path through this method leaves Selected false, so entries it fills or adds
			// start unchecked.
			bool Selected = false;
            WDevice NewDev = null;
            if (Device != null)
            {
                if (ConnData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.Ethernet)
				{
					Selected = false;
				}
                NewDev = Device;
                UserControl tmpscan = null;

                // If the plugin lookup or panel creation throws, the error is logged and tmpscan
                // stays null. The device is still listed, but without a scan panel.
                try
                {
                    // The plugin is chosen by DeviceModel, and the panel is given the frequency
                    // range in Hz and this window.
                    var Plugin = PluginMgr.GetScanControlInterface(Device.DeviceModel);
                    tmpscan = Plugin.GetScanControl(Device, minfreqHz, maxfreqHz, this);
                }
                catch (Exception ex)
				{
                    LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.FrequencyScan, LogEvents.FrequencyScan.INIT, ex, "{Device:l}: error on scan control initialization}.", Device);
                }
                // A missing serial becomes the empty string, which is also how a stored device
                // without a serial compares below.
                string serial = "";
                if (Device.Serial != null)
                {
                    serial = Device.Serial.Value;
                }
                bool found = false;

                // Every Add inside this loop is followed straight by break, so the index loop
                // never walks onto the entry it just added.
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    if (_ListDevices[i].ConnectionData == ConnData)
                    {
                        // An entry with this connection but no device is a placeholder, so it is
                        // filled in place rather than gaining a second row.
                        if (_ListDevices[i].Device == null)
                        {
                            _ListDevices[i].DeviceName = SeldeVo.WDevice.GetDeviceModelName(NewDev.DeviceModel);
                            _ListDevices[i].Device = NewDev;
                            _ListDevices[i].CheckEnabled = true;
                            _ListDevices[i].Selected = Selected;
                            _ListDevices[i].Serial = serial;
                            // The reused slot gets the panel with its SelectionChange handler.
                            if (tmpscan != null)
                            {
                                try
                                {
                                    // Types are compared exactly, so a subclass of any of these
                                    // panels gets no handler, and any other panel type is stored
                                    // without one.
                                    if (tmpscan.GetType() == typeof(Wpf_SelvaVio.Plugin.ScanControl.ScanControl))
                                        ((Wpf_SelvaVio.Plugin.ScanControl.ScanControl)tmpscan).SelectionChange += ScanControl_SelectionChange;
                                    else if (tmpscan.GetType() == typeof(Wpf_SelvaVio.MCR42.ScanControl.ScanControl))
                                        ((Wpf_SelvaVio.MCR42.ScanControl.ScanControl)tmpscan).SelectionChange += ScanMCR42_SelectionChange;
                                    else if (tmpscan.GetType() == typeof(Wpf_SelvaVio.MRK9x0.ScanControl.ScanControl))
                                        ((Wpf_SelvaVio.MRK9x0.ScanControl.ScanControl)tmpscan).SelectionChange += ScanMRK9x0_SelectionChange;
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteStringToLog(ex, "ProcessDeviceFounded");
                                }
                            }
                            // The panel, possibly null, replaces whatever the placeholder held.
                            // The entry is made visible even if it had been hidden.
                            _ListDevices[i].ScanControl = tmpscan;
                            _ListDevices[i].ItemVisibility = Visibility.Visible;
                            found = true;
                            break;
                        }
                        else
                        {
                            // Same connection but a different serial means a second device shares
                            // the link, so it gets its own entry. For example, a stored serial
                            // "A1" and an incoming "B2" add a row, while two devices with no
                            // serial both compare as "" and do not.
                            if ((_ListDevices[i].Device.Serial?.Value ?? "") != serial)
                            {
                                // The link name is left empty when ConnData is null.
                                string linkName = "";
                                if (ConnData != null)
                                {
                                    linkName = ConnData.LinkName;
                                }

                                if (tmpscan != null)
                                {
                                    try
                                    {
                                        if (tmpscan.GetType() == typeof(Wpf_SelvaVio.Plugin.ScanControl.ScanControl))
                                            ((Wpf_SelvaVio.Plugin.ScanControl.ScanControl)tmpscan).SelectionChange += ScanControl_SelectionChange;
                                        else if (tmpscan.GetType() == typeof(Wpf_SelvaVio.MCR42.ScanControl.ScanControl))
                                            ((Wpf_SelvaVio.MCR42.ScanControl.ScanControl)tmpscan).SelectionChange += ScanMCR42_SelectionChange;
                                        else if (tmpscan.GetType() == typeof(Wpf_SelvaVio.MRK9x0.ScanControl.ScanControl))
                                            ((Wpf_SelvaVio.MRK9x0.ScanControl.ScanControl)tmpscan).SelectionChange += ScanMRK9x0_SelectionChange;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteStringToLog(ex, "ProcessDeviceFounded");
                                    }
                                }

                                // The new entry carries the same ConnectionData. A later device on
                                // this connection still stops at the earlier entry, because the
                                // loop only checks the first match.
                                _ListDevices.Add(new ScanDeviceItem
                                {
                                    DeviceName = SeldeVo.WDevice.GetDeviceModelName(Device.DeviceModel),
                                    CheckEnabled = true,
                                    Selected = Selected,
                                    Serial = serial,
                                    Device = NewDev,
                                    TextConnection = linkName,
                                    ConnectionData = ConnData,
                                    ScanControl = tmpscan,
                                    ItemVisibility = Visibility.Visible
                                });
                                found = true;
                                break;
                            }
                            else
                            {
                                // Same connection and same serial means the device is already
                                // listed. Nothing changes, and the panel just built is not stored.
                                found = true;
                                break;
                            }
                        }
                    }
                }
                // Reached when no slot matched the connection.
                if (found == false)
                {
                    string linkName = "";
                    if (ConnData != null)
                    {
                        linkName = ConnData.LinkName;
                    }

                    // None of the loop branches ran, so this panel has not been subscribed yet and
                    // gets its single handler here.
                    if (tmpscan != null)
                    {
                        try
                        {
                            if (tmpscan.GetType() == typeof(Wpf_SelvaVio.Plugin.ScanControl.ScanControl))
                                ((Wpf_SelvaVio.Plugin.ScanControl.ScanControl)tmpscan).SelectionChange += ScanControl_SelectionChange;
                            else if (tmpscan.GetType() == typeof(Wpf_SelvaVio.MCR42.ScanControl.ScanControl))
                                ((Wpf_SelvaVio.MCR42.ScanControl.ScanControl)tmpscan).SelectionChange += ScanMCR42_SelectionChange;
                            else if (tmpscan.GetType() == typeof(Wpf_SelvaVio.MRK9x0.ScanControl.ScanControl))
                                ((Wpf_SelvaVio.MRK9x0.ScanControl.ScanControl)tmpscan).SelectionChange += ScanMRK9x0_SelectionChange;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "ProcessDeviceFounded");
                        }
                    }

                    // Unlike the branches inside the loop, this path names the entry with
                    // GetCommercialName.
                    _ListDevices.Add(new ScanDeviceItem
                    {
                        DeviceName = SeldeVo.WDevice.GetCommercialName(NewDev.DeviceModel),
                        CheckEnabled = true,
                        Selected = Selected,
                        Serial = serial,
                        Device = NewDev,
                        TextConnection = linkName,
                        ConnectionData = ConnData,
                        ScanControl = tmpscan,
                        ItemVisibility = Visibility.Visible
                    });
                }
            }
        }

        /// <summary>
        /// Raised with the list entry as sender, and any other sender is ignored.
        /// </summary>
        private void ScanMainWnd_SoloPressed(object sender, EventArgs e)
        {
            var clickedDevice = sender as ScanDeviceItem;

            if(clickedDevice != null)
            {
                ShowSoloDevice(clickedDevice);
            }
        }

        /// <summary>
        /// Restores every entry, so it also undoes HideDevice, not only solo mode.
        /// </summary>
        private void ScanMainWnd_RevertSoloPressed(object sender, EventArgs e)
        {
            ShowAllDevices();
        }

        private void ScanMainWnd_HidePressed(object sender, EventArgs e)
        {
            var clickedDevice = sender as ScanDeviceItem;

            if (clickedDevice != null)
            {
                HideDevice(clickedDevice);
            }
        }

        /// <summary>
        /// Collapses every other entry but does not set the chosen entry visible, so an entry that
        /// was already hidden stays hidden.
        /// </summary>
        private void ShowSoloDevice(ScanDeviceItem device)
        {
            foreach (ScanDeviceItem item in _ListDevices)
            {
                if (item != device)
                {
                    item.ItemVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Collapses only the first entry that equals the given one, and the rest keep their
        /// current visibility.
        /// </summary>
        private void HideDevice(ScanDeviceItem device)
        {
            foreach (ScanDeviceItem item in _ListDevices)
            {
                if (item == device)
                {
                    item.ItemVisibility = Visibility.Collapsed;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets each entry visible and calls ResetSoloButton on every entry, including ones that
        /// were already visible.
        /// </summary>
        private void ShowAllDevices()
        {
            foreach (ScanDeviceItem item in _ListDevices)
            {
                if (item.ItemVisibility != Visibility.Visible)
                {
                    item.ItemVisibility = Visibility.Visible;
                }
                item.ResetSoloButton();
            }
        }
    }
}
