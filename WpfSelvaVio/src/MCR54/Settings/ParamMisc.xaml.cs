using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Miscellaneous unit settings: AES3 and local scan modes, camera signalling and the Sony
    /// output attenuations, all unit data list parameters.
    /// </summary>
    public partial class ParamMisc : MCR54DeviceSettings
    {
        // layout not in the code: unit ids as the MCR54-D's DataId.UserBasic.Common (as SeldeVo.ConfigSpecs.ParameterId)
        private const int AES3_MODE = 6;
        private const int CAMERA_SIGNALLING_AUDIO = 15;
        private const int CAMERA_SIGNALLING_TX_BATT_LOW = 16;
        private const int LOCAL_SCAN_MODE = 18;
        private const int SONY2_OUT_ATT = 24;
        private const int SONY_OUT_ATT = 25;

        public ParamMisc()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls = new List<Control> { cmbAes3Mode, cmbLocalScanMode, chkCameraSigAudio, chkCameraSigBattLow, cmbSonyOutAtt, cmbSony2OutAtt };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeComboBox(cmbAes3Mode, _proc.Parameters[AES3_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbLocalScanMode, _proc.Parameters[LOCAL_SCAN_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeCheckBox(chkCameraSigAudio, _proc.Parameters[CAMERA_SIGNALLING_AUDIO]);
            DeviceSetting.InitializeCheckBox(chkCameraSigBattLow, _proc.Parameters[CAMERA_SIGNALLING_TX_BATT_LOW]);
            DeviceSetting.InitializeComboBox(cmbSonyOutAtt, _proc.Parameters[SONY_OUT_ATT], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbSony2OutAtt, _proc.Parameters[SONY2_OUT_ATT], _proc.DataList.Enums);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            FollowParameters(_proc.Parameters.Values, true);
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            FollowParameters(_proc.Parameters.Values, false);
        }

        /// <summary>
        /// Status replies do not touch these settings, so the values being edited are kept.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters() => UpdateParamControls();

        protected override void EvidenceChanges() => EvidenceParamControls();

        public override bool Apply() => ApplyParamControls();
    }
}
