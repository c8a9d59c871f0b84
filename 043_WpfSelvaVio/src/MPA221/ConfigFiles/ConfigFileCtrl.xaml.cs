using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

using SeldeVo;
using SeldeVo.MPA221;

namespace Wpf_SelvaVio.MPA221.ConfigFiles
{
    /// <summary>
    /// Configuration file of one MPA221: loads the unit's display and panel lock and the settings
    /// of its two transmit sets from a Device element of a FileConfig file. A Device element with
    /// the unit's serial, or a clone element of the same model, matches the unit. Saving supplies
    /// no data (PluginConfigDevice.GetSaveConfigData gives none for this model).
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        // layout not in the code: the MPA221 Device element follows the MRK9x0 one (Model, Serial
        // or Clone, Format "1"; Params with DISPLAY (Timeout, Contrast) and LOCK; Channels with one
        // Channel per transmit set holding NAME, RF_PWR and PWR_ON_STARTUP)
        private const string FORMAT = "1";

        private readonly SeldeVo.MPA221.MPA221 _device;
        private bool _load;
        private bool _loadComplete;

        public event EventHandler Done;

        public ConfigFileCtrl(WDevice Device, bool Load)
        {
            InitializeComponent();
            _device = (SeldeVo.MPA221.MPA221)Device;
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
        /// With a file, loads it into the unit. Done is raised at the end.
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
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ConfigFileCtrl.Start");
                lblStatus.Content = ex.Message;
            }
            Done?.Invoke(this, EventArgs.Empty);
        }

        public bool IsConfigLoadComplete()
        {
            return _loadComplete;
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
        /// Sends the settings of a Device element to the unit; a transmit set the unit lacks is
        /// skipped, then the settings are saved in the unit.
        /// </summary>
        private void Load(XElement device)
        {
            if (device == null)
                throw new InvalidDataException("This file doesn't contain a device compatible with this device!");
            FSProc proc = (FSProc)_device.MainProcessor;
            XElement param = device.Element("Params");
            proc.SendCmd_WriteDisplay((byte)(int)param.Element("DISPLAY").Attribute("Timeout"), (byte)(int)param.Element("DISPLAY").Attribute("Contrast"));
            proc.SendCmd_WriteRemoteLock((bool)param.Element("LOCK").Attribute("Value"));
            foreach (XElement channel in device.Element("Channels").Elements("Channel"))
            {
                RfTx tx = _device.GetTransmitter((FSProc.TX)(int)channel.Attribute("Index"));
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
