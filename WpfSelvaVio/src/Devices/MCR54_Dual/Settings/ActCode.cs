/*
 * Sends activation codes to the connected MCR54 dual device through the shared Proc. The codes
 * come either as a list parsed from a chosen text file, or as one string typed into txtActCode.
 * The file path checks that the port is open before sending, and it reports success or failure in
 * a message box. The typed path runs when Apply is called and reports a parse error together with
 * the offending text.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using SeldeVo;
using SeldeVo.DataList;
using Norberio.Protocol;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    /// <summary>
    /// Interaction logic for ActCode.xaml
    /// </summary>
    public partial class ActCode : MCR54DualDeviceSettings
    {
        public ActCode()
        {
            InitializeComponent();
        }

        private void BtnOpenCodeFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "Norberio Activation code list (*.txt)|*.txt",
                    Multiselect = false
                };

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // Parsing happens before the connection check, so a malformed file is
                        // reported by the inner catch even when no device is connected.
                        ActivationCode code_list = ActivationCodeMgr.ParseCodeFile(fileDialog.FileName);

                        if (((IDeviceConnection)_device).IsPortOpened)
                        {
                            // Each parsed entry goes out as its own write command, in list order;
                            // an empty list still ends with the OK message.
                            for (int i = 0; i < code_list.Count; i++)
                            {
                                _proc.SendCmd_WriteActCodeSet(code_list[i]);
                            }
                            MyMessageBox.Show(this, "OK", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MyMessageBox.Show(this, "Device is not connected.", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.WriteStringToLog(ex, "BtnOpenCodeFile_Click");

                        ExceptionHandler.ShowError(ex, "");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnOpenCodeFile_Click");

                ExceptionHandler.ShowError(ex, "");
            }
        }

        public override bool Apply()
        {
            if (txtActCode.Text != null
            &&  txtActCode.Text.Length > 0)
            {
                string error = "";

                // ProcessCodeString returns null on failure and fills error through the ref
                // argument, which is then shown after the typed text.
                byte[] codes = ActivationCodeMgr.ProcessCodeString(txtActCode.Text, ref error);

                if (codes != null)
                {
                    _proc.SendCmd_WriteActCodeSet(codes);
                    // Clearing the box after sending means a second Apply finds it empty and sends
                    // nothing again.
                    txtActCode.Text = "";
                }
                else
                {
                    MyMessageBox.Show(txtActCode.Text + "\r\n\r\n" + error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            // Returns false on every path, whether or not codes were sent.
            return false;
        }
    }
}
