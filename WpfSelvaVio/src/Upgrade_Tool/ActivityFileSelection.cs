using System.ComponentModel;
using System.Windows;
using SeldeVo.FwUpgrade;

namespace Wpf.Controls.UpgradeHelper
{
    /// <summary>
    /// The firmware package chosen for one device of the upgrade window, with the info shown when
    /// the device can be updated and the device's own warning when it cannot.
    /// </summary>
    public class ActivityFileSelection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private LibraryItem _libraryItem;
        public LibraryItem LibraryItem
        {
            get { return _libraryItem; }
            set
            {
                _libraryItem = value;
                OnPropertyChanged("LibraryItem");
                OnPropertyChanged("Info");
            }
        }

        /// <summary>
        /// Name and version of the chosen package, empty while none is chosen.
        /// </summary>
        public string Info => _libraryItem == null ? "" :
            _libraryItem.Package.Upgrade.Device.Name + " " + _libraryItem.Package.Upgrade.FW[0].Version;

        private Visibility _infoVisibility = Visibility.Visible;
        public Visibility InfoVisibility
        {
            get { return _infoVisibility; }
            set { _infoVisibility = value; OnPropertyChanged("InfoVisibility"); }
        }

        private string _warningMessage = "";
        public string WarningMessage
        {
            get { return _warningMessage; }
            set { _warningMessage = value; OnPropertyChanged("WarningMessage"); }
        }

        private Visibility _warningMessageVisibility = Visibility.Collapsed;
        public Visibility WarningMessageVisibility
        {
            get { return _warningMessageVisibility; }
            set { _warningMessageVisibility = value; OnPropertyChanged("WarningMessageVisibility"); }
        }
    }
}
