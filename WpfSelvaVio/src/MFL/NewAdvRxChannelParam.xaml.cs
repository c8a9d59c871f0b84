/*
 * A WPF panel edits five settings of one optical link: name, on state, gain, failsafe and booster.
 * On load it subscribes to the link's DataChanged event and copies the link's values into the
 * controls, and on unload it unsubscribes. Apply compares each control with the link's current
 * value and sends one write command for each value that differs. DataChanged may fire off the UI
 * thread, so the handler moves itself onto the Dispatcher before it touches any control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SeldeVo.MFL;
using Norberio.Protocol;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MFL
{
    /// <summary>
    /// Parameter panel of one optical link of an MFL in NewAdvParameterWnd: name, on, gain,
    /// failsafe and booster. Apply sends what differs from the link, Reset shows the link's
    /// values again.
    /// </summary>
    public partial class NewAdvRxChannelParam : UserControl, INotifyPropertyChanged, ISetting
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler GlobalItemExpand;

        private readonly OpticalCh _link;
        private bool _paramChange = true;
        private bool _advanced;
        private bool _showIntest = true;
        private bool _showApplyReset = true;

        /// <summary>
        /// IndexCh is the link index (0-based); the title shows it 1-based.
        /// </summary>
        public NewAdvRxChannelParam(SeldeVo.MFL.MFL Device, int IndexCh, Window Wnd)
        {
            InitializeComponent();
            _link = Device.GetLink((FSProc.Link)IndexCh);
            // Link type plus the 1-based index, e.g. an RX link at index 2 is titled "RX3".
            lblTitle.Content = String.Format("{0}{1}", _link.Type, IndexCh + 1);
        }

        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
                // Disabling the container disables every editor inside it, so the values stay
                // visible but cannot be edited.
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
                // Width in device-independent pixels, from IntestWidth (140) when shown or 0 when
                // hidden.
                columnIntest.Width = new GridLength(value ? IntestWidth : 0);
                // The foreach casts every child of pnlParameters to StackPanel, so each child must
                // be one, and the first element of each row is hidden together with the column.
                foreach (StackPanel row in pnlParameters.Children)
                    row.Children[0].Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("ShowIntest");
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
                OnPropertyChanged("ShowApplyReset");
            }
        }

        public void ExpandedItem(TreeViewItem item)
        {
        }

        /// <summary>
        /// Shows the values last read from the link again.
        /// </summary>
        public void Reset()
        {
            txtName.Text = _link.Name.Value;
            chOn.IsChecked = _link.Status.On;
            // F1 gives one decimal in the current culture, e.g. 12 becomes "12.0". Apply parses
            // with the same culture, so the two stay consistent.
            txtGain.Text = _link.Gain.Value.ToString("F1");
            chFailsafe.IsChecked = _link.IsFailsafeActive;
            chBooster.IsChecked = _link.IsBoostActive;
        }

        /// <summary>
        /// Sends the values that differ from the link's; a gain that is no number is not sent.
        /// </summary>
        public void Apply(String sfilter, Object value)
        {
            if (txtName.Text != _link.Name.Value)
                _link.SendCmd_WriteName(txtName.Text);
            // IsChecked.Value needs two-state check boxes, because a null state would throw here.
            if (chOn.IsChecked.Value != _link.Status.On)
                _link.SendCmd_LinkWriteOn(chOn.IsChecked.Value);
            // Both sides are rounded to the one decimal that is displayed. A link gain of 12.04
            // shown as "12.0" rounds to 12.0 on both sides and is not resent, while the parsed
            // value is sent unrounded.
            if (double.TryParse(txtGain.Text, out double gain) && Math.Round(gain, 1) != Math.Round(_link.Gain.Value, 1))
                _link.SendCmd_LinkWriteGain(gain);
            if (chFailsafe.IsChecked.Value != _link.IsFailsafeActive)
                _link.SendCmd_LinkWriteFailsafe(chFailsafe.IsChecked.Value);
            if (chBooster.IsChecked.Value != _link.IsBoostActive)
                _link.SendCmd_LinkWriteBooster(chBooster.IsChecked.Value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and unsubscribing on Unloaded ties the handler to the panel
            // being on screen, so a removed panel is not kept alive or updated by the link. Reset
            // runs after subscribing so the controls start from the link's values.
            _link.DataChanged += OnLink_DataChanged;
            Reset();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _link.DataChanged -= OnLink_DataChanged;
        }

        /// <summary>
        /// Each reply refreshes only the control it covers, so edits of the others are kept.
        /// </summary>
        private void OnLink_DataChanged(object sender, DataChangedEventArgs e)
        {
            // Re-queues the same call on the UI thread and returns, so the code below always runs
            // on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnLink_DataChanged(sender, e)));
                return;
            }
            // Command and SubCommand arrive as numbers and are cast to the protocol enums.
            // Commands or subcommands not listed here change nothing.
            if ((NETv2Msg.Cmd)e.Command == NETv2Msg.Cmd.NAME)
                txtName.Text = _link.Name.Value;
            else if ((NETv2Msg.Cmd)e.Command == NETv2Msg.Cmd.LINK)
            {
                switch ((NETv2Msg.SubCmd)e.SubCommand)
                {
                    case NETv2Msg.SubCmd.LINK_ACTIVATE:
                        chOn.IsChecked = _link.Status.On;
                        break;
                    case NETv2Msg.SubCmd.LINK_GAIN:
                        txtGain.Text = _link.Gain.Value.ToString("F1");
                        break;
                    case NETv2Msg.SubCmd.LINK_FAILSAFE:
                        chFailsafe.IsChecked = _link.IsFailsafeActive;
                        break;
                    case NETv2Msg.SubCmd.LINK_BOOST:
                        chBooster.IsChecked = _link.IsBoostActive;
                        break;
                }
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply does not read either argument, so the filter text and value have no effect
            // here.
            Apply("All", null);
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
