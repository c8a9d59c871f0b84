/*
 * Shows and edits three headphone settings of an MCR54 processor: volume in a numeric box, signal
 * selection in a combo box, and the receiver feed in a combo box filled with one entry per
 * channel. The controls are bound to their parameters when the page is set up. Later, parameter
 * change events from the processor and the receiver refresh only the control whose parameter
 * changed. Apply pushes all three controls back to their parameters.
 */
using MahApps.Metro.Controls;
using SeldeVo;
using SeldeVo.ConfigSpecs;
using SeldeVo.DataList;
using SeldeVo.MCR54;
using Wpf_SelvaVio.Plugin;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MCR54.Settings
{
    public partial class ParamHeadphone : MCR54DeviceSettings
    {
        public ParamHeadphone()
        {
            InitializeComponent();

            // The grid is stored in the base field only after InitializeComponent, because
            // gridMain does not exist until the XAML has been loaded.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeNumericUpDown(updVolume, _proc.Parameters[ParameterId.HpVolCh43]);

            DeviceSetting.InitializeComboBox(cmbSigSel, _proc.Parameters[ParameterId.HpSigSel], _proc.DataList.Enums);

            // Items are labelled from one but tagged from zero. With four channels the combo lists
            // RX1 to RX4, tagged 0 to 3. The combo's own Tag holds the bound parameter.
            for (var i = 0; i < _proc.Channels.Count; i++)
                cmbRxSel.Items.Add(new ComboBoxItem() { Content = string.Format("RX{0}", i + 1), Tag = i });
            cmbRxSel.Tag = _proc.Parameters[ParameterId.HpRxSel1];
        }
        
        public override void AttachEvents()
        {
            base.AttachEvents();
            // The handler is hooked to every parameter and filters by domain and ID itself.
            // DetachEvents removes exactly the same set, so the two calls must stay paired or
            // handlers will pile up.
            foreach (var item in _proc.Parameters.Values)
                item.PropertyChanged += Parameter_ValueChanged;

            foreach (var item in _receiver.Parameters.Values)
                item.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var item in _proc.Parameters.Values)
                item.PropertyChanged -= Parameter_ValueChanged;

            foreach (var item in _receiver.Parameters.Values)
                item.PropertyChanged -= Parameter_ValueChanged;
        }

        void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Change events can arrive on a non-UI thread. The handler re-enters itself
            // synchronously on the dispatcher thread before it touches any control.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            var param = sender as Parameter;
            if (param == null || param.DomainId != (int)DomainIdMcr54Fw.Lps)  // only for parameter set DomainIdMcr54Fw.Lps
                return;

            switch (param.ID)
            {
                case (int)ParameterId.HpVolCh43:
                    UpdateHpVolume();
                    break;

                case (int)ParameterId.HpSigSel:
                    UpdateHpSigSel();
                    break;

                case (int)ParameterId.HpRxSel1:
                    UpdateHpRxSel();
                    break;
            }
        }

        protected override void UpdateParameters()
        {
            UpdateHpVolume();
            UpdateHpSigSel();
            UpdateHpRxSel();
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(updVolume);
            DeviceSetting.CheckChanged(cmbSigSel);
            DeviceSetting.CheckChanged(cmbRxSel);
        }

        private void UpdateHpVolume()
        {
            DeviceSetting.SetValue(updVolume);
        }

        private void UpdateHpSigSel()
        {
            DeviceSetting.SetValue(cmbSigSel);
        }

        private void UpdateHpRxSel()
        {
            DeviceSetting.SetValue(cmbRxSel);
        }

        public override bool Apply()
        {
            // |= is used instead of || so that every control is applied even after one has already
            // returned true. The result is true if any of the three calls returned true.
            bool show = false;
            show |= UpdateParameter(updVolume);
            show |= UpdateParameter(cmbSigSel);
            show |= UpdateParameter(cmbRxSel);
            return show;
        }
    }
}
