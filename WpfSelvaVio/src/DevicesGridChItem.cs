/*
 * A bindable row model for a grid of channels. Each public property wraps a private field and
 * raises PropertyChanged with its own name after storing, so WPF bindings refresh. Some setters
 * also update display properties: Connected picks the foreground brush and notifies NotConnected,
 * Visible swaps the background between white and light green, and WarningVersion turns it yellow.
 * ChTextConnection also raises EthChanged when an old value containing a dot is replaced by a
 * different one. Only SceneColor skips notification when the value is unchanged; every other
 * setter notifies on each assignment.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Norberio.Physical;
using SeldeVo;

namespace Wpf_SelvaVio
{

    #region DevicesGridChItem
    public class DevicesGridChItem : INotifyPropertyChanged
    {
        private Color _sceneColor = Colors.Transparent;
        /// <summary>
        /// All four int fields start at -1 until a caller sets them. The string fields start empty,
        /// not null, which matters because ChTextConnection's setter calls IndexOf on the old
        /// value.
        /// </summary>
        private int _IDNumber = -1;
        private int _ChNumber = -1;
        private int _ChIndex = -1;
        private int _ChOrigIndex = -1;
        private string _ChModel = "";
        private string _ChName = "";
        private string _ChTunedFreq = "";
        private string _ChGrCh = "";
        private string _ChType = "";
        private string _ChSerial = "";
        private string _ChTextConnection = "";
        private FontWeight _TextFontWeight = FontWeights.Normal;
        /// <summary>
        /// The background starts white. The Visible setter only swaps white and light green, so any
        /// other brush assigned here survives when Visible is toggled.
        /// </summary>
        private Brush _ItemBrush = Brushes.White;
        /// <summary>
        /// The foreground starts gray, the same brush the Connected accessors use for the
        /// disconnected state.
        /// </summary>
        private Brush _ItemForeground = Brushes.Gray;
        private Brush _IDBrush = Brushes.Transparent;
        private bool _Selected = false;
        private bool _Visible = false;
        private bool _IsChEditing = false;
        private ConnectionDataCtrl _ChLink = null;
        private object _InterfaceObject = null;
        private WDevice _Device;
        private ConnectionData _ConnectionData;
        private string _IDDevice = "";
        private Visibility _ItemVisibility = Visibility.Visible;
        /// <summary>
        /// Zero until a caller assigns a thickness.
        /// </summary>
        private double _ItemBorderThickness = 0;
        private bool _Connected = false;
        private bool _Alarm = false;
        private bool _WarningVersion = false;

        // Property changed event handling  
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when no handler is attached. Because this method
        /// is public, callers can raise a notification for any property name.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        // Property changed event handling  

        // EthChanged event handling  
        public event EventHandler EthChanged;
        /// <summary>
        /// True when at least one EthChanged handler is attached.
        /// </summary>
        public bool HasEvent()
        {
            return !(EthChanged == null);
        }
        // EthChanged event handling  

        //--Properties

        public int IDNumber
        {
            get
            {
                return _IDNumber;
            }
            set
            {
                _IDNumber = value;
                OnPropertyChanged("IDNumber");
            }
        }

        public bool IsChEditing
        {
            get
            {
                return _IsChEditing;
            }
            set
            {
                _IsChEditing = value;
                OnPropertyChanged("IsChEditing");
            }
        }

        public bool WarningVersion
        {
            get
            {
                return _WarningVersion;
            }
            set
            {
                _WarningVersion = value;
                OnPropertyChanged("WarningVersion");
                // Setting true paints the row yellow, but setting false leaves the brush
                // unchanged, so the row stays yellow until something else assigns ItemBrush. Since
                // yellow is neither white nor light green, later Visible changes don't replace it.
                if (_WarningVersion)
                    ItemBrush = Brushes.Yellow;
            }
        }

        public object InterfaceObject
        {
            get
            {
                return _InterfaceObject;
            }
            set
            {
                _InterfaceObject = value;
                OnPropertyChanged("InterfaceObject");
            }
        }

        public bool Alarm
        {
            get
            {
                return _Alarm;
            }
            set
            {
                _Alarm = value;
                OnPropertyChanged("Alarm");
            }
        }

        public bool Connected
        {
            get
            {
                // The getter reassigns ItemForeground, so every read raises an ItemForeground
                // notification even when the value is the same.
                if (_Connected)
                    ItemForeground = Brushes.Black;
                else
                    ItemForeground = Brushes.Gray;

                return _Connected;
            }
            set
            {
                _Connected = value;
                if (_Connected)
                    ItemForeground = Brushes.Black;
                else
                    ItemForeground = Brushes.Gray;

                OnPropertyChanged("Connected");
                // NotConnected has no setter and is computed from _Connected, so it must be
                // notified here explicitly or bindings to it would keep the old value.
                OnPropertyChanged("NotConnected");
            }
        }

        public bool NotConnected
        {
            get
            {
                return !_Connected;
            }
        }

        public FontWeight TextFontWeight
        {
            get 
            {
                return _TextFontWeight;
            }
            set 
            {
                _TextFontWeight = value; 
                OnPropertyChanged("TextFontWeight");
            }
        }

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

        public bool Visible {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;

                // The comparisons use == on Brush references, so only the shared Brushes.White and
                // Brushes.LightGreen instances match; a separately created white brush is left
                // alone. Example: a white row becomes light green when made visible and white
                // again when hidden, while a yellow row stays yellow either way.
                if (_Visible)
                {
                    if (ItemBrush == Brushes.White)
                        ItemBrush = Brushes.LightGreen;
                }
                else
                {
                    if (ItemBrush == Brushes.LightGreen)
                        ItemBrush = Brushes.White;
                }

                OnPropertyChanged("Visible");
            }
        }
        public int ChIndex
        {
            get
            {
                return _ChIndex;
            }
            set
            {
                _ChIndex = value;
                OnPropertyChanged("ChIndex");
            }
        }
        public int ChNumber
        {
            get
            {
                return _ChNumber;
            }
            set
            {
                _ChNumber = value;
                OnPropertyChanged("ChNumber");
            }
        }
        public Color SceneColor
        {
            get
            {
                return _sceneColor;
            }
            set
            {
                // Color is a struct, and the check compares its channel values, so assigning an
                // identical color raises no notification.
                if (_sceneColor != value)
                {
                    _sceneColor = value;
                    OnPropertyChanged("SceneColor");
                }
            }
        }
        public int ChOrigIndex
        {
            get
            {
                return _ChOrigIndex;
            }
            set
            {
                _ChOrigIndex = value;
                OnPropertyChanged("ChOrigIndex");
            }
        }
        public string ChModel
        {
            get
            {
                return _ChModel;
            }
            set
            {
                _ChModel = value;
                OnPropertyChanged("ChModel");
            }
        }
        public string ChTextConnection
        {
            get
            {
                return _ChTextConnection;
            }
            set
            {
                // EthChanged fires only when the new value differs from the old one and the old
                // one contains a dot. The first assignment from the empty default never fires it.
                // Example: "" to "x.y" does not fire, "x.y" to "x.z" fires, and "x.z" to "abc"
                // fires. The old value must not be null, since IndexOf is called on it.
                if ((_ChTextConnection != value) && (_ChTextConnection.IndexOf('.') != -1))
                {
                    _ChTextConnection = value;
                    // EthChanged is raised before this property's PropertyChanged. Its handlers
                    // already see the new value, but bindings have not been notified yet.
                    if (EthChanged != null)
                        EthChanged(this, EventArgs.Empty);
                }
                else
                    _ChTextConnection = value;

                // Raised on every assignment, including when the value is unchanged.
                OnPropertyChanged("ChTextConnection");
            }
        }
        public string ChName
        {
            get
            {
                return _ChName;
            }
            set
            {
                _ChName = value;
                OnPropertyChanged("ChName");
            }
        }
        public string ChTunedFreq
        {
            get
            {
                return _ChTunedFreq;
            }
            set
            {
                _ChTunedFreq = value;
                OnPropertyChanged("ChTunedFreq");
            }
        }
        public string ChGrCh
        {
            get
            {
                return _ChGrCh;
            }
            set
            {
                _ChGrCh = value;
                OnPropertyChanged("ChGrCh");
            }
        }
        /// <summary>
        /// Only reassigning the reference raises a notification; this class does not watch the
        /// object's own members.
        /// </summary>
        public ConnectionDataCtrl ChLink
        {
            get
            {
                return _ChLink;
            }
            set
            {
                _ChLink = value;
                OnPropertyChanged("ChLink");
            }
        }
        public string ChType
        {
            get
            {
                return _ChType;
            }
            set
            {
                _ChType = value;
                OnPropertyChanged("ChType");
            }
        }
        public string ChSerial
        {
            get
            {
                return _ChSerial;
            }
            set
            {
                _ChSerial = value;
                OnPropertyChanged("ChSerial");
            }
        }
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
        public Brush ItemBrush
        {
            get
            {
                return _ItemBrush;
            }
            set
            {
                // Also assigned by the WarningVersion and Visible setters, and each of those
                // assignments raises this notification.
                _ItemBrush = value;
                OnPropertyChanged("ItemBrush");
            }
        }
        public Brush ItemForeground
        {
            get
            {
                return _ItemForeground;
            }
            set
            {
                // Written by both Connected accessors: black when connected, gray otherwise.
                _ItemForeground = value;
                OnPropertyChanged("ItemForeground");
            }
        }

        public double ItemBorderThickness
        {
            get
            {
                return _ItemBorderThickness;
            }
            set
            {
                _ItemBorderThickness = value;
                OnPropertyChanged("ItemBorderThickness");
            }
        }

        /// <summary>
        /// Stored as given with no null check. Changes inside the device object raise nothing here.
        /// </summary>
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

        /// <summary>
        /// Like Device, only replacing the reference notifies bindings.
        /// </summary>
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

        /// <summary>
        /// Kept separately from IDNumber; nothing in this class keeps the two consistent.
        /// </summary>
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
    }
    #endregion  // DevicesGridChItem
}
