/*
 * Runs the antenna device scan for the processor's inputs. The user can start a scan on all inputs
 * or on one input, stop it, or clear what was stored, and the panel shows the scan's progress. The
 * controls read _initData.Channel, which comes from InitParameter. A non-negative channel limits
 * the panel to that single input. Button handlers ask for confirmation and then send commands
 * through _proc. Progress arrives through ScanRunInfo events, which update the text and
 * _devicesFound, and through Plm group data-changed notifications, which refresh the buttons and
 * the mode and add the final summary.
 */
using System;
using Norberio;
using SeldeVo;
using SeldeVo.BFLx2;
using Norberio.Protocol;
using System.Windows.Controls;
using System.Windows;
using SeldeVo.xFA;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.AntennaDiscovery;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
    public partial class Scan : BFLx2DeviceSettings
    {
        /// <summary>
        /// Set only by InitParameter. A Channel of 0 or more selects single-input mode, and a
        /// negative Channel offers all inputs.
        /// </summary>
        ScanInitData _initData;

        // ---------------------------------------------------------------------

        /// <summary>
        /// Standard class constructor.
        /// </summary>
        public Scan()
            : base()
        {
            // Builds the XAML controls (rowScanAll, cmbInput, cmbScanMode, the scan buttons,
            // txtScanCh and txtDevFound) that the other methods use.
            InitializeComponent();
        }

        // ---------------------------------------------------------------------

        protected override void IntilizeControls()
        {
            // The input list is filled even in single-input mode, where it is then hidden and
            // BtnScanOnInput_Click ignores it.
            InitializeInputList();

            // For a fixed channel, the scan-all row collapses to zero height and the picker is
            // hidden, so only the scan of that input is offered.
            if (_initData.Channel >= 0)
            {
                rowScanAll.Height = new System.Windows.GridLength(0);

                // The channel is cast to AntennaInput and back to int before the name lookup, as
                // done everywhere in this class.
                btnScanOnInput.Content = string.Format(
                    "Scan on input {0}...",
                    _proc.GetInputName((int)(AntennaInput)_initData.Channel));
                cmbInput.Visibility = Visibility.Hidden;
            }

            // The scan mode list must be filled before UpdateScanMode selects the processor's
            // current value in it.
            DeviceSetting.InitializeComboBox(
                cmbScanMode,
                SeldeVo.AntennaScanMode.Items);

            UpdateScanMode();
            // Sets the buttons from the current running state, so a scan already running when the
            // panel opens leaves only Stop enabled.
            UpdateScan();
        }

        // ---------------------------------------------------------------------

        void InitializeInputList()
        {
            // Clearing first keeps repeated initialization from adding duplicate entries.
            cmbInput.Items.Clear();
            // Two inputs are offered, 0 and 1. Each item's index equals its Tag, which lets
            // BtnScanOnInput_Click use SelectedIndex as the channel.
            for (int i = 0; i < 2; i++)
            {
                cmbInput.Items.Add(
                    new ComboBoxItem()
                    {
                        // Label
                        Content = _proc.GetInputName((int)(AntennaInput)i),
                        Tag = i
                    });
            }

            // Preselects the first input so a per-input scan has a channel before the user picks
            // one.
            cmbInput.SelectedIndex = 0;
        }

        // ---------------------------------------------------------------------

        public override void AttachEvents()
        {
            base.AttachEvents();

            // ScanRunInfo reports the running input and the device count, and Activity goes to
            // OnProcessorActivity.
            _proc.ScanRunInfo += new ScanRunInfoEventHandler(OnProc_ScanRunInfo);
            _proc.Activity +=
                new ActivityEventHandler(OnProcessorActivity);
        }

        // ---------------------------------------------------------------------
        public override void DetachEvents()
        {
            base.DetachEvents();

            // A new delegate instance removes the earlier subscription, because delegate removal
            // matches on target and method.
            _proc.ScanRunInfo -= new ScanRunInfoEventHandler(OnProc_ScanRunInfo);
            _proc.Activity -=
                new ActivityEventHandler(OnProcessorActivity);
        }

        // ---------------------------------------------------------------------

        int _devicesFound;

        #region - Init Parameter -

        /// <summary>
        /// Write-only. Both asserts run before the cast stores the data that IntilizeControls later
        /// reads.
        /// </summary>
        public override object InitParameter
        {
            // ------------------------------------------------------------------
            set
            {
                ExceptionHandler.Assert(value is ScanInitData, "");
                ExceptionHandler.Assert(value != null, "");
                _initData = (ScanInitData)value;
            }
        }

        #endregion

        // ---------------------------------------------------------------------

        #region - Respond to DeviceDataChanged Events -
        protected override void _OnDeviceDataChanged(Msg.DataChangedEventArgs e)
        {
            // Only Plm group notifications concern this panel, and all others are ignored.
            if (e.Group == (byte)NETv21Msg.Group.Plm)
            {
                switch ((NETv21Msg.Command)e.Command)
                {
                    // The running state changed. The buttons and tree view are refreshed, and once
                    // the scan has ended, progress is set to 100 and a completion message is shown
                    // until the discovery info arrives.
                    case NETv21Msg.Command.Plm_Discovery:
                        UpdateScan();
                        OnTreeViewEnableRequired();

                        if (!_proc.IsPwrLineDeviceScaRunning.Value)
                        {
                            txtScanCh.Text = "";
                            txtDevFound.Text = "";
                            OnActivity(new ActivityEventArgs(100));
                            txtScanCh.Text = "Scan completed. ";
                            txtDevFound.Text = "Please wait...";
                        }
                        break;

                    // Appends a summary to the "Scan completed. " text, using the last count
                    // stored by OnProc_ScanRunInfo. For example, a count of 3 gives "Scan
                    // completed. Founded 3 new devices."
                    case NETv21Msg.Command.Plm_DiscoveryInfo:
                        switch (_devicesFound)
                        {
                            // Covers every count other than 0 and 1, which have their own wording.
                            default:
                                txtScanCh.Text +=
                                    string.Format("Founded {0} new devices.", _devicesFound);
                                break;

                            case 0:
                                txtScanCh.Text +=
                                    "No devices founded.";
                                break;

                            case 1:
                                txtScanCh.Text +=
                                    "Founded 1 new device.";
                                break;
                        }
                        break;

                    // The device reported a mode change, so the combo box is resynchronized.
                    case NETv21Msg.Command.Plm_DiscoveryMode:
                        UpdateScanMode();
                        break;
                }
            }
        }
        #endregion

        // ---------------------------------------------------------------------

        #region - Update Controls -

        void UpdateScan()
        {
            // Start and clear are enabled only while no scan runs, and Stop only while one runs,
            // so the two groups are always opposite.
            btnScanOnInput.IsEnabled = btnScanAll.IsEnabled = btnScanClear.IsEnabled =
                                       !_proc.IsPwrLineDeviceScaRunning.Value;

            btnStopScan.IsEnabled = _proc.IsPwrLineDeviceScaRunning.Value;
        }

        // ---------------------------------------------------------------------

        void UpdateScanMode()
        {
            // Selects the entry whose value matches the processor's current mode cast to int.
            DeviceSetting.SetValue(cmbScanMode, (int)_proc.AntennaScanMode.Value);
        }
        #endregion

        // ---------------------------------------------------------------------

        #region - Button Events -
        void BtnScanAll_Click(object sender, RoutedEventArgs e)
        {
            string s = "A new scan of antenna devices will be started.\n";
            s += "Are you sure?";

            s += "\n\nWARNING: all inputs will be powered off during scan.";

            if (MyMessageBox.Show(
                   this,
                   s,
                   MessageBoxButton.YesNo,
                   MessageBoxImage.Exclamation)
                == MessageBoxResult.Yes)
            {
                // 255 addresses all inputs, the same value BtnScanClear_Click uses to clear all
                // inputs.
                StarScan(255);
            }
        }

        // ---------------------------------------------------------------------

        void BtnScanOnInput_Click(object sender, RoutedEventArgs e)
        {
            byte ch;

            // A fixed channel from the init data takes priority over the combo box.
            if (_initData.Channel >= 0)
            {
                ch = (byte)_initData.Channel;
            }
            else
            {
                // SelectedIndex equals the item's Tag because items were added in index order.
                ch = (byte)cmbInput.SelectedIndex;
            }

            string s = string.Format(
                "A new scan of antenna devices on input {0} will be started.\n", _proc.GetInputName((int)(AntennaInput)ch));

            s += "Are you sure?";

            s += "\n\nWARNING: all inputs will be powered off during scan.";

            if (MyMessageBox.Show(
               this,
               s,
               MessageBoxButton.YesNo,
               MessageBoxImage.Exclamation)
            == MessageBoxResult.Yes)
            {
                StarScan(ch);
            }
        }

        // ---------------------------------------------------------------------

        void StarScan(byte ch)
        {
            // The mode is read from the selected item's Tag, so cmbScanMode needs a selection.
            AntennaScanMode.Mode mode =
                (AntennaScanMode.Mode)((ComboBoxItem)cmbScanMode.SelectedItem).Tag;

            txtScanCh.Text = "";
            txtDevFound.Text = "";
            // The count is reset so the final summary reflects only this run.
            _devicesFound = 0;

            // Stops the status sampler of every non-null power-line device before scanning. Null
            // groups and null entries are skipped.
            for (int i = 0; i < _proc.PowerLineDevices.Count; i++)
            {
                if (_proc.PowerLineDevices[i] != null)
                {
                    for (int j = 0; j < _proc.PowerLineDevices[i].Count; j++)
                    {
                        if (_proc.PowerLineDevices[i][j] != null)
                            ((SeldeVo.xFA.TIProc)_proc.PowerLineDevices[i][j].MainProcessor).StatusSampler.Stop();
                    }
                }
            }
                
            try
            {
                // The mode is written before the start command so the scan uses the chosen mode.
                // Any failure is logged and shown instead of propagating.
                _proc.SendCmd_WritePlmDiscoveryMode(mode);
                _proc.SendCmd_WriteAntennaScanStart(ch);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                ExceptionHandler.ShowError(ex, "");
            }
          
        }

        // ---------------------------------------------------------------------

        void BtnStopScan_Click(object sender, RoutedEventArgs e)
        {
            // No confirmation is asked. The stop is followed by a request for the device list. The
            // buttons are not changed here; they change when UpdateScan runs on a Plm_Discovery
            // notification.
            _proc.SendCmd_WriteAntennaScanStop();
            _proc.SendCmd_ReadPlmGetDevices();
        }

        // ---------------------------------------------------------------------

        void BtnScanClear_Click(object sender, RoutedEventArgs e)
        {
            string s;
            byte ch;

            // Clear all channels?
            if (_initData.Channel >= 0)
            {
                s = string.Format(
                    "All stored scan devices information on input {0} will be cleared.\n", 
                    _proc.GetInputName((int)(AntennaInput)_initData.Channel));
                ch = (byte)_initData.Channel;
            }
            else
            {
                // No fixed channel means the whole memory is cleared, with 255 addressing all
                // inputs.
                s = "All stored scan devices information will be cleared.\n";
                ch = 255;
            }

            s += "Are you sure?";

            if (MyMessageBox.Show(
                   this,
                   s,
                   MessageBoxButton.YesNo,
                   MessageBoxImage.Exclamation)
                == MessageBoxResult.Yes)
            {
                // Sent only after the user answers Yes.
                _proc.SendCmd_WritePlmClearMemory(ch);
            }
        }

        void OnProc_ScanRunInfo(object sender, ScanRunInfoEventArgs e)
        {
            // The event may arrive off the UI thread. The handler re-runs itself synchronously on
            // the dispatcher and returns, so controls are only touched on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new Action(() => OnProc_ScanRunInfo(sender, e)));
                return;
            }

            txtScanCh.Text = string.Format("Scan running on input: {0}", _proc.GetInputName((int)(AntennaInput)e.ChRunning));

            // Stored for the summary written when Plm_DiscoveryInfo arrives.
            _devicesFound = e.DevicesFound;
            txtDevFound.Text = string.Format("Devices found: {0}", e.DevicesFound);
        }
        #endregion

        // ---------------------------------------------------------------------

    }
}
