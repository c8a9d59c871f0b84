/*
 * Supplies the view-model and converter behind the upgrade device list. ItemsCollectionsConverter
 * turns a count into a bool for one-way bindings. UpgradeDeviceItem holds one device's display
 * state and raises PropertyChanged from each setter so bound controls refresh. Setting
 * BootloaderVersion also pushes the firmware-update info or warning into the attached Data object,
 * so Device and Data must be assigned before it for that message to appear. Progress carries the
 * RunningStatus control that reports this item's programming result.
 */
using System;
using SeldeVo;
using Wpf.Controls.UpgradeHelper;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Norberio.Physical;
using SeldeVo;


namespace Wpf_SelvaVio.Upgrade_Tool
{
    /// <summary>
    /// Maps a numeric value to a bool: true only for an int above zero, so 3 gives true while 0 or
    /// -2 give false.
    /// </summary>
    public class ItemsCollectionsConverter : System.Windows.Data.IValueConverter  
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed int, null included, makes the cast throw; the exception
            // is logged and the method falls through to false instead of breaking the binding.
            try
            {
                if ((int)value > 0)
                {                    
                    return true;
                }
                
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Convert");
            }
            
            return false;
        }

        /// <summary>
        /// Only source-to-target conversion is supported, so a binding that uses this converter
        /// must not write back to its source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class UpgradeDeviceItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the name passed must match the
        /// property exactly for WPF bindings to pick up the change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        bool _Selected = false;
        /// <summary>
        /// Each setter below stores the value and then notifies every time, even when the new value
        /// equals the old one.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;

                OnPropertyChanged("Selected");
            }
        }

        bool _CheckEnabled = false;
        public bool CheckEnabled
        {
            get
            {
                return _CheckEnabled;
            }
            set
            {
                _CheckEnabled = value;

                OnPropertyChanged("CheckEnabled");
            }
        }

        string _ChConnection;
        public string ChConnection
        {
            get
            {
                return _ChConnection;
            }
            set
            {
                _ChConnection = value;

                OnPropertyChanged("ChConnection");
            }
        }

        ConnectionData _ConnectionData;
        public ConnectionData ConnectionData
        {
            get
            {
                return _ConnectionData;
            }
            set
            {
                _ConnectionData = value;

                OnPropertyChanged("ConnectionData");
            }
        }

        string _IDDevice;
        public string IDDevice
        {
            get
            {
                return _IDDevice;
            }
            set
            {
                _IDDevice = value;

                OnPropertyChanged("IDDevice");
            }
        }

        private WDevice _Device;
        public WDevice Device
        {
            get
            {
                return _Device;
            }
            set
            {
                _Device = value;

                OnPropertyChanged("Device");
            }
        }

        private string _DeviceName;
        public string DeviceName
        {
            get
            {
                return _DeviceName;
            }
            set
            {
                _DeviceName = value;

                OnPropertyChanged("DeviceName");
            }
        }

        private string _Serial;
        public string Serial
        {
            get
            {
                return _Serial;
            }
            set
            {
                _Serial = value;

                OnPropertyChanged("Serial");
            }
        }

        private string _Version;
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;

                OnPropertyChanged("Version");
            }
        }

        private string _bootVersion;
        public string BootloaderVersion
        {
            get
            {
                return _bootVersion;
            }
            set
            {
                _bootVersion = value;

                // set bootloader warning message
                if (this.Data != null)
                {
                    // Only Data is checked for null here, so Device must already be set when
                    // BootloaderVersion is assigned. The choice ignores the version string and
                    // rests on Device.FwCanBeUpdated: true shows the info area and clears and
                    // hides the warning, anything else hides the info and shows
                    // Device.FwCantUpdateMessage.
                    if (this.Device.FwCanBeUpdated == true)
                    {
                        this.Data.InfoVisibility = Visibility.Visible;
                        this.Data.WarningMessage = "";
                        this.Data.WarningMessageVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.Data.InfoVisibility = Visibility.Collapsed;
                        this.Data.WarningMessage = this.Device.FwCantUpdateMessage;
                        this.Data.WarningMessageVisibility = Visibility.Visible;
                    }
                }

                // Notification comes after the Data fields are updated, so a handler reacting to
                // BootloaderVersion already sees the matching info or warning state; assigning
                // Data or Device later does not redo that update.
                OnPropertyChanged("BootloaderVersion");
            }
        }

        /// <summary>
        /// Items start hidden until a caller sets this to Visible.
        /// </summary>
        private Visibility _ItemVisibility = Visibility.Collapsed;
        public Visibility ItemVisibility
        {
            get
            {
                return _ItemVisibility;
            }
            set
            {
                _ItemVisibility = value;

                OnPropertyChanged("ItemVisibility");
            }
        }

        /// <summary>
        /// Also starts collapsed and stays hidden until set.
        /// </summary>
        private Visibility _UpperLinkVisibility = Visibility.Collapsed;
        public Visibility UpperLinkVisibility
        {
            get
            {
                return _UpperLinkVisibility;
            }
            set
            {
                _UpperLinkVisibility = value;

                OnPropertyChanged("UpperLinkVisibility");
            }
        }

        /// <summary>
        /// Transparent by default, so no highlight shows until a brush is assigned.
        /// </summary>
        private Brush _ItemBrush = Brushes.Transparent;
        public Brush ItemBrush
        {
            get
            {
                return _ItemBrush;
            }
            set
            {
                _ItemBrush = value;

                OnPropertyChanged("ItemBrush");
            }
        }

        /// <summary>
        /// Target of the message update in the BootloaderVersion setter; while this is null, that
        /// setter only stores the version.
        /// </summary>
        ActivityFileSelection _Data;
        public ActivityFileSelection Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;

                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Holds the RunningStatus control that shows this device's progress bar and result text.
        /// </summary>
        private RunningStatus _Progress;
        public RunningStatus Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                _Progress = value;

                OnPropertyChanged("Progress");
            }
        }
    }
}
