using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

using SeldeVo;
using SeldeVo.MRK920;

namespace Wpf_SelvaVio.MRK920.ConfigFiles
{
    /// <summary>
    /// Configuration file of one MRK920: saves the concentrator's and the receivers' settings as a
    /// Device element of a FileConfig file, or loads them from one into the unit. A Device
    /// element with the unit's serial, or a clone element of the same model, matches the unit.
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        // layout not in the code: the MRK920 Device element follows the MRK9x0 one (Model, Serial
        // or Clone, Format "1"; Params with NAME and BOOST; Channels with one Channel per receiver
        // slot holding NAME, SQUELCH and TUNEDCHANNEL)
        private const string FORMAT = "1";

        private readonly SeldeVo.MRK920.MRK920 _device;
        private bool _load;
        private bool _loadComplete;
        private readonly List<XElement> _saveData = new List<XElement>();

        public event EventHandler Done;

        public ConfigFileCtrl(WDevice Device, bool Load)
        {
            InitializeComponent();
            _device = (SeldeVo.MRK920.MRK920)Device;
            _load = Load;
        }

        private string ModelName => WDevice.GetDeviceModelName(_device.DeviceModel);

        /// <summary>
        /// True when the file holds a Device element this unit can take.
        /// </summary>
        public bool ControlLoadingFile(string FilePath)
        {
            try
            {
                XElement device = FindDevice(XDocument.Load(FilePath).Element("FileConfig"));
                lblStatus.Content = device == null ? "This file doesn't contain a device compatible with this device!" : "Device Found";
                return device != null;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ControlLoadingFile");
                lblStatus.Content = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// With a file, loads it into the unit; without, builds the Device elements to save: one
        /// with the serial when Normal, one clone element when Clone. Done is raised at the end.
        /// </summary>
        public void Start(string FilePath, bool Normal, bool Clone)
        {
            _load = _load || !String.IsNullOrEmpty(FilePath);
            try
            {
                if (_load)
                {
                    _loadComplete = false;
                    Load(FindDevice(XDocument.Load(FilePath).Element("FileConfig")));
                    _loadComplete = true;
                    lblStatus.Content = "Configuration loaded";
                }
                else
                {
                    _saveData.Clear();
                    if (Normal)
                        _saveData.Add(CreateDeviceElement(false));
                    if (Clone)
                        _saveData.Add(CreateDeviceElement(true));
                    lblStatus.Content = "Configuration read";
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ConfigFileCtrl.Start");
                lblStatus.Content = ex.Message;
            }
            Done?.Invoke(this, EventArgs.Empty);
        }

        public List<XElement> GetSaveConfigData()
        {
            return _saveData;
        }

        public bool IsConfigLoadComplete()
        {
            return _loadComplete;
        }

        private XElement CreateDeviceElement(bool clone)
        {
            Concentrator proc = (Concentrator)_device.MainProcessor;
            XElement device = new XElement("Device", new XAttribute("Model", ModelName));
            if (clone)
                device.Add(new XAttribute("Clone", true));
            else
                device.Add(new XAttribute("Serial", _device.Serial.Value));
            device.Add(new XAttribute("Format", FORMAT));
            device.Add(new XElement("Params",
                new XElement("NAME", new XAttribute("Value", proc.Name.Value)),
                new XElement("BOOST", new XAttribute("A", proc.Abias.AntennaA.CommandOn), new XAttribute("B", proc.Abias.AntennaB.CommandOn))));
            XElement channels = new XElement("Channels");
            for (int i = 0; i < SeldeVo.MRK920.MRK920.RX_NUM; i++)
            {
                Rx rx = _device.GetReceiver(i);
                if (rx == null)
                    continue;
                channels.Add(new XElement("Channel", new XAttribute("Index", i),
                    new XElement("Params",
                        new XElement("NAME", new XAttribute("Value", rx.Name.Value)),
                        new XElement("SQUELCH", new XAttribute("Value", rx.Squelch.Level)),
                        new XElement("TUNEDCHANNEL", new XAttribute("Type", rx.TunedChannel.GrType), new XAttribute("Group", rx.TunedChannel.Group), new XAttribute("Channel", rx.TunedChannel.Channel)))));
            }
            device.Add(channels);
            return device;
        }

        /// <summary>
        /// The element with this unit's serial, else a clone element of its model; null when none.
        /// </summary>
        private XElement FindDevice(XElement fileConfig)
        {
            if (fileConfig == null || (string)fileConfig.Attribute("Format") != FORMAT)
                return null;
            List<XElement> devices = fileConfig.Elements("Device").Where(d => (string)d.Attribute("Model") == ModelName && (string)d.Attribute("Format") == FORMAT).ToList();
            return devices.FirstOrDefault(d => (string)d.Attribute("Serial") == _device.Serial.Value)
                ?? devices.FirstOrDefault(d => d.Attribute("Clone") != null);
        }

        /// <summary>
        /// Sends the settings of a Device element to the unit; a receiver slot the unit lacks is
        /// skipped.
        /// </summary>
        private void Load(XElement device)
        {
            if (device == null)
                throw new InvalidDataException("This file doesn't contain a device compatible with this device!");
            Concentrator proc = (Concentrator)_device.MainProcessor;
            XElement param = device.Element("Params");
            proc.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"), true);
            proc.SendCmd_WriteAbias((bool)param.Element("BOOST").Attribute("A"), (bool)param.Element("BOOST").Attribute("B"));
            foreach (XElement channel in device.Element("Channels").Elements("Channel"))
            {
                Rx rx = _device.GetReceiver((int)channel.Attribute("Index"));
                if (rx == null)
                    continue;
                param = channel.Element("Params");
                rx.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
                rx.SendCmd_WriteSquelch((int)param.Element("SQUELCH").Attribute("Value"));
                XElement tuned = param.Element("TUNEDCHANNEL");
                rx.SendCmd_WriteTunedChannel((GrType)Enum.Parse(typeof(GrType), (string)tuned.Attribute("Type")), (int)tuned.Attribute("Group"), (int)tuned.Attribute("Channel"));
            }
        }
    }
}
