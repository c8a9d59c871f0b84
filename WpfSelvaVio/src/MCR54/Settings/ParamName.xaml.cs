using System.ComponentModel;
using SeldeVo.MCR54;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Channel header of the RF and AUDIO pages: the receiver's name (data list name parameter).
    /// </summary>
    public partial class ParamName : MCR54DeviceSettings
    {
        public ParamName()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls.Add(txtName);
        }

        protected override void IntilizeControls()
        {
            // Labels count from 1: ChIndex 0 shows as RX1.
            lblChInfo.Text = string.Format("RX{0}", ChIndex + 1);
            txtName.MaxLength = _receiver.Name.Size;
            InitializeTextBox(txtName, _receiver.Parameters[Proc.uid_Tuning_Rx_Name]);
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
        /// Status replies do not touch the name, so the text being typed is kept.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters() => UpdateParamControls();

        protected override void EvidenceChanges() => EvidenceParamControls();

        public override bool Apply() => ApplyParamControls();
    }
}
