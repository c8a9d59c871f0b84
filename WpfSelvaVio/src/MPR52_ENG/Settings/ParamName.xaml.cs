/*
 * Shows a receiver's id and name and sends an edited name back to it. UpdateParameters fills
 * txtName from Receiver.Name.Value, EvidenceChanges marks the box when the two differ, and a NAME
 * reply from the device reloads the box. Apply sends the text only when it is non-empty and
 * differs.
 */
using System;
using SeldeVo;
using SeldeVo.MPR52Eng;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Channel header of the RF and AUDIO pages: the name of the receiver ChIndex.
    /// </summary>
    public partial class ParamName : MPR52EngDeviceSettings
    {
        protected override bool PerReceiver => true;

        public ParamName()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            txtRx.Text = Receiver.RxId.ToString();
            // The text box cannot take more than Receiver.Name.Size characters.
            txtName.MaxLength = Receiver.Name.Size;
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(txtName, Receiver.Name.Value);
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Only NAME replies reload the box, so replies about other settings do not overwrite a
            // name being typed.
            if ((Norberio.Protocol.NETv2Msg.Cmd)e.Command == Norberio.Protocol.NETv2Msg.Cmd.NAME)
                UpdateParameters();
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(txtName, Receiver.Name.Value);
        }

        /// <summary>
        /// Empty or unchanged text sends nothing; true when the name was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            if (!string.IsNullOrEmpty(txtName.Text) && txtName.Text != Receiver.Name.Value)
            {
                try
                {
                    Receiver.SendCmd_WriteName(txtName.Text);
                    // True means the command was sent, not that the device accepted it; the box is
                    // refreshed when the NAME reply arrives.
                    result = true;
                }
                catch (Exception exc)
                {
                    Log.WriteStringToLog(exc, "Apply");
                    ExceptionHandler.Handle(exc, true);
                }
            }
            return result;
        }
    }
}
