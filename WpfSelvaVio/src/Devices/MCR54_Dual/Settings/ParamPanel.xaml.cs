/*
 * Binds seven front panel controls to unit (_proc) parameters: three numeric fields, three enum
 * combos and one check box. IntilizeControls ties each control to its parameter, and AttachEvents
 * and DetachEvents start and stop following every _proc parameter. Filling, change marking and
 * writing are handed to the shared ParamControls helpers.
 */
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
        public ParamPanel()
        {
            InitializeComponent();
            _gridMain = gridMain;
            // Assigns a new list instead of adding to the inherited one, so _paramControls holds
            // exactly these seven controls.
            _paramControls = new List<Control> { updDpyBr, updDpyLowTimeout, updDpyOffTimeout, cmbRfBarMode, cmbChSelMode, cmbLedMode, chkPanelLocked };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeNumericUpDown(updDpyBr, _proc.Parameters[DataId.UserBasic.Common.DPY_BR]);
            DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[DataId.UserBasic.Common.DPY_LOW_TIMEOUT]);
            DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[DataId.UserBasic.Common.DPY_OFF_TIMEOUT]);
            // The three combo boxes take their items from the processor's data list enums.
            DeviceSetting.InitializeComboBox(cmbRfBarMode, _proc.Parameters[DataId.UserBasic.Common.RF_BAR_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbChSelMode, _proc.Parameters[DataId.UserBasic.Common.CH_SEL_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbLedMode, _proc.Parameters[DataId.UserBasic.Common.LED_MODE], _proc.DataList.Enums);
            DeviceSetting.InitializeCheckBox(chkPanelLocked, _proc.Parameters[DataId.UserBasic.Common.PANEL_LOCKED]);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            FollowParameters(_proc.Parameters.Values, true);
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            // Passes the same parameter set as AttachEvents, so every subscription made there is
            // removed again.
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

        /// <summary>
        /// Returns whatever ApplyParamControls reports for this page's controls.
        /// </summary>
        public override bool Apply() => ApplyParamControls();
    }
}
