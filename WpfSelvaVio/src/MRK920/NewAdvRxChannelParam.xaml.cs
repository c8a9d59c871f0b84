/*
 * Edits one receiver's settings through text, combo and check controls. The constructor fills the
 * combos, Loaded subscribes to the receiver's DataChanged and shows its values, and Unloaded
 * unsubscribes. Apply sends one command per setting that differs. The receiver's replies come back
 * through OnRx_DataChanged, which refreshes just the matching control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SeldeVo.MRK920;
using Norberio.Protocol;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Parameter panel of one receiver of an MRK920 in NewAdvParameterWnd: name, squelch, tuned
    /// group and channel, and remote control. Apply sends what differs from the receiver, Reset
    /// shows the receiver's values again.
    /// </summary>
    public partial class NewAdvRxChannelParam : UserControl, INotifyPropertyChanged, ISetting
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler GlobalItemExpand;

        private readonly Rx _RfRx;
        /// <summary>
        /// Parameters start editable. The setter enables or disables the whole pnlParameters panel
        /// together with the flag.
        /// </summary>
        private bool _paramChange = true;
        private bool _advanced;
        private bool _showIntest = true;
        private bool _showApplyReset = true;

        /// <summary>
        /// IndexCh is the receiver's slot (0-based); the title shows it 1-based.
        /// </summary>
        public NewAdvRxChannelParam(SeldeVo.MRK920.MRK920 Device, int IndexCh, Window Wnd)
        {
            InitializeComponent();
            _RfRx = Device.GetReceiver(IndexCh);
            lblTitle.Content = String.Format("RX{0}", IndexCh + 1);

            // The squelch items keep the SQUELCH_TAB order, so a combo index equals a squelch
            // level, both when shown and when sent.
            foreach (string level in Rx.SquelchData.SQUELCH_TAB)
                cbSquelch.Items.Add(level);
            cbGrType.Items.Add(GrType.Factory);
            cbGrType.Items.Add(GrType.User);
            // The groups are split evenly between factory and user groups.
            for (int i = 0; i < Rx.GR_NUM / 2; i++)
                cbGroup.Items.Add(i.ToString("D2"));
            // Channels are listed in hex, so channel 10 appears as "A", while groups use two
            // decimal digits, so group 5 appears as "05".
            for (int i = 0; i < Rx.CH_NUM; i++)
                cbChannel.Items.Add(i.ToString("X"));
        }

        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
                pnlParameters.IsEnabled = value;
                OnPropertyChanged("ParamChange");
            }
        }

        public bool Advanced
        {
            get { return _advanced; }
            set { _advanced = value; OnPropertyChanged("Advanced"); }
        }

        public bool ShowIntest
        {
            get { return _showIntest; }
            set
            {
                _showIntest = value;
                // The first child of each row is collapsed together with the column. Every child
                // of pnlParameters must be a StackPanel, or the foreach cast throws.
                columnIntest.Width = new GridLength(value ? IntestWidth : 0);
                foreach (StackPanel row in pnlParameters.Children)
                    row.Children[0].Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("ShowIntest");
            }
        }

        /// <summary>
        /// The column width used when the intest column is shown, in WPF device-independent units.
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
        /// Shows the values last read from the receiver again.
        /// </summary>
        public void Reset()
        {
            // Overwrites every control, discarding unsent edits.
            txtName.Text = _RfRx.Name.Value;
            cbSquelch.SelectedIndex = _RfRx.Squelch.Level;
            ShowTunedChannel();
            lblFrequency.Content = _RfRx.TunedFreq.FreqMHz.ToString("F3");
            chLocked.IsChecked = _RfRx.Status.RemoteControl;
        }

        /// <summary>
        /// Sends the values that differ from the receiver's.
        /// </summary>
        public void Apply(String sfilter, Object value)
        {
            // Neither argument is read. Each setting is compared on its own, so an unchanged
            // setting sends nothing.
            if (txtName.Text != _RfRx.Name.Value)
                _RfRx.SendCmd_WriteName(txtName.Text);
            // An index of -1 means nothing is selected, and the squelch is then left alone.
            if (cbSquelch.SelectedIndex >= 0 && cbSquelch.SelectedIndex != _RfRx.Squelch.Level)
                _RfRx.SendCmd_WriteSquelch(cbSquelch.SelectedIndex);
            // Group type, group and channel go out in a single command when any one of them
            // differs, and only when all three combos have a selection.
            if (cbGrType.SelectedIndex >= 0 && cbGroup.SelectedIndex >= 0 && cbChannel.SelectedIndex >= 0 &&
                ((GrType)cbGrType.SelectedItem != _RfRx.TunedChannel.GrType || cbGroup.SelectedIndex != _RfRx.TunedChannel.Group || cbChannel.SelectedIndex != _RfRx.TunedChannel.Channel))
                _RfRx.SendCmd_WriteTunedChannel((GrType)cbGrType.SelectedItem, cbGroup.SelectedIndex, cbChannel.SelectedIndex);
            if (chLocked.IsChecked.Value != _RfRx.Status.RemoteControl)
                _RfRx.SendCmd_RemoteLock(chLocked.IsChecked.Value);
        }

        private void ShowTunedChannel()
        {
            // The group-type items are the enum values themselves, so they are matched by item;
            // group and channel numbers equal their combo index.
            cbGrType.SelectedItem = _RfRx.TunedChannel.GrType;
            cbGroup.SelectedIndex = _RfRx.TunedChannel.Group;
            cbChannel.SelectedIndex = _RfRx.TunedChannel.Channel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing before Reset means a reply arriving after the controls are filled still
            // updates them. Unloaded removes the handler, so a detached panel stops reacting.
            _RfRx.DataChanged += OnRx_DataChanged;
            Reset();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _RfRx.DataChanged -= OnRx_DataChanged;
        }

        /// <summary>
        /// Each reply refreshes only the control it covers, so edits of the others are kept.
        /// </summary>
        private void OnRx_DataChanged(object sender, DataChangedEventArgs e)
        {
            // DataChanged may be raised off the UI thread. The call is re-queued on the dispatcher
            // with the same arguments and runs asynchronously.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnRx_DataChanged(sender, e)));
                return;
            }
            // Commands not listed here are ignored.
            switch ((MRKOldMsg.Cmd)e.Command)
            {
                case MRKOldMsg.Cmd.NAME_RD:
                    txtName.Text = _RfRx.Name.Value;
                    break;
                case MRKOldMsg.Cmd.SQUELCH_RD:
                    cbSquelch.SelectedIndex = _RfRx.Squelch.Level;
                    break;
                case MRKOldMsg.Cmd.CH_RD:
                    ShowTunedChannel();
                    break;
                case MRKOldMsg.Cmd.FREQ_RD:
                    // Three decimals, so 433.5 MHz shows as "433.500".
                    lblFrequency.Content = _RfRx.TunedFreq.FreqMHz.ToString("F3");
                    break;
                case MRKOldMsg.Cmd.STATUS_RD:
                    chLocked.IsChecked = _RfRx.Status.RemoteControl;
                    break;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // "All" is passed, though Apply does not read it.
            Apply("All", null);
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
