using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

using SeldeVo;
using SeldeVo.MFLC;

namespace Wpf_SelvaVio.MFLC.ConfigFiles
{
    /// <summary>
    /// Configuration file of one MFLC: saves the unit's and its optical links' settings as a
    /// Device element of a FileConfig file, or loads them from one into the unit. A Device
    /// element with the unit's serial, or a clone element of the same model, matches the unit.
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        // layout not in the code: the MFLC Device element follows the MRK9x0 one (Model, Serial or
        // Clone, Format "1"; Params with NAME, DISPLAY (Timeout, Contrast) and LOCK; Channels with
        // one Channel per optical link holding NAME, ON, GAIN, FAILSAFE and BOOST)
        private const string FORMAT = "1";

        private readonly SeldeVo.MFLC.MFLC _device;
        private bool _load;
        private bool _loadComplete;
        private readonly List<XElement> _saveData = new List<XElement>();

        public event EventHandler Done;

        public ConfigFileCtrl(WDevice Device, bool Load)
        {
            InitializeComponent();
            _device = (SeldeVo.MFLC.MFLC)Device;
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
            FSProc proc = (FSProc)_device.MainProcessor;
            XElement device = new XElement("Device", new XAttribute("Model", ModelName));
            if (clone)
                device.Add(new XAttribute("Clone", true));
            else
                device.Add(new XAttribute("Serial", _device.Serial.Value));
            device.Add(new XAttribute("Format", FORMAT));
            device.Add(new XElement("Params",
                new XElement("NAME", new XAttribute("Value", proc.Name.Value)),
                new XElement("DISPLAY", new XAttribute("Timeout", proc.Display.Timeout), new XAttribute("Contrast", proc.Display.Contrast)),
                new XElement("LOCK", new XAttribute("Value", proc.IsPanelLocked))));
            XElement channels = new XElement("Channels");
            for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
            {
                OpticalCh link = _device.GetLink((FSProc.Link)i);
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
        /// Sends the settings of a Device element to the unit; a link the unit lacks is skipped,
        /// then the settings are saved in the unit.
        /// </summary>
        private void Load(XElement device)
        {
            if (device == null)
                throw new InvalidDataException("This file doesn't contain a device compatible with this device!");
            FSProc proc = (FSProc)_device.MainProcessor;
            XElement param = device.Element("Params");
            proc.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
            proc.SendCmd_WriteDisplay((byte)(int)param.Element("DISPLAY").Attribute("Timeout"), (byte)(int)param.Element("DISPLAY").Attribute("Contrast"));
            proc.SendCmd_WriteRemoteLock((bool)param.Element("LOCK").Attribute("Value"));
            foreach (XElement channel in device.Element("Channels").Elements("Channel"))
            {
                OpticalCh link = _device.GetLink((FSProc.Link)(int)channel.Attribute("Index"));
                if (link == null)
                    continue;
                param = channel.Element("Params");
                link.SendCmd_WriteName((string)param.Element("NAME").Attribute("Value"));
                link.SendCmd_LinkWriteOn((bool)param.Element("ON").Attribute("Value"));
                link.SendCmd_LinkWriteGain((double)param.Element("GAIN").Attribute("Value"));
                link.SendCmd_LinkWriteFailsafe((bool)param.Element("FAILSAFE").Attribute("Value"));
                link.SendCmd_LinkWriteBooster((bool)param.Element("BOOST").Attribute("Value"));
            }
            proc.SaveAllParameters();
        }
    }
}
