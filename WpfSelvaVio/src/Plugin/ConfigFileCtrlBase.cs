using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Configuration file of one unit (the ConfigFileCtrl of MRK920, MFLC and MPA221): saves the
    /// unit's settings as a Device element of a FileConfig file, or loads them from one into the
    /// unit. A Device element with the unit's serial, or a clone element of the same model,
    /// matches the unit. The model's class writes and reads the Params and Channels elements.
    /// </summary>
    public abstract class ConfigFileCtrlBase : UserControl
    {
        // layout not in the code: the Device element follows the MRK9x0 one (Model, Serial or
        // Clone, Format "1"; Params with the unit's settings; Channels with one Channel per
        // channel of the unit)
        private const string FORMAT = "1";

        protected readonly WDevice _device;
        private bool _load;
        private bool _loadComplete;
        private readonly List<XElement> _saveData = new List<XElement>();
        private readonly Label lblStatus = new Label { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public event EventHandler Done;

        protected ConfigFileCtrlBase(WDevice device, bool load)
        {
            _device = device;
            _load = load;
            Content = new Grid { Children = { lblStatus } };
        }

        /// <summary>
        /// False for a model whose configuration is only loaded: a save then builds nothing.
        /// </summary>
        protected virtual bool Saves => true;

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
                    XElement device = FindDevice(XDocument.Load(FilePath).Element("FileConfig"));
                    if (device == null)
                        throw new InvalidDataException("This file doesn't contain a device compatible with this device!");
                    LoadSettings(device);
                    _loadComplete = true;
                    lblStatus.Content = "Configuration loaded";
                }
                else if (Saves)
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
            XElement device = new XElement("Device", new XAttribute("Model", ModelName));
            if (clone)
                device.Add(new XAttribute("Clone", true));
            else
                device.Add(new XAttribute("Serial", _device.Serial.Value));
            device.Add(new XAttribute("Format", FORMAT));
            AddSettings(device);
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
        /// Adds the Params and Channels elements of the unit's settings to a Device element (a
        /// model that saves overrides it).
        /// </summary>
        protected virtual void AddSettings(XElement device) { }

        /// <summary>
        /// Sends the settings of a matching Device element to the unit.
        /// </summary>
        protected abstract void LoadSettings(XElement device);
    }
}
