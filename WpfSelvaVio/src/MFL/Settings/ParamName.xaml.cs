/*
 * Shows and edits the name of one optical channel: the current name is loaded into txtName,
 * refreshed when the device reports a NAME command, and written back to the device by Apply, which
 * returns true only when a non-empty, changed name was sent without an exception.
 */
using System;
using System.Windows.Controls;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MFLDeviceSettings
    {
        public ParamName()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Caps typed input at the Name parameter's Size, so the text box cannot hold more
            // characters than that parameter's Size.
            txtName.MaxLength = _opticalChannel.Name.Size;

            // The label is one-based: ChIndex 0 shows "1" followed by the alias.
            lblChInfo.Text = string.Format("{0} {1}", ChIndex + 1, _opticalChannel.AliasName);
        }

        protected override void UpdateParameters()
        {
            UpdateName();
            UpdateChannelEnable();
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Only NAME notifications refresh the box; other commands are ignored here.
            if (e.Command == (byte)Norberio.Protocol.NETv2Msg.Cmd.NAME)
            {
                UpdateName();
            }
        }

        protected override void EvidenceChanges()
        {
            Plugin.DeviceSetting.CheckChanged(txtName, _opticalChannel.Name.Value);
        }

        private void UpdateName()
        {
            Plugin.DeviceSetting.SetValue(txtName, _opticalChannel.Name.Value);
        }

        public override bool Apply()
        {
            var ok = false;

            // Empty text is never sent and leaves Apply returning false.
            if (!string.IsNullOrEmpty(txtName.Text))
            {
                if (txtName.Text != _opticalChannel.Name.Value)
                {
                    try
                    {
                        _opticalChannel.SendCmd_WriteName(txtName.Text);
                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        // On failure ok stays false.
                        ExceptionHandler.Handle(ex, true);
                    }
                }
            }

            return ok;
        }
    }
}
