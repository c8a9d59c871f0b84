/*
 * Settings page for the MCR54 Dual headphone output: volume, signal selection and receiver
 * selection. The controls are bound to the HP_VOL, HP_SIG_SEL and HP_RX_SEL user parameters. A
 * change to any parameter of the processor or the receiver is moved to the UI thread and refreshes
 * the matching control. Status replies are ignored. Apply writes all three controls back and
 * reports whether any of them changed.
 */
using MahApps.Metro.Controls;
using SeldeVo;
using SeldeVo.DataList;
using SeldeVo.MCR54_Dual;
using Wpf_SelvaVio.Plugin;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    public partial class ParamHeadphone : MCR54DualDeviceSettings
    {
        public ParamHeadphone()
        {
            InitializeComponent();

            // The base class keeps the main grid as _gridMain.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Volume and signal selection are set up by the DeviceSetting helpers, the signal
            // selection from the processor's enum list.
            DeviceSetting.InitializeNumericUpDown(updVolume, _proc.Parameters[DataId.UserBasic.Common.HP_VOL]);

            DeviceSetting.InitializeComboBox(cmbSigSel, _proc.Parameters[DataId.UserBasic.Common.HP_SIG_SEL], _proc.DataList.Enums);

            // One item per receiver channel, with a zero-based Tag. For example, two channels give
            // RX1 (Tag 0) and RX2 (Tag 1).
            for (var i = 0; i < _proc.Channels.Count; i++)
                cmbRxSel.Items.Add(new ComboBoxItem() { Content = string.Format("RX{0}", i + 1), Tag = i });
            // This combo box gets its parameter in Tag by hand because its items come from the
            // channel count, not from an enum list.
            cmbRxSel.Tag = _proc.Parameters[DataId.UserBasic.Common.HP_RX_SEL];
        }
        
        public override void AttachEvents()
        {
            base.AttachEvents();
            // Both parameter sets are watched; the handler's domain check drops everything outside
            // the user domain.
            foreach (var item in _proc.Parameters.Values)
                item.PropertyChanged += Parameter_ValueChanged;

            foreach (var item in _receiver.Parameters.Values)
                item.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            // This undoes AttachEvents, both parameter sets included.
            base.DetachEvents();
            foreach (var item in _proc.Parameters.Values)
                item.PropertyChanged -= Parameter_ValueChanged;

            foreach (var item in _receiver.Parameters.Values)
                item.PropertyChanged -= Parameter_ValueChanged;
        }

        void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke waits, so the thread that raised the change blocks until the control has
                // been refreshed.
                Dispatcher.Invoke(new System.Action(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            var param = sender as Parameter;
            // The domain check keeps an ID in another domain from being taken for one of these
            // three.
            if (param == null || param.DomainId != DataId.UserBasic.DOMAIN_ID)
                return;

            // Any other ID is ignored.
            switch (param.ID)
            {
                case DataId.UserBasic.Common.HP_VOL:
                    UpdateHpVolume();
                    break;

                case DataId.UserBasic.Common.HP_SIG_SEL:
                    UpdateHpSigSel();
                    break;

                case DataId.UserBasic.Common.HP_RX_SEL:
                    UpdateHpRxSel();
                    break;
            }
        }

        /// <summary>
        /// Status replies do not touch these settings, so the values being edited are kept.
        /// </summary>
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
        }

        /// <summary>
        /// All three controls are refreshed from their parameters.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateHpVolume();
            UpdateHpSigSel();
            UpdateHpRxSel();
        }

        /// <summary>
        /// Controls whose value differs from the parameter are marked as changed.
        /// </summary>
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

        /// <summary>
        /// The non-short-circuit |= runs all three UpdateParameter calls even after one returns
        /// true. The result is true if any of them did.
        /// </summary>
        public override bool Apply()
        {
            bool show = false;
            show |= UpdateParameter(updVolume);
            show |= UpdateParameter(cmbSigSel);
            show |= UpdateParameter(cmbRxSel);
            return show;
        }
    }
}
