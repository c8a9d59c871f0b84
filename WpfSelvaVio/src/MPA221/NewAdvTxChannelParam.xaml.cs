/*
 * Edits one transmit set's name, RF power, power-on-startup and external antenna measurement
 * flags, and shows its tuned frequency, forward and reflected power, and SWR. On load the control
 * subscribes to the set's DataChanged and calls Reset to fill every field; on unload it
 * unsubscribes. Apply writes each differing value as its own command, and the device's replies
 * come back through DataChanged, which updates only the matching field. The flag properties switch
 * panels on or off and raise PropertyChanged for bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SeldeVo.MPA221;
using Norberio.Protocol;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Parameter panel of one transmit set of an MPA221 in NewAdvParameterWnd: name, RF power (a
    /// level of the unit's power table up to the set's maximum), power on startup and, in Advanced
    /// view, the external antenna measurement; then the set's measures. Apply sends what differs
    /// from the set, Reset shows the set's values again.
    /// </summary>
    public partial class NewAdvTxChannelParam : UserControl, INotifyPropertyChanged, ISetting
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler GlobalItemExpand;

        private readonly SeldeVo.MPA221.MPA221 _device;
        private readonly RfTx _tx;
        /// <summary>
        /// The constructor does not push these defaults to the controls; a panel changes only when
        /// its property setter runs.
        /// </summary>
        private bool _paramChange = true;
        private bool _advanced;
        private bool _showIntest = true;
        private bool _showApplyReset = true;

        /// <summary>
        /// IndexCh is the transmit set index (0-based); the title shows it 1-based.
        /// </summary>
        public NewAdvTxChannelParam(SeldeVo.MPA221.MPA221 Device, int IndexCh, Window Wnd)
        {
            InitializeComponent();
            _device = Device;
            // The 0-based index is cast straight to the FSProc.TX enum, so index 0 selects enum
            // value 0.
            _tx = Device.GetTransmitter((FSProc.TX)IndexCh);
            lblTitle.Content = String.Format("TX{0}", IndexCh + 1);
            // The external antenna row stays hidden until Advanced is set to true.
            rowExtAntMeas.Visibility = Visibility.Collapsed;
        }

        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
                // Disabling the panel blocks editing only; Apply still reads whatever the controls
                // hold.
                pnlParameters.IsEnabled = value;
                OnPropertyChanged("ParamChange");
            }
        }

        public bool Advanced
        {
            get { return _advanced; }
            set
            {
                _advanced = value;
                rowExtAntMeas.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("Advanced");
            }
        }

        public bool ShowIntest
        {
            get { return _showIntest; }
            set
            {
                _showIntest = value;
                columnIntest.Width = new GridLength(value ? IntestWidth : 0);
                // Every child of pnlParameters must be a StackPanel with at least one child, or
                // this loop throws.
                foreach (StackPanel row in pnlParameters.Children)
                    row.Children[0].Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("ShowIntest");
            }
        }

        /// <summary>
        /// Width given back to columnIntest when ShowIntest is true.
        /// </summary>
        public int IntestWidth => 140;

        public int ParamWidth => 220;

        public bool ShowApplyReset
        {
            get { return _showApplyReset; }
            set
            {
                _showApplyReset = value;
                pnlApplyReset.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("ShowApplyReset");
            }
        }

        public void ExpandedItem(TreeViewItem item)
        {
        }

        /// <summary>
        /// Shows the values last read from the set again; the power list holds the table's levels
        /// the set may use at its frequency.
        /// </summary>
        public void Reset()
        {
            txtName.Text = _tx.Name.Value;
            // The list is rebuilt on each Reset. With table values 0, 10, 20, 20, 50 and a maximum
            // of 30, the list holds 10 and 20, since zero, duplicates and values above the maximum
            // are skipped.
            cbPower.Items.Clear();
            foreach (int level in ((FSProc)_device.MainProcessor).PwrTable.Values)
                if (level > 0 && level <= _tx.MaxSettablePower && !cbPower.Items.Contains(level))
                    cbPower.Items.Add(level);
            // If the current power is 25, it is appended after 10 and 20, so SelectedItem still
            // finds a matching item.
            if (!cbPower.Items.Contains(_tx.RfTxPwr.Value))
                cbPower.Items.Add(_tx.RfTxPwr.Value);
            cbPower.SelectedItem = _tx.RfTxPwr.Value;
            chPwrOnStartup.IsChecked = _tx.PwrOnStartup;
            chExtAntMeas.IsChecked = _tx.IsExtAntMeasEnabled;
            ShowMeasures();
        }

        /// <summary>
        /// Sends the values that differ from the set's.
        /// </summary>
        public void Apply(String sfilter, Object value)
        {
            // Both sides are trimmed before the comparison, so a change of surrounding spaces
            // alone sends nothing.
            if (txtName.Text.Trim() != _tx.Name.Value)
                _tx.SendCmd_WriteName(txtName.Text.Trim());
            // An empty power list leaves SelectedItem null, and the power write is skipped.
            if (cbPower.SelectedItem != null && (int)cbPower.SelectedItem != _tx.RfTxPwr.Value)
                _tx.SendCmd_WriteRfPwr((int)cbPower.SelectedItem);
            // IsChecked.Value expects the boxes never to be indeterminate; a null state throws
            // here.
            if (chPwrOnStartup.IsChecked.Value != _tx.PwrOnStartup)
                _tx.SendCmd_WritePwrOnStartup(chPwrOnStartup.IsChecked.Value);
            if (chExtAntMeas.IsChecked.Value != _tx.IsExtAntMeasEnabled)
                _tx.SendCmd_WriteExtAntAttMeasEnable(chExtAntMeas.IsChecked.Value);
        }

        private void ShowMeasures()
        {
            // The frequency is shown in MHz with three decimals, so 433920000 Hz shows as
            // "433.920".
            lblFreq.Content = (_tx.TunedFreq.FreqHz / 1e6).ToString("F3");
            lblTxRfl.Content = String.Format("{0} / {1}", _tx.Status.TxPower, _tx.Status.RflPower);
            lblSwr.Content = _tx.Status.SWR.ToString("F2");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before Reset, so a reply arriving just after the fill still
            // updates the fields.
            _tx.DataChanged += OnTx_DataChanged;
            Reset();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _tx.DataChanged -= OnTx_DataChanged;
        }

        /// <summary>
        /// Each reply refreshes only the control it covers, so edits of the others are kept.
        /// </summary>
        private void OnTx_DataChanged(object sender, DataChangedEventArgs e)
        {
            // DataChanged may fire off the UI thread, so the same call is posted to the dispatcher
            // and this pass returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnTx_DataChanged(sender, e)));
                return;
            }
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.NAME:
                    txtName.Text = _tx.Name.Value;
                    break;
                case NETv2Msg.Cmd.RF_PWR:
                    // Uses the same append rule as Reset, so a power outside the table can still
                    // be selected.
                    if (!cbPower.Items.Contains(_tx.RfTxPwr.Value))
                        cbPower.Items.Add(_tx.RfTxPwr.Value);
                    cbPower.SelectedItem = _tx.RfTxPwr.Value;
                    break;
                case NETv2Msg.Cmd.PWR_ON_STARTUP:
                    chPwrOnStartup.IsChecked = _tx.PwrOnStartup;
                    break;
                case NETv2Msg.Cmd.EXT_ATT_MEAS:
                    chExtAntMeas.IsChecked = _tx.IsExtAntMeasEnabled;
                    break;
                case NETv2Msg.Cmd.STATUS:
                // Status and tuning replies both refresh all three measures together.
                case NETv2Msg.Cmd.TUNEFREQUENCY:
                    ShowMeasures();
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

        protected void OnPropertyChanged(string propertyName)
        {
            // When nothing is subscribed, no event is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
