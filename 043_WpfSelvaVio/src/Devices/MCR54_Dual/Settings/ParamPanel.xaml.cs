using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using SeldeVo.MCR54_Dual;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    /// <summary>
    /// Front panel settings of the unit: display brightness and timeouts, RF bar and channel
    /// selection modes, LED mode and panel lock, all unit data list parameters.
    /// </summary>
    public partial class ParamPanel : MCR54DualDeviceSettings
    {
        private readonly List<Control> _paramControls;

        public ParamPanel()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls = new List<Control> { updDpyBr, updDpyLowTimeout, updDpyOffTimeout, cmbRfBarMode, cmbChSelMode, cmbLedMode, chkPanelLocked };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeNumericUpDown(updDpyBr, _proc.Parameters[DataId.UserBasic.Common.DPY_BR]);
            DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[DataId.UserBasic.Common.DPY_LOW_TIMEOUT]);
            DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[DataId.UserBasic.Common.DPY_OFF_TIMEOUT]);
            DeviceSetting.InitializeComboBox(cmbRfBarMode, _proc.Parameters[DataId.UserBasic.Common.RF_BAR_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbChSelMode, _proc.Parameters[DataId.UserBasic.Common.CH_SEL_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbLedMode, _proc.Parameters[DataId.UserBasic.Common.LED_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeCheckBox(chkPanelLocked, _proc.Parameters[DataId.UserBasic.Common.PANEL_LOCKED]);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }
            // Only the control that shows the changed parameter is refreshed.
            foreach (var control in _paramControls.Where(c => c.Tag == sender))
                DeviceSetting.SetValue(control);
        }

        /// <summary>
        /// Status replies do not touch these settings, so the values being edited are kept.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
            foreach (var control in _paramControls)
                DeviceSetting.SetValue(control);
        }

        protected override void EvidenceChanges()
        {
            foreach (var control in _paramControls)
                DeviceSetting.CheckChanged(control);
        }

        public override bool Apply()
        {
            bool applied = false;
            foreach (var control in _paramControls)
                applied |= UpdateParameter(control);
            return applied;
        }
    }
}
