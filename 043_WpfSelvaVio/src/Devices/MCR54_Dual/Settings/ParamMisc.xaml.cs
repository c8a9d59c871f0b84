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
    /// Miscellaneous unit settings: AES3 and local scan modes, camera signalling and the Sony
    /// output attenuations, all unit data list parameters.
    /// </summary>
    public partial class ParamMisc : MCR54DualDeviceSettings
    {
        private readonly List<Control> _paramControls;

        public ParamMisc()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls = new List<Control> { cmbAes3Mode, cmbLocalScanMode, chkCameraSigAudio, chkCameraSigBattLow, cmbSonyOutAtt, cmbSony2OutAtt };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeComboBox(cmbAes3Mode, _proc.Parameters[DataId.UserBasic.Common.AES3_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbLocalScanMode, _proc.Parameters[DataId.UserBasic.Common.LOCAL_SCAN_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeCheckBox(chkCameraSigAudio, _proc.Parameters[DataId.UserBasic.Common.CAMERA_SIGNALLING_AUDIO]);
            DeviceSetting.InitializeCheckBox(chkCameraSigBattLow, _proc.Parameters[DataId.UserBasic.Common.CAMERA_SIGNALLING_TX_BATT_LOW]);
            DeviceSetting.InitializeComboBox(cmbSonyOutAtt, _proc.Parameters[DataId.UserBasic.Common.SONY_OUT_ATT], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbSony2OutAtt, _proc.Parameters[DataId.UserBasic.Common.SONY2_OUT_ATT], _proc.DataList.Enums);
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
