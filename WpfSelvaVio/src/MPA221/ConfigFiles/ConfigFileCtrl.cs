using System.Xml.Linq;

using SeldeVo;
using SeldeVo.MPA221;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPA221.ConfigFiles
{
    /// <summary>
    /// Configuration file of one MPA221: loads the unit's display and panel lock and the settings
    /// of its two transmit sets. Saving supplies no data (PluginConfigDevice.GetSaveConfigData
    /// gives none for this model).
    /// </summary>
    public class ConfigFileCtrl : ConfigFileCtrlBase
    {
        // layout not in the code: Params with DISPLAY (Timeout, Contrast) and LOCK; one Channel per
        // transmit set holding NAME, RF_PWR and PWR_ON_STARTUP

        public ConfigFileCtrl(WDevice Device, bool Load)
            : base((SeldeVo.MPA221.MPA221)Device, Load)
        {
        }

        protected override bool Saves => false;

        /// <summary>
        /// A transmit set the unit lacks is skipped, then the settings are saved in the unit.
        /// </summary>
        protected override void LoadSettings(XElement device)
        {
            FSProc proc = (FSProc)_device.MainProcessor;
            XElement param = device.Element("Params");
            proc.SendCmd_WriteDisplay((byte)(int)param.Element("DISPLAY").Attribute("Timeout"), (byte)(int)param.Element("DISPLAY").Attribute("Contrast"));
            proc.SendCmd_WriteRemoteLock((bool)param.Element("LOCK").Attribute("Value"));
            foreach (XElement channel in device.Element("Channels").Elements("Channel"))
            {
                RfTx tx = ((SeldeVo.MPA221.MPA221)_device).GetTransmitter((FSProc.TX)(int)channel.Attribute("Index"));
                if (tx == null)
                    continue;
                param = channel.Element("Params");
                tx.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
                tx.SendCmd_WriteRfPwr((int)param.Element("RF_PWR").Attribute("Value"));
                tx.SendCmd_WritePwrOnStartup((bool)param.Element("PWR_ON_STARTUP").Attribute("Value"));
            }
            proc.SaveAllParameters();
        }
    }
}
