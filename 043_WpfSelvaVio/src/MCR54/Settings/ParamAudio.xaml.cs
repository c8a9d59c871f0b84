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

        private readonly List<Control> _paramControls;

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
            foreach (var param in _receiver.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _receiver.Parameters.Values)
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
