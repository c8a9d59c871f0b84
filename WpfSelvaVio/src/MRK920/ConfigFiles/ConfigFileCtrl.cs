/*
 * Writes and reads the XML settings of an MRK920 configuration file. AddSettings puts the
 * concentrator's name and the two antenna boost flags under Params, then a Channels element
 * holding one Channel, keyed by Index, for each receiver slot that has a receiver. LoadSettings
 * reads that layout back and sends each value to the unit as a write command, concentrator first,
 * then each receiver in file order.
 */
using System;
using System.Xml.Linq;

using SeldeVo;
using SeldeVo.MRK920;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK920.ConfigFiles
{
    /// <summary>
    /// Configuration file of one MRK920: the concentrator's and the receivers' settings.
    /// </summary>
    public class ConfigFileCtrl : ConfigFileCtrlBase
    {
        // layout not in the code: Params with NAME and BOOST; one Channel per receiver slot
        // holding NAME, SQUELCH and TUNEDCHANNEL

        public ConfigFileCtrl(WDevice Device, bool Load)
            : base((SeldeVo.MRK920.MRK920)Device, Load)
        {
        }

        /// <summary>
        /// Typed view of _device, used to look up receivers by slot.
        /// </summary>
        private SeldeVo.MRK920.MRK920 Unit => (SeldeVo.MRK920.MRK920)_device;

        protected override void AddSettings(XElement device)
        {
            Concentrator proc = (Concentrator)_device.MainProcessor;
            device.Add(new XElement("Params",
                new XElement("NAME", new XAttribute("Value", proc.Name.Value)),
                new XElement("BOOST", new XAttribute("A", proc.Abias.AntennaA.CommandOn), new XAttribute("B", proc.Abias.AntennaB.CommandOn))));
            XElement channels = new XElement("Channels");
            for (int i = 0; i < SeldeVo.MRK920.MRK920.RX_NUM; i++)
            {
                Rx rx = Unit.GetReceiver(i);
                // Absent receivers give no Channel element, so a rack with receivers in slots 0
                // and 2 writes Index 0 and 2 only.
                if (rx == null)
                    continue;
                channels.Add(new XElement("Channel", new XAttribute("Index", i),
                    new XElement("Params",
                        new XElement("NAME", new XAttribute("Value", rx.Name.Value)),
                        new XElement("SQUELCH", new XAttribute("Value", rx.Squelch.Level)),
                        new XElement("TUNEDCHANNEL", new XAttribute("Type", rx.TunedChannel.GrType), new XAttribute("Group", rx.TunedChannel.Group), new XAttribute("Channel", rx.TunedChannel.Channel)))));
            }
            device.Add(channels);
        }

        /// <summary>
        /// A receiver slot the unit lacks is skipped.
        /// </summary>
        protected override void LoadSettings(XElement device)
        {
            Concentrator proc = (Concentrator)_device.MainProcessor;
            XElement param = device.Element("Params");
            // A missing NAME or BOOST element throws here, before anything further is sent;
            // commands already sent are not undone.
            proc.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"), true);
            proc.SendCmd_WriteAbias((bool)param.Element("BOOST").Attribute("A"), (bool)param.Element("BOOST").Attribute("B"));
            foreach (XElement channel in device.Element("Channels").Elements("Channel"))
            {
                // The slot comes from the Index attribute, not from the element's position in the
                // file.
                Rx rx = Unit.GetReceiver((int)channel.Attribute("Index"));
                if (rx == null)
                    continue;
                param = channel.Element("Params");
                rx.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
                rx.SendCmd_WriteSquelch((int)param.Element("SQUELCH").Attribute("Value"));
                XElement tuned = param.Element("TUNEDCHANNEL");
                // Type holds the GrType name written by AddSettings and is parsed back with
                // Enum.Parse, which throws on a name GrType does not have.
                rx.SendCmd_WriteTunedChannel((GrType)Enum.Parse(typeof(GrType), (string)tuned.Attribute("Type")), (int)tuned.Attribute("Group"), (int)tuned.Attribute("Channel"));
            }
        }
    }
}
