using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using SeldeVo.MFLC;
using Norberio.Protocol;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MFLC
{
    /// <summary>
    /// Device panel of an MFLC in NewAdvParameterWnd: name, display and panel lock, serial and
    /// version, and the power supply alarms the window hands over. Apply sends what differs from
    /// the unit, Reset shows the unit's values again.
    /// </summary>
    public partial class NewMFLCDeviceParam : UserControl
    {
        private readonly SeldeVo.MFLC.MFLC _device;
        private readonly FSProc _proc;
        private bool _paramChange = true;
        private bool _showApplyReset = true;

        /// <summary>
        /// Alarms shown under the settings once AssociateAlarms is called; null shows none.
        /// </summary>
        public ObservableCollection<UserAlarm> PwrListAlarms;

        public NewMFLCDeviceParam(SeldeVo.MFLC.MFLC Device, Window Wnd)
        {
            InitializeComponent();
            _device = Device;
            _proc = (FSProc)Device.MainProcessor;
        }

        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
                pnlParameters.IsEnabled = value;
            }
        }

        public int IntestWidth => 140;

        public int ParamWidth => 220;

        public bool ShowApplyReset
        {
            get { return _showApplyReset; }
            set
            {
                _showApplyReset = value;
                pnlApplyReset.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void AssociateAlarms()
        {
            lstAlarms.ItemsSource = PwrListAlarms;
        }

        /// <summary>
        /// Shows the values last read from the unit again.
        /// </summary>
        public void Reset()
        {
            txtName.Text = _proc.Name.Value;
            txtBrightness.Text = _proc.Display.Contrast.ToString();
            txtTimeout.Text = _proc.Display.Timeout.ToString();
            chLocked.IsChecked = _proc.IsPanelLocked;
            lblSerial.Content = _device.Serial?.Value;
            lblVersion.Content = _proc.AppVersion?.ToString();
        }

        /// <summary>
        /// Sends the values that differ from the unit's; a display value that is no number is not
        /// sent.
        /// </summary>
        public void Apply(String sFilter, Object value)
        {
            if (txtName.Text.Trim() != _proc.Name.Value)
                _proc.SendCmd_WriteName(txtName.Text.Trim());
            if (byte.TryParse(txtTimeout.Text, out byte timeout) && byte.TryParse(txtBrightness.Text, out byte contrast)
                && (timeout != _proc.Display.Timeout || contrast != _proc.Display.Contrast))
                _proc.SendCmd_WriteDisplay(timeout, contrast);
            if (chLocked.IsChecked.Value != _proc.IsPanelLocked)
                _proc.SendCmd_WriteRemoteLock(chLocked.IsChecked.Value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _proc.DataChanged += OnProc_DataChanged;
            Reset();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _proc.DataChanged -= OnProc_DataChanged;
        }

        /// <summary>
        /// Each reply refreshes only the controls it covers, so edits of the others are kept.
        /// </summary>
        private void OnProc_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnProc_DataChanged(sender, e)));
                return;
            }
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.NAME:
                    txtName.Text = _proc.Name.Value;
                    break;
                case NETv2Msg.Cmd.DISPLAY:
                    txtBrightness.Text = _proc.Display.Contrast.ToString();
                    txtTimeout.Text = _proc.Display.Timeout.ToString();
                    break;
                case NETv2Msg.Cmd.LOCK:
                    chLocked.IsChecked = _proc.IsPanelLocked;
                    break;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Apply("All", null);
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }
    }
}
