using System.Windows;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Sends the companders activation code the user types to the unit, which checks it.
    /// </summary>
    public partial class ActCode : MCR54DeviceSettings
    {
        public ActCode()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        public override bool Apply()
        {
            // An empty box sends nothing.
            if (!string.IsNullOrEmpty(txtActCode.Text))
            {
                string error = "";
                byte[] code = ActivationCodeMgr.ProcessCodeString(txtActCode.Text, ref error);

                // Text that is no code stays in the box, to be corrected, and the reason is shown.
                if (code != null)
                {
                    _proc.SendCmd_WriteActCodeSet(code);
                    txtActCode.Text = "";
                }
                else
                {
                    MyMessageBox.Show(txtActCode.Text + "\r\n\r\n" + error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            // Nothing is stored on the unit's parameters.
            return false;
        }
    }
}
