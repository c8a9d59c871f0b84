/*
 * Writes and reads the XML settings of an MFLC unit. AddSettings takes the values last held by the
 * unit's main processor and by each optical link present, and appends them under the device
 * element. LoadSettings reads the same elements back, sends one write command per value, and then
 * asks the processor to save all parameters. Both walk the links by an index cast to FSProc.Link
 * and skip any index for which GetLink returns null.
 */
using System.Xml.Linq;

using SeldeVo;
using SeldeVo.MFLC;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFLC.ConfigFiles
{
    /// <summary>
    /// Configuration file of one MFLC: the unit's and its optical links' settings.
    /// </summary>
    public class ConfigFileCtrl : ConfigFileCtrlBase
    {
        // layout not in the code: Params with NAME, DISPLAY (Timeout, Contrast) and LOCK; one
        // Channel per optical link holding NAME, ON, GAIN, FAILSAFE and BOOST

        public ConfigFileCtrl(WDevice Device, bool Load)
            : base((SeldeVo.MFLC.MFLC)Device, Load)
        {
        }

        /// <summary>
        /// The same cast the constructor applies to the device passed in.
        /// </summary>
        private SeldeVo.MFLC.MFLC Unit => (SeldeVo.MFLC.MFLC)_device;

        protected override void AddSettings(XElement device)
        {
            FSProc proc = (FSProc)_device.MainProcessor;
            // The values are those the processor last read. XAttribute writes bools as
            // "true"/"false", which the bool casts in LoadSettings read back.
            device.Add(new XElement("Params",
                new XElement("NAME", new XAttribute("Value", proc.Name.Value)),
                new XElement("DISPLAY", new XAttribute("Timeout", proc.Display.Timeout), new XAttribute("Contrast", proc.Display.Contrast)),
                new XElement("LOCK", new XAttribute("Value", proc.IsPanelLocked))));
            XElement channels = new XElement("Channels");
            // The Index attribute lets LoadSettings map each Channel element back to its link,
            // whatever the element order and even with gaps.
            for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
            {
                OpticalCh link = Unit.GetLink((FSProc.Link)i);
                // A missing link leaves no Channel element, so a later load does not touch that
                // link.
                if (link == null)
                    continue;
                channels.Add(new XElement("Channel", new XAttribute("Index", i),
                    new XElement("Params",
                        new XElement("NAME", new XAttribute("Value", link.Name.Value)),
                        new XElement("ON", new XAttribute("Value", link.Status.On)),
                        new XElement("GAIN", new XAttribute("Value", link.Gain.Value)),
                        new XElement("FAILSAFE", new XAttribute("Value", link.IsFailsafeActive)),
                        new XElement("BOOST", new XAttribute("Value", link.IsBoostActive)))));
            }
            device.Add(channels);
        }

        /// <summary>
        /// A link the unit lacks is skipped, then the settings are saved in the unit.
        /// </summary>
        protected override void LoadSettings(XElement device)
        {
            FSProc proc = (FSProc)_device.MainProcessor;
            XElement param = device.Element("Params");
            // A missing element throws when Attribute is called on null. A missing attribute gives
            // null for the string cast but throws for the int, bool and double casts. Commands
            // already sent by then stay sent.
            proc.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
            // The attribute is read as an int and then narrowed to byte, which in an unchecked
            // context wraps: 300 becomes 44.
            proc.SendCmd_WriteDisplay((byte)(int)param.Element("DISPLAY").Attribute("Timeout"), (byte)(int)param.Element("DISPLAY").Attribute("Contrast"));
            proc.SendCmd_WriteRemoteLock((bool)param.Element("LOCK").Attribute("Value"));
            foreach (XElement channel in device.Element("Channels").Elements("Channel"))
            {
                // The Index written by AddSettings picks the link, so the Channel elements can
                // come in any order.
                OpticalCh link = Unit.GetLink((FSProc.Link)(int)channel.Attribute("Index"));
                if (link == null)
                    continue;
                param = channel.Element("Params");
                link.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
                link.SendCmd_LinkWriteOn((bool)param.Element("ON").Attribute("Value"));
                // The double cast parses with the invariant culture, the same format XAttribute
                // used when it wrote the gain.
                link.SendCmd_LinkWriteGain((double)param.Element("GAIN").Attribute("Value"));
                link.SendCmd_LinkWriteFailsafe((bool)param.Element("FAILSAFE").Attribute("Value"));
                link.SendCmd_LinkWriteBooster((bool)param.Element("BOOST").Attribute("Value"));
            }
            // Runs once, after every write is queued, so one save covers the unit and its links.
            proc.SaveAllParameters();
        }
    }
}
