using System.Windows;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Expanders activation code: the code the user types is sent to the unit as typed (hex
    /// digits); the unit checks it.
    /// </summary>
    public partial class ActCode : MPR52EngDeviceSettings
    {
        public ActCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty box sends nothing. A text that is no code is left in the box, with the reason
        /// shown. Returns false: the unit keeps what it accepts by itself.
        /// </summary>
        public override bool Apply()
        {
            if (!string.IsNullOrEmpty(txtActCode.Text))
            {
                string error = "";
                byte[] code = ActivationCodeMgr.ProcessCodeString(txtActCode.Text, ref error);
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
            return false;
        }
    }
}
