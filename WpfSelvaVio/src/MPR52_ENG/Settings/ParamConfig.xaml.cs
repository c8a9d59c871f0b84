/*
 * Settings page for the unit-wide diversity operating mode of an MPR52Eng processor.
 * UpdateParameters loads the processor's mode into the combo, EvidenceChanges marks it when the
 * selection differs, and Apply sends the new mode only then; a failure is logged, handed to
 * ExceptionHandler, and gives false.
 */
using System;
using SeldeVo.DivOpMode;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// General configuration: the diversity operating mode (combo index = Mode code).
    /// </summary>
    public partial class ParamConfig : MPR52EngDeviceSettings
    {
        public ParamConfig()
        {
            InitializeComponent();
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbDivOpMode, _proc.DivOpMode.Value);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbDivOpMode, _proc.DivOpMode.Value);
        }

        /// <summary>
        /// True when the mode differs from the unit's and was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                if (DeviceSetting.CheckChanged(cmbDivOpMode, _proc.DivOpMode.Value))
                {
                    // Because the position is cast rather than read from an item, reordering or
                    // adding combo items changes which mode is sent.
                    _proc.SendCmd_WriteDivOpMode((Mode)cmbDivOpMode.SelectedIndex);
                    result = true;
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "Apply");
                ExceptionHandler.Handle(exc, true);
            }
            return result;
        }
    }
}
