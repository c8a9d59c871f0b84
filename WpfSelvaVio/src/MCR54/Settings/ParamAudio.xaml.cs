using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Audio page of one receiver: output levels, bandwidth, compander and signal phase, all
    /// receiver data list parameters.
    /// </summary>
    public partial class ParamAudio : MCR54DeviceSettings
    {
        // layout not in the code: receiver audio ids as the MCR54-D's DataId.UserBasic.Channeled
        private const int RX_BAND = 1034;
        private const int COMPANDER = 1035;
        private const int LINE_AN_GAIN = 1038;
        private const int LINE_DIG_GAIN = 1039;
        private const int SIG_PHASE = 1040;

        public ParamAudio()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls = new List<Control> { updLineLevel, updAes3Level, cmbRxBandwidth, cmbExpander, cmbSigPhase };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeNumericUpDown(updLineLevel, _receiver.Parameters[LINE_AN_GAIN]);
            DeviceSetting.InitializeNumericUpDown(updAes3Level, _receiver.Parameters[LINE_DIG_GAIN]);
            DeviceSetting.InitializeComboBox(cmbRxBandwidth, _receiver.Parameters[RX_BAND], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbExpander, _receiver.Parameters[COMPANDER], _proc.DataList.Enums);
            DeviceSetting.InitializeComboBox(cmbSigPhase, _receiver.Parameters[SIG_PHASE], _proc.DataList.Enums);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            FollowParameters(_receiver.Parameters.Values, true);
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            FollowParameters(_receiver.Parameters.Values, false);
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
