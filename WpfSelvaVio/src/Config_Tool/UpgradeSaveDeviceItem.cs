/*
 * Row model bound to the device lists of the configuration windows; ConfigLoadMainWnd hooks each
 * row's PropertyChanged to re-check whether Start may be enabled, so a change of SelectedSerial or
 * FileMatched updates the button at once. Setters raise the event even when the value is
 * unchanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Norberio.Physical;
using SeldeVo;

namespace Wpf_SelvaVio.Config_Tool
{
    /// <summary>
    /// One device row of ConfigSaveMainWnd: the device, its connection, what to save from it
    /// (SelectedSerial: its own configuration, SelectedClone: a clone) and its plug-in control
    /// (Data). Every setter raises PropertyChanged.
    /// </summary>
    public class UpgradeSaveDeviceItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name as given; nothing checks that it names a property.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _CheckEnabled;
        /// <summary>
        /// The load window sets this true only when the model's plug-in returned a config control.
        /// </summary>
        public bool CheckEnabled { get { return _CheckEnabled; } set { _CheckEnabled = value; OnPropertyChanged("CheckEnabled"); } }

        private bool _SelectedSerial;
        /// <summary>
        /// MatchFile and SelectAllDevices clear this on rows whose file did not match; Start takes
        /// only rows with both this and FileMatched.
        /// </summary>
        public bool SelectedSerial { get { return _SelectedSerial; } set { _SelectedSerial = value; OnPropertyChanged("SelectedSerial"); } }

        private bool _SelectedClone;
        public bool SelectedClone { get { return _SelectedClone; } set { _SelectedClone = value; OnPropertyChanged("SelectedClone"); } }

        private bool _FileMatched;
        /// <summary>
        /// Set by MatchFile from the plug-in's ControlLoadingFile; false with no control, no file
        /// chosen, or an exception.
        /// </summary>
        public bool FileMatched { get { return _FileMatched; } set { _FileMatched = value; OnPropertyChanged("FileMatched"); } }

        private WDevice _Device;
        public WDevice Device { get { return _Device; } set { _Device = value; OnPropertyChanged("Device"); } }

        private string _DeviceName;
        public string DeviceName { get { return _DeviceName; } set { _DeviceName = value; OnPropertyChanged("DeviceName"); } }

        private string _Serial;
        /// <summary>
        /// The load window stores an empty string when the device has no serial.
        /// </summary>
        public string Serial { get { return _Serial; } set { _Serial = value; OnPropertyChanged("Serial"); } }

        private string _Version;
        public string Version { get { return _Version; } set { _Version = value; OnPropertyChanged("Version"); } }

        private string _TextConnection;
        public string TextConnection { get { return _TextConnection; } set { _TextConnection = value; OnPropertyChanged("TextConnection"); } }

        private ConnectionData _ConnectionData;
        public ConnectionData ConnectionData { get { return _ConnectionData; } set { _ConnectionData = value; OnPropertyChanged("ConnectionData"); } }

        private UserControl _Data;
        /// <summary>
        /// In the load window this control is also the key of the running set and the sender
        /// expected when a load ends, so it must stay the same instance while a load runs.
        /// </summary>
        public UserControl Data { get { return _Data; } set { _Data = value; OnPropertyChanged("Data"); } }

        private Visibility _ItemVisibility = Visibility.Visible;
        public Visibility ItemVisibility { get { return _ItemVisibility; } set { _ItemVisibility = value; OnPropertyChanged("ItemVisibility"); } }
    }
}
