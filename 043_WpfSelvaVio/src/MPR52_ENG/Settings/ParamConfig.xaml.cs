using System;
using SeldeVo.DivOpMode;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// General configuration: the diversity operating mode (combo index = Mode code).
    /// </summary>
    public partial class ParamConfig : DeviceSetting
    {
        private TIProc _proc;

        public ParamConfig()
        {
            InitializeComponent();
        }

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as TIProc;
            ExceptionHandler.Assert(_proc != null, "");
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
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
