using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Front panel settings of the unit: display brightness and timeouts, RF bar and channel
    /// selection modes, LED mode and panel lock, all unit data list parameters.
    /// </summary>
    public partial class ParamPanel : MCR54DeviceSettings
    {
        // layout not in the code: unit ids as the MCR54-D's DataId.UserBasic.Common (as SeldeVo.ConfigSpecs.ParameterId)
        private const int DPY_BR = 0;
        private const int DPY_LOW_TIMEOUT = 1;
        private const int DPY_OFF_TIMEOUT = 2;
        private const int RF_BAR_MODE = 4;
        private const int CH_SEL_MODE = 5;
        private const int LED_MODE = 7;
        private const int PANEL_LOCKED = 8;

        public ParamPanel()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls = new List<Control> { updDpyBr, updDpyLowTimeout, updDpyOffTimeout, cmbRfBarMode, cmbChSelMode, cmbLedMode, chkPanelLocked };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeNumericUpDown(updDpyBr, _proc.Parameters[DPY_BR]);
            DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[DPY_LOW_TIMEOUT]);
            DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[DPY_OFF_TIMEOUT]);
            DeviceSetting.InitializeComboBox(cmbRfBarMode, _proc.Parameters[RF_BAR_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbChSelMode, _proc.Parameters[CH_SEL_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbLedMode, _proc.Parameters[LED_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeCheckBox(chkPanelLocked, _proc.Parameters[PANEL_LOCKED]);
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
