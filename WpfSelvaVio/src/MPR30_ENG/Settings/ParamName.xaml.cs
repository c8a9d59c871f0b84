/*
 * Settings page for the receiver name. It fills a text box from the device, limits its length to
 * the name field size, marks edits, and writes a changed name back on Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MPR30Eng;


namespace Wpf_SelvaVio.MPR30_ENG.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MPR30EngDeviceSettings
    {



        #region Constructors

        public ParamName()
        {
            InitializeComponent();
        }

        #endregion

        #region Helper functions

        protected override void IntilizeControls()
        {
            // Keeps typed input within the device's name field size.
            txtName.MaxLength = _proc.Receiver.Name.Size;
        }
        protected override void UpdateParameters()
        {
            UpdateName();
        }
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Only NAME replies refresh the box. Other commands are ignored here.
            switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
            {
                case Norberio.Protocol.NETv2Msg.Cmd.NAME:
                    UpdateName();
                    break;
            }
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(txtName, _proc.Receiver.Name.Value);
        }

        private void UpdateName()
        {
            DeviceSetting.SetValue(txtName, _proc.Receiver.Name.Value);
        }

        public override bool Apply()
        {
            // Sends the name only when the box is non-empty and differs from the device value. It
            // returns true only if the write call did not throw. An empty box or an unchanged name
            // returns false without sending anything.
            bool result = false;
 
            if (!string.IsNullOrEmpty(txtName.Text))
            {
                if (txtName.Text != _proc.Receiver.Name.Value)
                {
                    try
                    {
                        _proc.Receiver.SendCmd_WriteName(txtName.Text);
                        result = true;
                    }
                    catch (Exception exc)
                    {

                        Log.WriteStringToLog(exc, "Apply");
                        ExceptionHandler.Handle(exc, true);
                    }
                }
            }
            return result;
        }



        #endregion
    }
}
