/*
 * Edits the concentrator's name and the boosters of its two antennas. On load the panel subscribes
 * to the processor's DataChanged, shows the values cached in the processor, then asks for fresh
 * ones; name and bias replies update the controls on the UI thread. Apply compares each control
 * with the cached value and writes only what differs. Reset puts the cached values back.
 * ParamChange, ShowIntest and ShowApplyReset each change a control directly and also raise
 * PropertyChanged for bindings.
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
    /// Device panel of the MRK920 parameter window: the concentrator's name and the boosters of
    /// its two antennas.
    /// </summary>
    public partial class NewMRK920DeviceParam : UserControl, INotifyPropertyChanged, ISetting
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler GlobalItemExpand;

        /// <summary>
        /// The hard cast fails at construction when the device's main processor is not a
        /// Concentrator, so every later use of _proc can assume that type.
        /// </summary>
        private readonly Concentrator _proc;
        private bool _paramChange = true;
        private bool _advanced;
        private bool _showIntest = true;
        private bool _showApplyReset = true;

        public NewMRK920DeviceParam(SeldeVo.MRK920.MRK920 Device, Window Wnd)
        {
            InitializeComponent();
            _proc = (Concentrator)Device.MainProcessor;
        }

        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
                // Disabling the whole parameter tree blocks edits while changes are not allowed,
                // without touching each control.
                treeParameters.IsEnabled = value;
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
                // Hiding gives the column a width of 0 rather than removing it, and showing it
                // again gives it the fixed IntestWidth of 140.
                columnIntest.Width = new GridLength(value ? IntestWidth : 0);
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
        /// Shows the values last read from the concentrator again.
        /// </summary>
        public void Reset()
        {
            txtName.Text = _proc.Name.Value;
            chAntennaA.IsChecked = _proc.Abias.AntennaA.CommandOn;
            chAntennaB.IsChecked = _proc.Abias.AntennaB.CommandOn;
        }

        /// <summary>
        /// Sends the values that differ from the concentrator's.
        /// </summary>
        public void Apply(String sfilter, Object value)
        {
            // The comparison is with the last value read from the concentrator, so an unchanged
            // name sends no command.
            if (txtName.Text != _proc.Name.Value)
                _proc.SendCmd_WriteName(txtName.Text, true);
            // One write carries both antennas. A change to either one therefore resends both
            // states, for example A turned on with B unchanged sends (true, false).
            if (chAntennaA.IsChecked.Value != _proc.Abias.AntennaA.CommandOn || chAntennaB.IsChecked.Value != _proc.Abias.AntennaB.CommandOn)
                _proc.SendCmd_WriteAbias(chAntennaA.IsChecked.Value, chAntennaB.IsChecked.Value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing before the reads are sent lets their replies reach OnProc_DataChanged.
            // Reset fills the controls with cached values until those replies arrive.
            _proc.DataChanged += OnProc_DataChanged;
            Reset();
            _proc.SendCmd_ReadName();
            _proc.SendCmd_ReadAbias();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without this, the processor's event would keep referencing the panel and updating
            // its controls after the panel has left the window.
            _proc.DataChanged -= OnProc_DataChanged;
        }

        /// <summary>
        /// Only the name and antenna replies refresh the panel; the polled status does not.
        /// </summary>
        private void OnProc_DataChanged(object sender, DataChangedEventArgs e)
        {
            // The processor may raise DataChanged off the UI thread. The call is queued again on
            // the dispatcher, where CheckAccess is true and the switch runs.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnProc_DataChanged(sender, e)));
                return;
            }
            // Commands other than the two read replies fall through the switch and change nothing.
            switch ((MRKOldMsg.Cmd)e.Command)
            {
                case MRKOldMsg.Cmd.NAME_RD:
                    txtName.Text = _proc.Name.Value;
                    break;
                case MRKOldMsg.Cmd.ABIAS_RD:
                    chAntennaA.IsChecked = _proc.Abias.AntennaA.CommandOn;
                    chAntennaB.IsChecked = _proc.Abias.AntennaB.CommandOn;
                    break;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply ignores both arguments, so the filter and the value given here have no effect.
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
