/*
 * Runs a configuration load or save against one MTK952 device and provides a static helper that
 * writes a device configuration to an XML file. The constructor fixes the device and whether it
 * loads or saves. The string Start overload builds a single request, resets the status labels and
 * progress bar, and passes the request to the list overload. That overload validates each request,
 * records an ActivityData per device, hooks its timer and connects, while _running blocks a second
 * run until it ends. Run then picks the load or save routine from the recorded activity.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Norberio;
using SeldeVo;
using SeldeVo.MCR42;
using SeldeVo.MRK9x0;
using SeldeVo.MTK952;
using SeldeVo.MTK952.Preset;

namespace Wpf_SelvaVio.MTK.ConfigFiles
{
    public partial class ConfigFileCtrl : UserControl
    {          
        public delegate void DeviceDoneEventHandler( Data Data );
        public event DeviceDoneEventHandler DeviceDone;

        public delegate void InfoEventHandler(Data Data);
        public event InfoEventHandler Info;

        public event EventHandler Done;
        public event EventHandler OptionChanged;
        private bool _running;
        /// <summary>
        /// Holds one tracking entry per device for the current run. It is emptied at the start of
        /// each list run, and Dictionary.Add throws if two requests name the same device.
        /// </summary>
        private Dictionary<WDevice, ActivityData> _activityData;

        private MTK952 _Device;
        private bool _Load;
        private string _FilePath;
        private bool _Clone;
        private bool _Normal;
        private List<string> _cmdFailed;
        private List<Tuple<SeldeVo.MTK952.Preset.Type, int>> _cmdPresetLoaded;
        private bool _EventsAttached;
        private List<XElement> _XDeviceData;

        /// <summary>
        /// The device is cast to MTK952 inside Init, so any other WDevice type throws
        /// InvalidCastException before the lists below are created. The file path starts empty and
        /// is supplied later by Start.
        /// </summary>
        public ConfigFileCtrl(WDevice Device, bool Load )
        {
            InitializeComponent();
            _running = false;

            _activityData = new Dictionary<WDevice, ActivityData>();
            Init((MTK952) Device, Load,"");

            _cmdFailed = new List<string>();
            _cmdPresetLoaded = new List<Tuple<SeldeVo.MTK952.Preset.Type, int>>();
            _XDeviceData = new List<XElement>();
        }
        public void Init(MTK952 Device, bool Load , string FilePath)
        {
            _Device = Device;
            _Load = Load;
            _FilePath = FilePath;
        }


        /// <summary>
        /// Throws while a previous run is still active. Clears the failed-command and
        /// device-element lists so that results from an earlier run do not carry over, but leaves
        /// the preset-loaded list as it is.
        /// </summary>
        public void Start( string FilePath,bool Normal,bool Clone )
        {
            if (_running)
            {
                 throw new Exception("Last run activity is not terminated.");
            }
            List< Data > datalist = new List<Data>();
            _cmdFailed.Clear();

            _XDeviceData.Clear();
          

            Data data = new Data();
            // The direction comes from the constructor's Load flag, not from the caller, so one
            // control instance always loads or always saves.
            if( _Load )
            {
                data.ActivityRequired = Activity.LoadConfig;
            }
            else
            {
                data.ActivityRequired = Activity.SaveConfig;
            }

            _Clone = Clone;
            _Normal = Normal;

            data.Device = _Device;
            ConfigData fileData = new ConfigData();
            _FilePath = FilePath;
            fileData.FileName = _FilePath;
            data.FileData = fileData;

            datalist.Add(data);

            lblStatus.Content = "";
            lblProgrPerc.Content = "";
            progressBar.Foreground = System.Windows.Media.Brushes.Green;
            progressBar.Background = System.Windows.Media.Brushes.Transparent;
            progressBar.Value = 0;

            Start(datalist);
        }
        /// <summary>
        /// A request with a missing device, or a load request whose file does not exist, is
        /// reported through OnError and skipped. The remaining requests still run.
        /// </summary>
        public void Start(List<Data> data)
        {
            _activityData.Clear();

            if (_running)
            {
                throw new Exception("Last run activity is not terminated.");
            }
       
            if (data != null)
            {
                foreach (var d in data)
                {
                    WDevice device = d.Device;
                    bool valid = true;

                    if (device == null)
                    {
                        OnError( null, ErrorCode.NullDeviceData);
                        valid = false;
                    }

                    // Only a load needs an existing file; a save may name a new path. A load
                    // request with a null device also reaches this check and can report a second
                    // error.
                    if (d.ActivityRequired == Activity.LoadConfig && !System.IO.File.Exists(d.FileData.FileName))
                    {
                        OnError( device, ErrorCode.FileNotExist );
                        valid = false;
                    }

                    if (valid)
                    {
                        ActivityData aData = new ActivityData(device, d.ActivityRequired);
                        aData.Error = ErrorCode.None;
                        aData.FileData = d.FileData;
                        aData.TimerElaplsed += OnDataTimerElaplsed;
                        // The entry is stored under its device before Connect is called.
                        _activityData.Add(device, aData);
                        Connect(device, aData);
                    }
                }
                // If no request passed validation, ActivityCompleted runs at once so the caller
                // still sees an end. A null list does neither and leaves _running false.
                _running = (_activityData.Count > 0);
                if (!_running)
                {
                    ActivityCompleted();
                }
            }
        }
  

        public void Cancel()
        {
            foreach (ActivityData data in _activityData.Values)
            {
            }
        }
        /// <summary>
        /// Activities other than load and save fall through with no action, and both branches
        /// assume the device is an MTK952.
        /// </summary>
        private void Run(WDevice device, ActivityData data)
        {
            switch (data.Activity)
            {                     
                case Activity.LoadConfig:
                    RunLoadConfig(((MTK952)device),data);
                    break;
                case Activity.SaveConfig:
                    RunSaveConfig(((MTK952)device), data);
                    break;
            }
        }
        /// <summary>
        /// Returns true on success. Any exception, including one from a missing main window, is
        /// logged, shown in an error box and turned into false.
        /// </summary>
        public static bool SaveConfigFile( string filepath , MTK952 Device )
        {
            try
            {
                string appName = string.Empty;
                // The product name comes from the main window's assembly. Without that attribute,
                // the header comment ends with an empty name.
                object[] attributes = System.Windows.Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                if ((attributes != null) && (attributes.Length > 0))
                {
                    appName = (attributes[0] as AssemblyProductAttribute).Product;
                }
                XDocument xdoc = new XDocument();
                XComment xComment = new XComment(string.Format("This file is generated by {0}", appName));
                xdoc.Add(xComment);
                XElement xconfig = new XElement("FileConfig");
                xconfig.Add(new XAttribute("Format", "1"));
                XElement xdevice = null;

                // A path ending in the case-sensitive ".xwpf" saves presets only. For "cfg.xwpf"
                // (length 8), IndexOf gives 3, which equals 8 - 5, so Preset is used. For
                // "cfg.xml", IndexOf gives -1, so All is used.
                int idx = filepath.IndexOf(".xwpf");
                if (idx != -1 && idx == (filepath.Length - 5))
                {
                    xdevice = CreateDeviceConfigElement(Device, false , SaveOption.Preset);
                }
                else
                {
                    xdevice = CreateDeviceConfigElement(Device, false , SaveOption.All);
                }

                xconfig.Add(xdevice);
                xdoc.Add(xconfig);
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
                xdoc.Save(filepath);

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SaveConfigFile");
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Selects which parts of the device configuration CreateDeviceConfigElement writes.
        /// SaveConfigFile uses only All and Preset.
        /// </summary>
        public enum SaveOption
        {
            All,
            Preset,
            AF,
            Tx,
            Setting,
            Params
        }

        private SaveOption _configoption = SaveOption.All;
    }
}
