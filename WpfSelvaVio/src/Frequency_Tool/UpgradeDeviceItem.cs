/*
 * Holds the bindable state of one device row in the upgrade view: selection and check-enable
 * flags, the device object with its name, serial and id, its connection data, a text label, a
 * visibility, a brush and a hosted control. Each setter stores the value and then raises
 * PropertyChanged with the property's name so bound UI refreshes. It raises even when the new
 * value equals the old one, and nothing is validated, so null is stored as given.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeldeVo;
using Norberio.Discovery;
using Norberio.Physical;

namespace Wpf_SelvaVio.Frequency_Tool

{
    public class UpgradeDeviceItem : INotifyPropertyChanged
    {
        private string _TextConnection = "";
        /// <summary>
        /// A new item starts collapsed, with a transparent brush and empty connection text, until a
        /// caller sets these.
        /// </summary>
        private Visibility _ItemVisibility = Visibility.Collapsed;
        private Brush _ItemBrush = Brushes.Transparent;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers first, so raising with none attached does nothing. Every setter
        /// passes a literal name, which must match its property exactly or bindings will not
        /// update.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        bool _Selected;
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                OnPropertyChanged("Selected");
            }
        }
        bool _CheckEnabled;
        public bool CheckEnabled
        {
            get { return _CheckEnabled; }
            set
            {
                _CheckEnabled = value;
                OnPropertyChanged("CheckEnabled");
            }
        }
        ConnectionData _ConnectionData;
        DeviceSearcher _Finder;
        string _IDDevice;
        WDevice _Device;
        public WDevice Device
        {
            get { return _Device; }
            set
            {
                _Device = value;
                OnPropertyChanged("Device");
            }
        }
        string _DeviceName;
        public string DeviceName
        {
            get { return _DeviceName; }
            set
            {
                _DeviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }
        string _Serial;
        public string Serial
        {
            get { return _Serial; }
            set
            {
                _Serial = value;
                OnPropertyChanged("Serial");
            }
        }
        public Visibility ItemVisibility
        {
            get { return _ItemVisibility; }
            set
            {
                _ItemVisibility = value;
                OnPropertyChanged("ItemVisibility");
            }
        }
        public Brush ItemBrush
        {
            get { return _ItemBrush; }
            set
            {
                _ItemBrush = value;
                OnPropertyChanged("ItemBrush");
            }
        }
        /// <summary>
        /// A WPF element can have only one parent, so the same instance cannot be shown in two
        /// places at once.
        /// </summary>
        UserControl _ScanControl;
        public UserControl ScanControl
        {
            get { return _ScanControl; }
            set
            {
                _ScanControl = value;
                OnPropertyChanged("ScanControl");
            }
        }
        public string TextConnection
        {
            get { return _TextConnection; }
            set
            {
                _TextConnection = value;
                OnPropertyChanged("TextConnection");
            }
        }
        public ConnectionData ConnectionData
        {
            get { return _ConnectionData; }
            set
            {
                _ConnectionData = value;
                OnPropertyChanged("ConnectionData");
            }
        }
        public string IDDevice
        {
            get { return _IDDevice; }
            set
            {
                _IDDevice = value;
                OnPropertyChanged("IDDevice");
            }
        }
    }
}
