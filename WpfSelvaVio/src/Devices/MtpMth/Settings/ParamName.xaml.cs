/*
 * Edits the transmitter name. The text box is capped at the size of the name field and is
 * refreshed from _transmitter.Name.Value on parameter updates and whenever a TX_NAME_RD reply
 * arrives. EvidenceChanges flags the box when it differs from the stored name, and Apply sends a
 * write only when the text differs.
 */
using System.Windows.Controls;

using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MtpMth.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MtpMthDeviceSettings
    {
        #region CTR / INT

        public ParamName()
        {
            InitializeComponent();
            // Hands the XAML root grid to the inherited _gridMain field.
            _gridMain = gridMain;
        }

        #endregion



        #region IMPLEMENTATION MtpMthDeviceSettings

        protected override void IntilizeControls()
        {
            txtName.MaxLength = _transmitter.Name.Size;
        }

        protected override void UpdateParameters()
        {
            UpdateName();
        }


        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            // Other commands are ignored, so unrelated device traffic does not overwrite text the
            // user is typing.
            if (e.Command == (byte)Norberio.Protocol.NETv1Msg.Cmd.TX_NAME_RD)
                UpdateName();
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(txtName, _transmitter.Name.Value);
        }

        private void UpdateName()
        {
            DeviceSetting.SetValue(txtName, _transmitter.Name.Value);
        }

        public override bool Apply()
        {
            bool result = false;

            // The text is compared with the stored name before sending, so applying an unchanged
            // name sends nothing and returns false.
            if (_transmitter.Name.Value != txtName.Text)
            {
                _proc.SendCmd_WriteTransmitterName(txtName.Text);
                // True means the write command was sent, not that the device has accepted the new
                // name.
                result = true;
            }

            return result;
        }

        #endregion
    }
}
