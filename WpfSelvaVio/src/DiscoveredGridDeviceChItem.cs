/*
 * A WPF view-model row for one discovered device channel. Each setter stores its backing field and
 * raises PropertyChanged with the property's name, so bound grid cells refresh. Besides display
 * text, the row holds references to the network discovery result, device, connection data,
 * searcher and Ethernet module upgrader, all assigned by other code. Setting WarningVersion to
 * true turns the row yellow through ItemBrush, and writing true to the write-only EthAdvice raises
 * EthChanged. AddressChanged and EthAdvice raise no property notification.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Media;
using SeldeVo;
using Norberio.Physical;
using Norberio.Physical.Net;
using System.ComponentModel;
using Norberio.Discovery;
using Finder = Norberio.Discovery.DeviceSearcher;

namespace Wpf_SelvaVio
{
    public class DiscoveredGridDeviceChItem : INotifyPropertyChanged
    {

        #region
         /// <summary>
         /// Channel number and original index start at -1, so a row with no assigned channel or
         /// position reads -1 rather than a valid-looking 0.
         /// </summary>
         private int _ChNumber=-1;
         private int _ChOrigIndex=-1;
         /// <summary>
         /// Text fields start empty rather than null, so bound cells show blank text before
         /// discovery fills them.
         /// </summary>
         private string _ChModel="";
        private bool _Selected;
        private string _ChName = "";
         private string _ChTunedFreq = "";
         private string _ChGrCh = "";
         private NetDeviceFound _NETDevice;
         private IPAddress _NETIp;
         private string _ChType="";
         private string _ChSerial = "";
         private string _ChTextConnection="";
         public event PropertyChangedEventHandler PropertyChanged;
        private bool _AddressChanged = false;
         /// <summary>
         /// Left at the enum default, which is Visibility.Visible, so a new row is shown until it
         /// is hidden explicitly.
         /// </summary>
         private Visibility _ItemVisibility;
         /// <summary>
         /// Transparent means no highlight until WarningVersion or other code assigns a brush.
         /// </summary>
         private Brush _ItemBrush = Brushes.Transparent;
         private FontWeight _TextFontWeight = FontWeights.Normal;
         private TibboUpgrader _EthModuleUpgrader;
        private bool _WarningVersion;
        private WDevice _Device;
        private ConnectionData _ConnectionData;
        private Finder _Finder;
        private string _IDDevice;
         /// <summary>
         /// Setters call this on every assignment, even when the value is unchanged. The name
         /// string must match the property name exactly, or bindings to that property will not
         /// update.
         /// </summary>
         public void OnPropertyChanged(string propertyName)
         {
             if (PropertyChanged != null)
                 PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
         }

        /// <summary>
        /// Raised only from the EthAdvice setter.
        /// </summary>
        public event EventHandler EthChanged;
        /// <summary>
        /// Returns true when at least one handler is subscribed to EthChanged.
        /// </summary>
        public bool HasEvent()
        {
            return EthChanged != null;
        }

        public TibboUpgrader EthModuleUpgrader
        {
            get => _EthModuleUpgrader;
            set
            {
                _EthModuleUpgrader = value;
                OnPropertyChanged("EthModuleUpgrader");
            }
        }
        /// <summary>
        /// Plain flag with no change notification, so a binding to it will not refresh when it
        /// changes.
        /// </summary>
        public bool AddressChanged
        {
            get => _AddressChanged;

            set
            {
                _AddressChanged = value;
            }
        }
        
        public bool WarningVersion
        {
            get => _WarningVersion;

            set
            {
                _WarningVersion = value;
                OnPropertyChanged("WarningVersion");
                // Only true changes the brush. Setting false leaves ItemBrush yellow until other
                // code resets it.
                if (_WarningVersion)
                    ItemBrush = Brushes.Yellow;
               
            }
        }
 
        public FontWeight TextFontWeight
        {
            get => _TextFontWeight;
            set
            {
                _TextFontWeight = value;
                OnPropertyChanged("TextFontWeight");
            }
         }   
        
        
        public bool Selected
        {
            get => _Selected;
            set
            {
                _Selected = value;
                OnPropertyChanged("Selected");
            }
        }
        public int ChNumber
        {
            get=> _ChNumber;
            set
            {
                _ChNumber = value;
                OnPropertyChanged("ChNumber");
            }
        }
        public int ChOrigIndex
        {
            get => _ChOrigIndex;
            set
            {
                _ChOrigIndex = value;
                OnPropertyChanged("ChOrigIndex");
            }
        }
        public string ChModel
        {
            get=> _ChModel;
            set
            {
                _ChModel = value;
                OnPropertyChanged("ChModel");
            }
        }
         public string ChTextConnection
         {
             get => _ChTextConnection;
             set
             {
                _ChTextConnection = value;
                OnPropertyChanged("ChTextConnection");
             }

         }

        /// <summary>
        /// Write-only trigger: assigning true raises EthChanged with empty arguments if a handler
        /// is attached. False does nothing, and no value is stored.
        /// </summary>
        public bool EthAdvice
        {
            set
            {
                if(value && (EthChanged != null))
                    EthChanged(this,EventArgs.Empty);
            }
        }

        public string ChName
        {
            get=> _ChName;
            set
            {
                _ChName = value;
                OnPropertyChanged("ChName");
            }
        }
        public string ChTunedFreq
        {
            get=> _ChTunedFreq;
            set
            {
                _ChTunedFreq = value;
                OnPropertyChanged("ChTunedFreq");
            }
        }
        public string ChGrCh
        {
            get=> _ChGrCh;
            set
            {
                _ChGrCh = value;
                OnPropertyChanged("ChGrCh");
            }
        }

        public NetDeviceFound NETDevice
        {
            get => _NETDevice;
            set
            {
                _NETDevice = value;
                OnPropertyChanged("NETDevice");
            }
        }
        public IPAddress NETIp
        {
            get => _NETIp;
            set
            {
                _NETIp = value;
                OnPropertyChanged("NETIp");
            }
        }

        public string ChType
        {
            get=> _ChType;
            set
            {
                _ChType = value;
                OnPropertyChanged("ChType");
            }
        }
        public string ChSerial
        {
            get=> _ChSerial;
            set
            {
                _ChSerial = value;
                OnPropertyChanged("ChSerial");
            }
        }

        public Visibility ItemVisibility
         {
             get => _ItemVisibility;
             set
             {
                 _ItemVisibility = value;
                 OnPropertyChanged("ItemVisibility");
             }
         }

        public Brush ItemBrush
        {
            get => _ItemBrush;
            set
            {
                _ItemBrush = value;
                OnPropertyChanged("ItemBrush");
            }
        }

         public WDevice Device
         {
             get => _Device;
             set
             {
                _Device = value;
                OnPropertyChanged("Device");
             }
         }

        public ConnectionData ConnectionData
        {
            get=> _ConnectionData;
            set
            {
                _ConnectionData = value;
                OnPropertyChanged("ConnectionData");
            }
        }

        /// <summary>
        /// Finder is the using alias for Norberio.Discovery.DeviceSearcher.
        /// </summary>
        public Finder Finder
        {
            get => _Finder;
            set
            {
                _Finder = value;
                OnPropertyChanged("Finder");
            }
        }
       
        public string IDDevice
        {
            get => _IDDevice;
            set
            {
                _IDDevice = value;
                OnPropertyChanged("IDDevice");
            }
        }
        
        #endregion

    }

}
