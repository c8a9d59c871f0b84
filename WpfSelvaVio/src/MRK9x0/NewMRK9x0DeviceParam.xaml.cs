/*
 * Edits the settings of the rack that holds an MRK9x0 module, through the module's SiProc
 * secondary processor. When loaded, the panel subscribes to the processor's DataChanged, shows the
 * cached values and asks the rack for name, boosters and temperature. Each reply refreshes every
 * control through Reset on the UI thread. Apply writes only what differs from the cached values,
 * and unloading removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SeldeVo.MRK9x0;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Device panel of the MRK9x0 parameter window: the settings of the rack the module sits in
    /// (its system interface): name and antenna boosters, and its temperature.
    /// </summary>
    public partial class NewMRK9x0DeviceParam : UserControl, INotifyPropertyChanged, ISetting
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler GlobalItemExpand;

        private readonly SiProc _siProc;
        private bool _paramChange = true;
        private bool _advanced;
        private bool _showIntest = true;
        private bool _showApplyReset = true;

        public NewMRK9x0DeviceParam(SeldeVo.MRK9x0.MRK9x0 Device, Window Wnd)
        {
            InitializeComponent();
            // The cast throws if the module's secondary processor is not an SiProc. The panel
            // keeps only this processor, not the module or the window.
            _siProc = (SiProc)Device.SecondaryProcessor;
        }

        /// <summary>
        /// Turning changes off disables the whole parameter tree.
        /// </summary>
        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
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
                // Hiding the column collapses it to zero width; showing it restores IntestWidth,
                // 140.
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
        /// Shows the values last read from the rack again.
        /// </summary>
        public void Reset()
        {
            // Reads the processor's cached values only and sends no command, so the controls show
            // what the last replies reported.
            txtName.Text = _siProc.Name.Value;
            chBoosterA.IsChecked = _siProc.Abias.BoosterA.BoosterOn;
            chBoosterB.IsChecked = _siProc.Abias.BoosterB.BoosterOn;
            lblTemp.Content = String.Format("{0} °C", _siProc.Temp.Temperature);
        }

        /// <summary>
        /// Sends the values that differ from the rack's.
        /// </summary>
        public void Apply(String sfilter, Object value)
        {
            // The name is written only when the text differs from the rack's, so pressing Apply
            // with nothing changed sends nothing.
            if (txtName.Text != _siProc.Name.Value)
                _siProc.SendCmd_WriteName(txtName.Text);
            // Both boosters go in one command, so changing either one resends both states.
            if (chBoosterA.IsChecked.Value != _siProc.Abias.BoosterA.BoosterOn || chBoosterB.IsChecked.Value != _siProc.Abias.BoosterB.BoosterOn)
                _siProc.SendCmd_WriteAbias(chBoosterA.IsChecked.Value, chBoosterB.IsChecked.Value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _siProc.DataChanged += OnSi_DataChanged;
            // Reset runs before the reads so the controls show the cached values at once; the
            // replies then refresh them.
            Reset();
            _siProc.SendCmd_ReadName();
            _siProc.SendCmd_ReadAbias();
            _siProc.SendCmd_ReadTempSi();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without this, the panel would keep being refreshed after it leaves the window.
            _siProc.DataChanged -= OnSi_DataChanged;
        }

        private void OnSi_DataChanged(object sender, DataChangedEventArgs e)
        {
            // The event may come off the UI thread, so Reset is queued on the dispatcher. Any
            // reply reloads all the controls, not only the three reads sent on load, so edits not
            // yet applied are replaced by the rack's values.
            Dispatcher.BeginInvoke(new Action(Reset));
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
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
