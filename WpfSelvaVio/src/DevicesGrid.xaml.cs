/*
 * Shows discovered device channels in a WPF data grid, one DevicesGridChItem row per active
 * channel, built from interface controls that a plugin client returns for each device model.
 * AddDevice asks PluginMgr for a dynamic client, creates the device's interface UserControl, hooks
 * its PropertyChanged event, inserts rows sorted by connection text, renumbers every row and
 * records the interface under the device's "MainList" entry in DevicesSaved. Later property
 * changes on an interface flow back through DeviceInterface_PropertyChanged into the matching
 * rows, and an "ActiveChannels" change rebuilds that interface's rows through
 * RefreshDeviceChannels. Mouse handlers write per-channel properties named "Ch{ChIndex+1}_Clicked"
 * and "Ch{ChIndex+1}_Selected" on the interface through TypeDescriptor, and they start a drag that
 * renders rows into MainWindow's popup. mainWndRef and DevicesSaved are set from outside, and both
 * must be assigned before AddDevice runs, because it dereferences them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using SeldeVo;
using Norberio.Physical;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Devices.ModuleCtrl.MRK9x0.Colors;
using Wpf_SelvaVio.Devices;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Interaction logic for DevicesGrid.xaml
    /// </summary>
    public partial class DevicesGrid : UserControl
    {
        #region Definition
        /// <summary>
        /// Public flag that other code can set; nothing in this class reads or writes it.
        /// </summary>
        public bool IsAddingDevice = false;

        /// <summary>
        /// Maps each WDevice to a dictionary whose "MainList" entry holds that device's interface
        /// control at position 0. The constructor does not create it, so it is null until the
        /// DevicesSaved setter assigns it.
        /// </summary>
        Dictionary<WDevice, Dictionary<string, List<UserControl>>> _DevicesSaved;
        /// <summary>
        /// Exposed read-only through DeviceFounded. This class creates the list but never adds to
        /// it.
        /// </summary>
        List<WDevice> _DeviceFounded;
        /// <summary>
        /// Re-entry guard for ConnectAll. It is set before the connect loop and cleared after the
        /// loop or in the catch, so a nested or concurrent call returns at once.
        /// </summary>
        bool IsConnecting = false;

        /// <summary>
        /// Backing store of the grid's ItemsSource. Its row order is the display order, and each
        /// row's ChNumber and ChOrigIndex are recomputed from positions in this collection.
        /// </summary>
        ObservableCollection<DevicesGridChItem> _ListDevices;
        List<string> log;
        /// <summary>
        /// Anchor row for shift-click range selection in UpClickAction. It is updated on every
        /// completed click, with or without Shift.
        /// </summary>
        DataGridRow _prec_rowselected;

        // FOR DRAG & DROP
        DevicesGridChItem _ClickItem;
        /// <summary>
        /// Same row as _ClickItem while its "Ch{n}_Clicked" flag is set. It is cleared once that
        /// flag is reset on mouse up or on a move with the button released, while _ClickItem stays
        /// set for _btnAlarm_Click.
        /// </summary>
        DevicesGridChItem _ClickItemRect;

        /// <summary>
        /// WPF dependency property holding the row being dragged. InsertChannel moves this row, and
        /// Grid_MouseMove sets it when a drag starts.
        /// </summary>
        public static readonly DependencyProperty DraggedItemProperty =
                            DependencyProperty.Register("DraggedItem",
                                                         typeof(DevicesGridChItem),
                                                         typeof(DevicesGrid));
        /// <summary>
        /// CLR wrapper over DraggedItemProperty, so the value also works with bindings.
        /// </summary>
        public DevicesGridChItem DraggedItem
        {
            get { return (DevicesGridChItem)GetValue(DraggedItemProperty); }
            set { SetValue(DraggedItemProperty, value); }
        }
        // FOR DRAG & DROP

        private System.Windows.Input.MouseButtonEventArgs _downEvArgs;
        /// <summary>
        /// Mouse event arguments are kept in fields because DownClickAction and UpClickAction take
        /// no parameters and may be re-posted to the dispatcher. They read the position from these
        /// stored arguments.
        /// </summary>
        private System.Windows.Input.MouseButtonEventArgs _upEvArgs;

        /// <summary>
        /// Owning window. AddDevice reads its live-window handlers, the drag code uses its popup
        /// and GridDrag, and double-click calls ShowDeviceProperties. AddDevice dereferences it
        /// without a null check.
        /// </summary>
        public MainWindow mainWndRef { get; set; }
        /// <summary>
        /// Assigned by the owner. AddDevice, RefreshConnections and RemoveDeviceAfterDrop read it
        /// without null checks.
        /// </summary>
        public Dictionary<WDevice, Dictionary<string, List<UserControl>>> DevicesSaved
        {
            get { return _DevicesSaved; }
            set { _DevicesSaved = value; }
        }
        public List<WDevice> DeviceFounded
        {
            get { return _DeviceFounded; }
        }
        /// <summary>
        /// Live row collection. Changes made to it show up in the grid at once, because it is the
        /// ItemsSource.
        /// </summary>
        public ObservableCollection<DevicesGridChItem> ListDevices
        {
            get { return _ListDevices; }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Binds the grid to the row collection once. Later code only mutates _ListDevices and
        /// never replaces it, so the binding stays valid.
        /// </summary>
        public DevicesGrid()
        {
            InitializeComponent();

            log = new List<string>();

            _DeviceFounded = new List<WDevice>();
            _ListDevices = new ObservableCollection<DevicesGridChItem>();

            DiscoveredChannels.ItemsSource = _ListDevices;
        }

        /// <summary>
        /// Formats a device as its commercial model name followed by its serial in brackets.
        /// </summary>
        private string GetDeviceSerialName(WDevice device)
        {
            return $"{WDevice.GetCommercialName(device.DeviceModel)} [{ device.Serial}]";
        }

        /// <summary>
        /// Adds a device to the grid and returns its interface control. Either Device is given and
        /// its model picks the plugin, or Device is null and DeviceModel picks it, in which case
        /// the WDevice comes from the interface. XDeviceSettings, when present, is loaded into the
        /// new interface before the rows are built. A device whose serial an existing interface
        /// already reports is skipped and null is returned. When no plugin matches, a
        /// DeviceConnectionItem is returned and no row is added.
        /// </summary>
        public UserControl AddDevice(WDevice Device, WDevice.Device DeviceModel = WDevice.Device.NONE, XElement XDeviceSettings = null)
        {
            // Called off the UI thread, the work runs synchronously on the dispatcher, but its
            // return value is dropped and the caller gets the null at the end of the method.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    AddDevice(Device, DeviceModel, XDeviceSettings);
                });
            }
            else
            {
                // dynamic lets the plugin client expose GetInterfaceObject, SetStateConnection and
                // the other calls without a shared compile-time interface. Every call on it binds
                // at run time.
                dynamic client = null;

                if(Device == null)
                {
                    client = PluginMgr.GetDevice(DeviceModel);
                }
                else
                {
                    // IsIsList asks each existing interface for its WDevice and compares serials,
                    // so the same physical device is never added twice.
                    if(IsIsList(Device)) // is ilist
                    {
                        return null; // nothing to do
                    }
                    else
                    {
                        client = PluginMgr.GetDevice(Device.DeviceModel);
                    }
                }

                // Device2 ends up as the given Device, or the WDevice the plugin derives from the
                // new interface when only a model was passed.
                UserControl DeviceInterface = null;
                WDevice Device2 = null;

                if (client != null)
                {
                    bool selected = false;

                    // Create Device Interface
                    DeviceInterface = client.GetInterfaceObject(Device);
                    
                    // Starts the interface in connection state 0, the value the ConnectionState
                    // handler below treats as disconnected, with parameter editing enabled. The
                    // live-event handlers route Tx/Rx window show and delete requests to the main
                    // window.
                    client.SetStateConnection(DeviceInterface, 0);
                    client.SetEnableModifyParam(DeviceInterface, true);
                    client.InitializeLiveEventHandler(DeviceInterface, new TxRxLiveEventHandler(mainWndRef.On_ReqShowTxWindowLive), new TxRxLiveEventHandler(mainWndRef.On_ReqDelTxWindowLive));

                    // Read from xml
                    if (XDeviceSettings != null)
                        client.ReadFromXml(DeviceInterface, XDeviceSettings);

                    if (DeviceInterface != null)
                    {
                        if (Device != null)
                        {
                            Device2 = Device;
                        }
                        else
                        {
                            Device2 = client.GetDevice(DeviceInterface);
                        }

                        // Lets the main window adjust its plugin tool menu for this client. This
                        // only happens once an interface exists.
                        mainWndRef.ControlToolPluginMenu(client);
                    }

                    ((INotifyPropertyChanged)DeviceInterface).PropertyChanged += new PropertyChangedEventHandler(DeviceInterface_PropertyChanged);

                    // ActiveChannels is read by name through TypeDescriptor, since interfaces of
                    // different models share no type. It holds boxed ints of zero-based channel
                    // indexes. If the property is missing, the list stays empty and the device
                    // gets a single row.
                    List<object> lstActivaCh = new List<object>();
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(DeviceInterface)["ActiveChannels"];
                    if (pd != null)
                    {
                        lstActivaCh = (List<object>)(pd.GetValue(DeviceInterface));
                    }

                    // Create List Item

                    // Find index where to insert the new element
                    ConnectionData connectionData = WDevice.GetIConnection(Device2).ConnectionData;
                    // Stays -1 to mean "insert a new row". Once a new row is placed, it holds the
                    // row index where the device's channel rows start.
                    int indexOfDeviceAlreadyDisplayed = -1;

                    // tagt becomes the row's IDDevice and groups all rows of one connection. For
                    // Ethernet it joins the remote and local IP strings, so two local adapters
                    // reaching the same remote address give different keys. An empty tagt skips
                    // the scan below.
                    string tagt = "";
                    if (connectionData != null)
                    {
                        switch (connectionData.LogicalPort)
                        {
                            case ConnectionData.LogicPort.Ethernet:
                                tagt = connectionData.Eth.RemoteIP.ToString() + connectionData.Eth.LocalIP.ToString();
                                break;
                            case ConnectionData.LogicPort.Serial:
                                tagt = connectionData.Serial.Name;
                                break;
                            case ConnectionData.LogicPort.SiUSB:
                                tagt = "USB :" + connectionData.Silabs.DeviceIndex;
                                break;
                            case ConnectionData.LogicPort.UPK300:
                                tagt = "UPK300 :" + connectionData.Silabs.DeviceIndex;
                                break;
                            case ConnectionData.LogicPort.UPKmini:
                                tagt = $"UPKMini {connectionData.Serial.Name}";
                                break;
                        }
                    }

                    // For each existing row this recomputes a key from the new device's
                    // connectionData, the same way tagt was built, and records j whenever that key
                    // differs from tagt.
                    if( tagt.Count() > 0 )
                    {
                        for (int j = 0; j < _ListDevices.Count; j++)
                        {                          
                            string tagti = "";
                            switch (connectionData.LogicalPort)
                            {
                                case ConnectionData.LogicPort.Ethernet:
                                    tagti = connectionData.Eth.RemoteIP.ToString() + connectionData.Eth.LocalIP.ToString();
                                    break;
                                case ConnectionData.LogicPort.Serial:
                                    tagti = connectionData.Serial.Name;
                                    break;
                                case ConnectionData.LogicPort.SiUSB:
                                    tagti = "USB :" + connectionData.Silabs.DeviceIndex;
                                    break;
                                case ConnectionData.LogicPort.UPK300:
                                    tagti = "UPK300 :" + connectionData.Silabs.DeviceIndex;
                                    break;
                                case ConnectionData.LogicPort.UPKmini:
                                    tagti = $"UPKMini {connectionData.Serial.Name}";
                                    break;
                            }

                            if (tagti != tagt)
                            {
                                indexOfDeviceAlreadyDisplayed = j;
                            }
                        }
                    }

                    // Plugin-supplied property values keyed by names such as "Ch1_Name".
                    // InitGridItem reads them for each channel row.
                    Dictionary<string, object> properties = client.GetPropertyDict(DeviceInterface);

                    // Create and Insert children item
                    if (indexOfDeviceAlreadyDisplayed == -1)
                    {
                        // strComp is the text shown in the connection column and the sort key for
                        // insertion. Unlike tagt, Ethernet uses only the remote IP here.
                        string strComp = "";

                        if (connectionData != null)
                        {
                            switch (connectionData.LogicalPort)
                            {
                                case ConnectionData.LogicPort.Ethernet:
                                    strComp = connectionData.Eth.RemoteIP.ToString();
                                    break;
                                case ConnectionData.LogicPort.Serial:
                                    strComp = connectionData.Serial.Name;
                                    break;
                                case ConnectionData.LogicPort.SiUSB:
                                    strComp = "USB :" + connectionData.Silabs.DeviceIndex;
                                    break;
                                case ConnectionData.LogicPort.UPK300:
                                    strComp = "UPK300 :" + connectionData.Silabs.DeviceIndex;
                                    break;
                                case ConnectionData.LogicPort.UPKmini:
                                    strComp = $"UPKMini {connectionData.Serial.Name}";
                                    break;
                            }
                        }

                        // i is declared outside the loop only so the loop can start from it. index
                        // starts at Count, meaning "append".
                        int i = 0;

                        int index = _ListDevices.Count;
                        string compare = strComp;

                        try
                        {
                            // Finds the first row whose connection text sorts after strComp under
                            // culture-aware string.Compare, and inserts before it. Example: rows
                            // "COM1", "COM3" and new "COM2" give index 1. With an empty list,
                            // index stays 0, which equals Count, so the row is appended. Rows with
                            // null connection text are skipped.
                            for (; i < _ListDevices.Count; i++)
                            {
                                if (_ListDevices[i].ChTextConnection != null)
                                {
                                    if (string.Compare(compare, _ListDevices[i].ChTextConnection) < 0)
                                    {
                                        if (i < index)
                                            index = i;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Norberio.Common.Log.TraceException(ex);
                            ExceptionHandler.Break();
                        }

                        // Every row built in this method starts with selected false. The local is
                        // never changed, so selection comes later from the interface's
                        // "ChN_Selected" change events.
                        DevicesGridChItem item = new DevicesGridChItem
                        {
                            ChModel = WDevice.GetCommercialName(Device2.DeviceModel),
                            Selected = selected,
                            ChSerial = Device2.Serial.Value,
                            Device = Device2,
                            ChLink = new ConnectionDataCtrl(strComp) { DiscoveredDevice = Device2 },
                            ChTextConnection = strComp,
                            ConnectionData = connectionData,
                            InterfaceObject = DeviceInterface,
                            ChIndex = 0,
                            IDDevice = tagt                            
                        };

                        // After placement, indexOfDeviceAlreadyDisplayed points at the new row, so
                        // the channel handling below works on it.
                        if (index >= _ListDevices.Count)
                        {
                            _ListDevices.Add(item);
                            indexOfDeviceAlreadyDisplayed = _ListDevices.Count - 1;
                        }
                        else
                        {
                            _ListDevices.Insert(index, item);
                            indexOfDeviceAlreadyDisplayed = index;
                        }
                    }

                    if(indexOfDeviceAlreadyDisplayed != -1)
                    {
                        // No active channels: the single row keeps ChIndex 0. A row without a
                        // device is filled in place. A row holding a different serial gets a new
                        // row appended at the end, carrying the remote-only connection text.
                        if (lstActivaCh.Count == 0)
                        {
                            if (_ListDevices[indexOfDeviceAlreadyDisplayed].Device == null)
                            {
                                _ListDevices[indexOfDeviceAlreadyDisplayed].ChModel = WDevice.GetCommercialName(Device2.DeviceModel);
                                _ListDevices[indexOfDeviceAlreadyDisplayed].Device = Device2;
                                _ListDevices[indexOfDeviceAlreadyDisplayed].Selected = selected;
                                _ListDevices[indexOfDeviceAlreadyDisplayed].ChSerial = Device2.Serial.Value;
                                _ListDevices[indexOfDeviceAlreadyDisplayed].ChLink.DiscoveredDevice = Device2;
                                _ListDevices[indexOfDeviceAlreadyDisplayed].InterfaceObject = DeviceInterface;
                                _ListDevices[indexOfDeviceAlreadyDisplayed].ChIndex = 0;
                                _ListDevices[indexOfDeviceAlreadyDisplayed].IDDevice = tagt;
                            }
                            else if (_ListDevices[indexOfDeviceAlreadyDisplayed].Device.Serial.Value != Device2.Serial.Value)
                            {
                                string strCompte = "";
                                if (connectionData != null)
                                {
                                    switch (connectionData.LogicalPort)
                                    {
                                        case ConnectionData.LogicPort.Ethernet:
                                            strCompte = connectionData.Eth.RemoteIP.ToString();
                                            break;
                                        case ConnectionData.LogicPort.Serial:
                                            strCompte = connectionData.Serial.Name;
                                            break;
                                        case ConnectionData.LogicPort.SiUSB:
                                            strCompte = "USB :" + connectionData.Silabs.DeviceIndex;
                                            break;
                                        case ConnectionData.LogicPort.UPK300:
                                            strCompte = "UPK300 :" + connectionData.Silabs.DeviceIndex;
                                            break;
                                        case ConnectionData.LogicPort.UPKmini:
                                            strCompte = $"UPKMini {connectionData.Serial.Name}";
                                            break;
                                    }
                                }

                                _ListDevices.Add(new DevicesGridChItem
                                {
                                    ChModel = WDevice.GetCommercialName(Device2.DeviceModel),
                                    Selected = selected,
                                    ChSerial = Device2.Serial.Value,
                                    Device = Device2,
                                    ChLink = new ConnectionDataCtrl(strCompte) { DiscoveredDevice = Device2 },
                                    ChTextConnection = strCompte,
                                    ConnectionData = connectionData,
                                    InterfaceObject = DeviceInterface,
                                    ChIndex = 0,
                                    IDDevice = tagt
                                });
                            }
                        }
                        else
                        {
                            // One row per active channel, laid out contiguously from indexTemp. k
                            // = 0 reuses or replaces the row already there, and later channels are
                            // inserted at indexTemp + k + inc. Example: base row at 4 with
                            // channels [0, 2, 3] gives ChIndex 0 at 4, ChIndex 2 at 5 and ChIndex
                            // 3 at 6. inc becomes 1 only when the k = 0 row had to be added beside
                            // a row of another serial, which shifts the rest down by one.
                            int indexTemp = indexOfDeviceAlreadyDisplayed;
                            int inc = 0;
                            for(int k=0; k<lstActivaCh.Count; k++)
                            {
                                DevicesGridChItem item = null;

                                if(k == 0)
                                {
                                    // The row placed just above carries Device2, so the normal
                                    // path updates it in place and sets its ChIndex to the first
                                    // active channel.
                                    if (_ListDevices[indexTemp].Device != null)
                                    {
                                        item = _ListDevices[indexTemp];
                                        item.ChModel = WDevice.GetCommercialName(Device2.DeviceModel);
                                        item.Device = Device2;
                                        item.Selected = selected;
                                        item.ChSerial = Device2.Serial.Value;
                                        item.ChLink.DiscoveredDevice = Device2;
                                        item.InterfaceObject = DeviceInterface;
                                        item.ChIndex = (int)lstActivaCh[k];
                                        item.IDDevice = tagt;
                                    }
                                    else if (_ListDevices[indexTemp].Device.Serial.Value != Device2.Serial.Value)
                                    {
                                        inc = 1;

                                        string strCompte = "";
                                        if (connectionData != null)
                                        {
                                           switch (connectionData.LogicalPort)
                                            {
                                                case ConnectionData.LogicPort.Ethernet:
                                                    strCompte = connectionData.Eth.RemoteIP.ToString();
                                                    break;
                                                case ConnectionData.LogicPort.Serial:
                                                    strCompte = connectionData.Serial.Name;
                                                    break;
                                                case ConnectionData.LogicPort.SiUSB:
                                                    strCompte = "USB :" + connectionData.Silabs.DeviceIndex;
                                                    break;
                                                case ConnectionData.LogicPort.UPK300:
                                                    strCompte = "UPK300 :" + connectionData.Silabs.DeviceIndex;
                                                    break;
                                                case ConnectionData.LogicPort.UPKmini:
                                                    strCompte = $"UPKMini {connectionData.Serial.Name}";
                                                    break;
                                            }
                                        }
                                        item = new DevicesGridChItem
                                        {
                                            ChModel = WDevice.GetCommercialName(Device2.DeviceModel),
                                            Selected = selected,
                                            ChSerial = Device2.Serial.Value,
                                            Device = Device2,
                                            ChLink = new ConnectionDataCtrl(strCompte) { DiscoveredDevice = Device2 },
                                            ChTextConnection = strCompte,
                                            ConnectionData = connectionData,
                                            InterfaceObject = DeviceInterface,
                                            ChIndex = (int)lstActivaCh[k],
                                            IDDevice = tagt
                                        };

                                        // If the target position is past the end, Add is used,
                                        // because Insert only accepts indexes up to Count.
                                        int newIndex = indexTemp + k + inc;

                                        if (newIndex < _ListDevices.Count)
                                        {
                                            _ListDevices.Insert(newIndex, item);
                                        }
                                        else
                                        {
                                            _ListDevices.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        item = _ListDevices[indexTemp];
                                    }
                                }
                                else
                                {
                                    // Rows for the second and later channels copy the device data.
                                    // Only ChIndex differs, taken from the active-channel list.
                                    string strCompte = "";
                                    if (connectionData != null)
                                    {
                                        switch (connectionData.LogicalPort)
                                        {
                                            case ConnectionData.LogicPort.Ethernet:
                                                strCompte = connectionData.Eth.RemoteIP.ToString();
                                                break;
                                            case ConnectionData.LogicPort.Serial:
                                                strCompte = connectionData.Serial.Name;
                                                break;
                                            case ConnectionData.LogicPort.SiUSB:
                                                strCompte = "USB :" + connectionData.Silabs.DeviceIndex;
                                                break;
                                            case ConnectionData.LogicPort.UPK300:
                                                strCompte = "UPK300 :" + connectionData.Silabs.DeviceIndex;
                                                break;
                                            case ConnectionData.LogicPort.UPKmini:
                                                strCompte = $"UPKMini {connectionData.Serial.Name}";
                                                break;
                                        }
                                    }
                                    item = new DevicesGridChItem
                                    {
                                        ChModel = WDevice.GetCommercialName(Device2.DeviceModel),
                                        Selected = selected,
                                        ChSerial = Device2.Serial.Value,
                                        Device = Device2,
                                        ChLink = new ConnectionDataCtrl(strCompte) { DiscoveredDevice = Device2 },
                                        ChTextConnection = strCompte,
                                        ConnectionData = connectionData,
                                        InterfaceObject = DeviceInterface,
                                        ChIndex = (int)lstActivaCh[k],
                                        IDDevice = tagt
                                    };

                                    int newIndex = indexTemp + k + inc;

                                    if (newIndex < _ListDevices.Count)
                                    {
                                        _ListDevices.Insert(newIndex, item);
                                    }
                                    else
                                    {
                                        _ListDevices.Add(item);
                                    }
                                }

                                // Property keys are one-based. ChIndex 2 reads "Ch3_Name",
                                // "Ch3_TunedFreq" and so on.
                                if (item != null)
                                {
                                    InitGridItem(item, (int)lstActivaCh[k] + 1, properties);
                                }
                            }
                        }
                    }

                    // Renumbers the whole grid. x counts distinct interface objects in row order,
                    // and all rows of one interface share that IDNumber, which is also written to
                    // the interface's "IDDev" property. Example: rows A(ch0), A(ch1), B give
                    // IDNumbers 1, 1, 2, ChNumbers 1, 2, 3 and ChOrigIndex 0, 1, 2. Rows without
                    // an interface keep their old IDNumber but still get new positions.
                    int x = 1;
                    Dictionary<object, int> _ISList = new Dictionary<object, int>();
                    for (int j = 0; j < _ListDevices.Count; j++)
                    {
                        if (_ListDevices[j].InterfaceObject != null)
                        {
                            if (!_ISList.ContainsKey(_ListDevices[j].InterfaceObject))
                            {
                                _ListDevices[j].IDNumber = x;
                                PropertyDescriptor pdu = TypeDescriptor.GetProperties(_ListDevices[j].InterfaceObject)["IDDev"];
                                if (pdu != null)
                                {
                                    pdu = TypeDescriptor.GetProperties(_ListDevices[j].InterfaceObject)["IDDev"];
                                    if (pdu != null)
                                    {
                                        pdu.SetValue(_ListDevices[j].InterfaceObject, x);
                                    }
                                }

                                _ISList.Add(_ListDevices[j].InterfaceObject, x);
                                x++;
                            }
                            else
                            {
                                _ListDevices[j].IDNumber = _ISList[_ListDevices[j].InterfaceObject];
                            }
                        }

                        // ChOrigIndex records the order at this point. ResetOrder_Click restores
                        // that order after the grid has been sorted or rows have been dragged.
                        _ListDevices[j].ChNumber = j + 1;
                        _ListDevices[j].ChOrigIndex = j;

                        // HasEvent guards against subscribing the same handler twice, because this
                        // loop revisits every row on each AddDevice.
                        if (!_ListDevices[j].HasEvent())
                        {
                            _ListDevices[j].EthChanged += new EventHandler(DevicesGrid_EthChanged);
                        }
                    }
                }
                else
                {
                    // No plugin for the model. A bare DeviceConnectionItem is returned, no row is
                    // created and nothing is stored in DevicesSaved.
                    DeviceInterface = new DeviceConnectionItem();
                }

                // Records the interface as the only entry of the device's "MainList".
                // RefreshConnections and RemoveDeviceAfterDrop later find a device by comparing
                // element 0 of that list with a row's InterfaceObject.
                if (DeviceInterface != null && Device2 != null)
                {
                    if (!DevicesSaved.ContainsKey(Device2))
                    {
                        Dictionary<string, List<UserControl>> dict = new Dictionary<string, List<UserControl>>();
                        DevicesSaved.Add(Device2, dict);

                        dict.Add("MainList", new List<UserControl>());
                    }

                    List<UserControl> DIWindow = DevicesSaved[Device2]["MainList"];

                    // Clear then Add keeps exactly one interface per device, so re-adding a known
                    // WDevice replaces its previous interface.
                    DIWindow.Clear();
                    DIWindow.Add(DeviceInterface);

                    DeviceInterface.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                }

                return DeviceInterface;
            }
            // Reached only on the dispatcher-invoke path.
            return null;
        }

        /// <summary>
        /// Copies one channel's name, tuned frequency, group/channel and type from the plugin
        /// dictionary into a row. index is one-based. Keys that are absent leave the row's field
        /// unchanged. A value that is not a string throws inside the try, which logs it and skips
        /// the remaining keys.
        /// </summary>
        private void InitGridItem(DevicesGridChItem item, int index, Dictionary<string, object> properties)
        {
            try
            {
                string key = string.Format("Ch{0}_Name", index);

                if (properties.ContainsKey(key))
                {
                    item.ChName = (string)properties[key];
                }

                key = string.Format("Ch{0}_TunedFreq", index);

                if (properties.ContainsKey(key))
                {
                    string str = (string)properties[key];
                    if (!String.IsNullOrEmpty(str))
                    {
                        // Drops the " MHz" suffix so the column shows only the number. Example:
                        // "433.92 MHz" becomes "433.92". A null or empty value leaves ChTunedFreq
                        // as it was.
                        item.ChTunedFreq = str.Replace(" MHz", "");
                    }
                }

                key = string.Format("Ch{0}_GrCh", index);

                if (properties.ContainsKey(key))
                {
                    item.ChGrCh = (string)properties[key];
                }

                key = string.Format("Ch{0}_Type", index);

                if (properties.ContainsKey(key))
                {
                    item.ChType = (string)properties[key];
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }

        /// <summary>
        /// Empties the row collection. DevicesSaved and the interfaces' own state are left
        /// untouched, so a later AddDevice of the same WDevice reuses its DevicesSaved entry.
        /// </summary>
        public void ClearAll()
        {
            try
            {
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    if (_ListDevices[i] != null)
                    {
                        if (!_ListDevices[i].HasEvent())
                        {
                            _ListDevices[i].EthChanged += new EventHandler(DevicesGrid_EthChanged);
                        }
                    }
                }

                // Clearing the ObservableCollection raises a single reset notification, which the
                // grid answers by dropping all rows.
                _ListDevices.Clear();
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }

        /// <summary>
        /// Raised by a row when its Ethernet connection text changes. The new text is copied to
        /// every other row whose ConnectionData compares equal with ==, keeping all channels of one
        /// connection showing the same address. A failure on one row is logged and the loop moves
        /// on.
        /// </summary>
        private void DevicesGrid_EthChanged(object sender, EventArgs e)
        {
            try
            {
                DevicesGridChItem edgci = (DevicesGridChItem)sender;
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    try
                    {
                        if (edgci != _ListDevices[i])
                        {
                            if (edgci.ConnectionData == _ListDevices[i].ConnectionData)
                            {
                                _ListDevices[i].ChTextConnection = edgci.ChTextConnection;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Norberio.Common.Log.TraceException(ex);
                        ExceptionHandler.Break();
                    }
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }

        /// <summary>
        /// Rebuilds the channel rows of one interface after its "ActiveChannels" changed. It
        /// removes every row with ChIndex above 0, keeps the ChIndex 0 row as the base, then
        /// inserts one copy per remaining active channel right after it, and finally renumbers the
        /// grid. Called off the UI thread, it re-invokes itself on the dispatcher.
        /// </summary>
        public void RefreshDeviceChannels(object Interface)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    RefreshDeviceChannels(Interface);
                });
            }
            else
            {
                WDevice wd = null;

                int RemCount = 0;
                bool IsRem = false;
                // Each RemoveAt shifts later indexes, so the scan restarts from 0 after every
                // removal until a full pass removes nothing. RemCount counts the removals.
                do
                {
                    IsRem = false;

                    for (int i = 0; i < _ListDevices.Count; i++)
                    {
                        if (_ListDevices[i].InterfaceObject == Interface)
                        {
                            if (_ListDevices[i].ChIndex > 0)
                            {
                                IsRem = true;
                                _ListDevices.RemoveAt(i);
                                RemCount++;

                                break;
                            }
                        }
                    }
                } while (IsRem);

                // The ChIndex 0 row is the base whose device, connection data and display state
                // are copied into the rebuilt rows. If it has no device, nothing further is done,
                // and neither the re-added rows nor the renumbering happen.
                int IndexOf = -1;
                for (int i = 0; i < _ListDevices.Count; i++)
                {
                    if (_ListDevices[i].InterfaceObject == Interface)
                    {
                        if (_ListDevices[i].ChIndex == 0)
                        {
                            IndexOf = i;
                            wd = _ListDevices[i].Device;

                            break;
                        }
                    }
                }

                if (wd == null)
                    return;

                dynamic client = null;

                // The plugin is looked up again from the model, because only the row's WDevice,
                // not the client, is stored.
                client = PluginMgr.GetDevice(wd.DeviceModel);

                if (client != null && IndexOf != -1)
                {
                    Dictionary<string, object> properties = client.GetPropertyDict((UserControl)_ListDevices[IndexOf].InterfaceObject);

                    List<object> lstChActive = null;
                    PropertyDescriptor pdActive = TypeDescriptor.GetProperties(_ListDevices[IndexOf].InterfaceObject)["ActiveChannels"];
                    if (pdActive != null)
                    {
                        lstChActive = (List<object>)(pdActive.GetValue(_ListDevices[IndexOf].InterfaceObject));
                    }
                    if (lstChActive != null)
                    {
                        // No active channels: the base row is removed too, and the method returns
                        // without renumbering the remaining rows.
                        if (lstChActive.Count == 0)
                        {
                            _ListDevices.RemoveAt(IndexOf);

                            return;
                        }
                        else if (lstChActive.Count > 1)
                        {
                            // Channel 0 of the list stays on the base row. Entries 1 and up are
                            // inserted at IndexOf + i, since x stays 0. Example: base at 3 with
                            // active list [0, 1, 4] inserts ChIndex 1 at 4 and ChIndex 4 at 5.
                            int last_index = IndexOf;
                            int x = 0;
                            for (int i = 1; i < lstChActive.Count; i++)
                            {
                                DevicesGridChItem item = null;

                                // Copies the base row's selection, brush, connection and alarm
                                // state, so new channel rows look like their siblings right away.
                                item = new DevicesGridChItem
                                {
                                    ChModel = WDevice.GetCommercialName(wd.DeviceModel),
                                    Selected = _ListDevices[IndexOf].Selected,
                                    ChSerial = _ListDevices[IndexOf].ChSerial,
                                    Device = wd,
                                    ChLink = new ConnectionDataCtrl(_ListDevices[IndexOf].ChTextConnection) { DiscoveredDevice = wd },
                                    ChTextConnection = _ListDevices[IndexOf].ChTextConnection,
                                    ConnectionData = _ListDevices[IndexOf].ConnectionData,
                                    InterfaceObject = _ListDevices[IndexOf].InterfaceObject,
                                    ChIndex = (int)lstChActive[i],
                                    IDDevice = _ListDevices[IndexOf].IDDevice,
                                    ItemBrush = _ListDevices[IndexOf].ItemBrush,
                                    Connected = _ListDevices[IndexOf].Connected,
                                    Alarm = _ListDevices[IndexOf].Alarm                                    
                                };

                                int newIndex = last_index + i + x;

                                if (newIndex < _ListDevices.Count)
                                {
                                    _ListDevices.Insert(newIndex, item);
                                }
                                else
                                {
                                    _ListDevices.Add(item);
                                }

                                if (item != null)
                                {
                                    try
                                    {
                                        InitGridItem(item, (int)lstChActive[i] + 1, properties);
                                    }
                                    catch (Exception ex)
                                    {
                                        Norberio.Common.Log.TraceException(ex);
                                        ExceptionHandler.Break();
                                    }
                                }
                            }
                        }
                        else if (RemCount == 0)
                            return;
                    }
                }

                // Same renumbering as in AddDevice: the IDNumber per distinct interface in row
                // order, the matching "IDDev" value on the interface, then ChNumber and
                // ChOrigIndex from the position.
                int x2 = 1;

                Dictionary<object, int> _ISList = new Dictionary<object, int>();

                for (int j = 0; j < _ListDevices.Count; j++)
                {
                    if (_ListDevices[j].InterfaceObject != null)
                    {
                        if (!_ISList.ContainsKey(_ListDevices[j].InterfaceObject))
                        {
                            _ListDevices[j].IDNumber = x2;

                            PropertyDescriptor pdu = TypeDescriptor.GetProperties(_ListDevices[j].InterfaceObject)["IDDev"];

                            if (pdu != null)
                            {
                                pdu = TypeDescriptor.GetProperties(_ListDevices[j].InterfaceObject)["IDDev"];
                                if (pdu != null)
                                {
                                    pdu.SetValue(_ListDevices[j].InterfaceObject, x2);
                                }
                            }

                            _ISList.Add(_ListDevices[j].InterfaceObject, x2);
                            x2++;
                        }
                        else
                        {
                            _ListDevices[j].IDNumber = _ISList[_ListDevices[j].InterfaceObject];
                        }
                    }

                    _ListDevices[j].ChNumber = j + 1;
                    _ListDevices[j].ChOrigIndex = j;
                }
            }
        }

        /// <summary>
        /// Updates rows after a device's connection changed. Rows whose device has the same serial
        /// take the given WDevice instance, and the DevicesSaved entry holding that row's interface
        /// is re-keyed to it. Every row with a device then gets its connection text and
        /// ConnectionData recomputed from its device's current connection.
        /// </summary>
        public void RefreshConnections(WDevice device)
        {
            for (int j = 0; j < _ListDevices.Count; j++)
            {
                if (_ListDevices[j].Device != null)
                {
                    try
                    {
                        if (_ListDevices[j].Device.Serial.Value == device.Serial.Value)
                        {
                            // Only differing instances are swapped. A row already holding this
                            // instance keeps its DevicesSaved key.
                            if (_ListDevices[j].Device != device)
                            {
                                _ListDevices[j].Device = device;
                                
                                foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> deviceDict in DevicesSaved)
                                {
                                    if (deviceDict.Value["MainList"][0] == _ListDevices[j].InterfaceObject)
                                    {
                                        Dictionary<string, List<UserControl>> temp = deviceDict.Value;
                                        // The dictionary is changed inside foreach, and the break
                                        // right after stops the enumeration, because continuing
                                        // with MoveNext on a modified Dictionary throws. The entry
                                        // is removed and re-added because a key cannot be replaced
                                        // in place.
                                        DevicesSaved.Remove(deviceDict.Key);
                                        DevicesSaved.Add(device, temp);

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Norberio.Common.Log.TraceException(ex);
                        ExceptionHandler.Break();
                    }

                    // Runs for every row with a device, not only the matched ones, so all
                    // connection texts are refreshed in one pass.
                    IDeviceConnection connection = WDevice.GetIConnection(_ListDevices[j].Device);
                    if (connection != null)
                        if (connection.ConnectionData != null)
                        {

                            // Same per-port text as strComp in AddDevice: the remote IP only for
                            // Ethernet, the port name for serial, and a prefixed device index for
                            // the USB variants.
                            string tag = "";
                            switch (connection.ConnectionData.LogicalPort)
                            {
                                case ConnectionData.LogicPort.Ethernet:
                                    tag = connection.ConnectionData.Eth.RemoteIP.ToString();
                                    break;
                                case ConnectionData.LogicPort.Serial:
                                    tag = connection.ConnectionData.Serial.Name;
                                    break;
                                case ConnectionData.LogicPort.SiUSB:
                                    tag = "USB :" + connection.ConnectionData.Silabs.DeviceIndex;
                                    break;
                                case ConnectionData.LogicPort.UPK300:
                                    tag = "UPK300 :" + connection.ConnectionData.Silabs.DeviceIndex;
                                    break;
                                case ConnectionData.LogicPort.UPKmini:
                                    tag = $"UPKMini {connection.ConnectionData.Serial.Name}";
                                    break;
                            }

                            if(_ListDevices[j].ChLink != null)
                            {
                                _ListDevices[j].ChLink.TextConnection = tag;
                            }
                            
                            // ChLink, ConnectionData and ChTextConnection are kept in step, so the
                            // EthChanged matching, which compares ConnectionData, sees the new
                            // connection.
                            _ListDevices[j].ConnectionData = connection.ConnectionData;
                            _ListDevices[j].ChTextConnection = tag;
                        }
                }
            }
        }
        
        /// <summary>
        /// Mirrors interface property changes into the rows of that interface. Names of the form
        /// "ChN_Prop" affect only the row whose ChIndex is N - 1. Other names apply to every row of
        /// the interface. A "Ch"-prefixed name without an underscore makes Remove throw, because
        /// IndexOf returns -1.
        /// </summary>
        private void DeviceInterface_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            for (int i = 0; i < _ListDevices.Count; i++)
            {
                if (_ListDevices[i].InterfaceObject == sender)
                {
                    int realchNumber = -1;

                    // IndexOf == 0 means the name begins with "Ch". "ConnectionState" and
                    // "Connected" start with "Co" and go to the else branch.
                    if (e.PropertyName.IndexOf("Ch") == 0)
                    {
                        // Parses the channel number. Example: "Ch3_TunedFreq" is cut at the
                        // underscore to "Ch3", then stripping "Ch" leaves "3", so realchNumber is
                        // 3 and only the row with ChIndex 2 reacts.
                        realchNumber = int.Parse(e.PropertyName.Remove(e.PropertyName.IndexOf("_")).Replace("Ch", ""));
                        
                        if (_ListDevices[i].ChIndex == realchNumber - 1)
                        {
                            // p is the suffix after the first underscore, "TunedFreq" in the
                            // example above, and it selects the row field to update. Unknown
                            // suffixes are ignored.
                            string p = e.PropertyName.Remove(0, e.PropertyName.IndexOf("_") + 1);
                            PropertyDescriptor pd = TypeDescriptor.GetProperties(sender)[e.PropertyName];

                            switch (p)
                            {
                                case "Name":
                                    _ListDevices[i].ChName = (string)pd.GetValue(sender);
                                    break;
                                case "TunedFreq":
                                    try
                                    {
                                        _ListDevices[i].ChTunedFreq = ((string)pd.GetValue(sender)).Replace(" MHz", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteStringToLog(ex);
                                    }
                                    break;
                                case "GrCh":
                                    _ListDevices[i].ChGrCh = (string)pd.GetValue(sender);
                                    break;
                                case "Selected":
                                    _ListDevices[i].Selected = (bool)pd.GetValue(sender);
                                    break;
                                case "Visible":
                                    _ListDevices[i].Visible = (bool)pd.GetValue(sender);
                                    break;
                                case "Editing":
                                    _ListDevices[i].IsChEditing = (bool)pd.GetValue(sender);
                                    break;
                                case "Clicked":
                                    // A clicked channel gets a 2-unit border and an unclicked one
                                    // gets 0. DownClickAction and the mouse-up paths set this flag
                                    // on the interface.
                                    _ListDevices[i].ItemBorderThickness = (((bool)pd.GetValue(sender)) == true ? 2 : 0);
                                    break;
                                case "TypeWarning":
                                    // INIT clears the alarm and leaves the brush as it is.
                                    // continue moves on to the next row instead of reaching the
                                    // break. ORANGE shows yellow and RED shows red, and both set
                                    // Alarm. Any other value changes nothing.
                                    if ((int)pd.GetValue(sender) == (int)DataTreatmentForAlarmColors.INIT)
                                    {
                                        _ListDevices[i].Alarm = false;
                                        continue;
                                    }
                                    if ((int)pd.GetValue(sender) == (int)DataTreatmentForAlarmColors.ORANGE)
                                    {
                                        ListDevices[i].ItemBrush = Brushes.Yellow;
                                        _ListDevices[i].Alarm = true;
                                    }
                                    else if ((int)pd.GetValue(sender) == (int)DataTreatmentForAlarmColors.RED)
                                    {
                                        _ListDevices[i].ItemBrush = Brushes.Red;
                                        _ListDevices[i].Alarm = true;
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        switch (e.PropertyName)
                        {
                            // Only state 0 repaints: light green when the row is visible, white
                            // otherwise. Other states leave the brush unchanged.
                            case "ConnectionState":
                                int state = (int)TypeDescriptor.GetProperties(sender)[e.PropertyName].GetValue(sender);

                                if (state == 0) // disconnect
                                {
                                    if (_ListDevices[i].Visible)
                                    {
                                        _ListDevices[i].ItemBrush = Brushes.LightGreen;
                                    }
                                    else
                                    {
                                        _ListDevices[i].ItemBrush = Brushes.White;
                                    }
                                }
                                break;
                            case "Connected":
                                _ListDevices[i].Connected = (bool)TypeDescriptor.GetProperties(sender)[e.PropertyName].GetValue(sender);
                                break;
                            // A change in the channel list rebuilds the rows.
                            // RefreshDeviceChannels inserts and removes rows in _ListDevices while
                            // this loop keeps indexing that collection.
                            case "ActiveChannels":
                                RefreshDeviceChannels(sender);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True between the start of a row drag in Grid_MouseMove and a button release or
        /// ResetDragDrop.
        /// </summary>
        public bool IsDragging
        {
            get;
            set;
        }

        /// <summary>
        /// Depth-first search for the first descendant of type T. Each child is tested, then its
        /// whole subtree is searched before the next sibling. It returns default(T), which is null
        /// for these reference types, when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Removes any column sorting, then puts rows back in ChOrigIndex order.
        /// </summary>
        private void ResetOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(DiscoveredChannels.ItemsSource);

                if (dataView != null && dataView.SortDescriptions.Count > 0)
                {
                    dataView.SortDescriptions.Clear();
                    foreach (var column in DiscoveredChannels.Columns)
                    {
                        column.SortDirection = null;
                    }
                }
                // For each position i, the row whose ChOrigIndex is i is moved to i. Example:
                // [C(2), A(0), B(1)] becomes [A, C, B] at i = 0 and [A, B, C] at i = 1. This
                // assumes ChOrigIndex values are exactly 0..Count-1, as the renumbering loops
                // leave them. InsertChannel does not touch them, so dragged rows also return to
                // their place.
                int count = _ListDevices.Count();
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < count; j++)
                    {
                        if (_ListDevices[j].ChOrigIndex == i)
                        {
                            DevicesGridChItem item = _ListDevices[j];
                            _ListDevices.Remove(item);
                            item.ChNumber = item.ChOrigIndex + 1;
                            // ChNumber follows the restored position, undoing the numbering that
                            // InsertChannel applied after a drag.
                            _ListDevices.Insert(item.ChOrigIndex, item);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }

        /// <summary>
        /// Uses font weight to mark all rows of one device. Deselecting resets every row of the
        /// first removed cell's device to normal. Selecting makes the new device's rows bold only
        /// when it is the device under the last mouse-down, InitialSelectedRow. Otherwise they are
        /// normal.
        /// </summary>
        private void DiscoveredChannels_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (e.RemovedCells.Count() > 0)
                {
                    System.Windows.Controls.DataGridCellInfo cell = e.RemovedCells[0];
                    if (cell.Item != null && cell.Item is DevicesGridChItem)
                    {
                        WDevice device = ((DevicesGridChItem)cell.Item).Device;
                        if (device != null)
                        {
                            for (int j = 0; j < _ListDevices.Count; j++)
                            {
                                if (_ListDevices[j].Device == device)
                                {
                                    _ListDevices[j].TextFontWeight = System.Windows.FontWeights.Normal;
                                }
                            }
                        }
                    }
                }
                if (e.AddedCells.Count() > 0)
                {
                    System.Windows.Controls.DataGridCellInfo cell = e.AddedCells[0];
                    WDevice device = ((DevicesGridChItem)cell.Item).Device;
                    WDevice initialDevice = null;
                    // InitialSelectedRow is set in DownClickAction and cleared by Grid_MouseMove
                    // when the button is not pressed. Keyboard-driven selection therefore usually
                    // leaves rows normal.
                    if (InitialSelectedRow != null && InitialSelectedRow.Item != null)
                    {
                        initialDevice = ((DevicesGridChItem)InitialSelectedRow.Item).Device;
                    }

                    bool DeviceSelected = false;
                    if (device != null)
                    {
                        if (initialDevice != null && device == initialDevice)
                        {
                            DeviceSelected = true;
                        }

                        for (int j = 0; j < _ListDevices.Count; j++)
                        {
                            if (_ListDevices[j].Device == device)
                            {
                                if (DeviceSelected)
                                {
                                    _ListDevices[j].TextFontWeight = System.Windows.FontWeights.Bold;
                                }
                                else
                                {
                                    _ListDevices[j].TextFontWeight = System.Windows.FontWeights.Normal;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, false);
            }
        }

        /// <summary>
        /// Ends a drag from outside by clearing IsDragging and closing the main window's drag
        /// popup.
        /// </summary>
        public void ResetDragDrop()
        {
            IsDragging = false;
            if (mainWndRef != null)
                mainWndRef.popupDraggedDevice.IsOpen = false;
        }

        /// <summary>
        /// Drops DraggedItem at the selected row, which Grid_MouseMove keeps equal to the row under
        /// the pointer. The item is removed first, then inserted at the target's new index, so it
        /// lands just before the target. Example: [A, B, C, D] with A dropped on C becomes [B, C,
        /// D], then [B, A, C, D]. Dropping on itself or with no selection does nothing.
        /// </summary>
        public void InsertChannel()
        {
            DevicesGridChItem mouseOverItem = (DevicesGridChItem)DiscoveredChannels.SelectedItem;

            if (mouseOverItem != null && !ReferenceEquals(DraggedItem, mouseOverItem))
            {
                this._ListDevices.Remove(DraggedItem);

                int index = this._ListDevices.IndexOf(mouseOverItem);

                this._ListDevices.Insert(index, DraggedItem);

                //Update the Index from the insert to the end
                for (int j = 0; j < _ListDevices.Count; j++)
                {
                    _ListDevices[j].ChNumber = j + 1;
                }

                // Only ChNumber is renumbered. ChOrigIndex is kept, which lets ResetOrder_Click
                // undo the move.
                this.DiscoveredChannels.SelectedItem = this.DraggedItem;
            }
        }

        /// <summary>
        /// Pointer position at mouse-down, relative to this control, kept for the drag logic.
        /// </summary>
        public Point InitialDraggingPoint { get; set; }
        /// <summary>
        /// Row under the last mouse-down. A non-null value with a device is what lets
        /// Grid_MouseMove start a drag.
        /// </summary>
        public System.Windows.Controls.DataGridRow InitialSelectedRow { get; set; }
        /// <summary>
        /// Preview events arrive before the grid handles the click, so the pressed row is known
        /// before selection changes.
        /// </summary>
        private void DiscoveredChannels_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _downEvArgs = e;
            DownClickAction();
        }

        /// <summary>
        /// With the button up, any channel still marked clicked is reset. This covers releases that
        /// never reach UpClickAction, for example releases over a Button or outside the pressed
        /// row.
        /// </summary>
        private void DiscoveredChannels_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DiscoveredChannels_PreviewMouseMove(sender, e);
                }));
            }
            else
            {
                if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    try
                    {
                        if (_ClickItemRect != null)
                        {
                            PropertyDescriptor pd = TypeDescriptor.GetProperties(_ClickItemRect.InterfaceObject)[String.Format("Ch{0}_Clicked", _ClickItemRect.ChIndex + 1)];
                            if (pd != null)
                            {
                                pd.SetValue(_ClickItemRect.InterfaceObject, false);
                            }
                            _ClickItemRect = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Norberio.Common.Log.TraceException(ex);
                        ExceptionHandler.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Records the pressed row and marks its channel clicked. Rows in edit mode are ignored.
        /// The BeginInvoke re-post runs asynchronously, and it reads _downEvArgs when it runs.
        /// </summary>
        private void DownClickAction()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DownClickAction();
                }));
            }
            else
            {
                try
                {
                    if (_downEvArgs == null)
                    {
                        return;
                    }

                    DataGridRow currentRow = DiscoveredChannels.TryFindFromPoint<DataGridRow>(_downEvArgs.GetPosition(DiscoveredChannels));
                    if (currentRow == null || currentRow.IsEditing)
                        return;

                    // Both click fields are set before the sort check. When the grid is sorted,
                    // the up click still toggles selection, but no drag anchor is recorded.
                    _ClickItem = (DevicesGridChItem)currentRow.Item;
                    _ClickItemRect = _ClickItem;

                    // no click handling while the grid is sorted by another order than the first column ascending
                    if (DiscoveredChannels.Columns[0].SortDirection != ListSortDirection.Ascending)
                    {
                        foreach (DataGridColumn column in DiscoveredChannels.Columns)
                        {
                            if (column.SortDirection.HasValue)
                            {
                                return;
                            }
                        }
                    }

                    // Beyond this point the click counts as a possible drag start, which requires
                    // no sorting or the first column sorted ascending.
                    if (mainWndRef != null)
                    {
                        InitialSelectedRow = currentRow;
                        if (((DevicesGridChItem)currentRow.Item).Device == null) return; // pas de drag/drop pour les items à null (qui ne sont pas un device)
                        InitialDraggingPoint = _downEvArgs.GetPosition(this);
                    }

                    if (_ClickItem != null)
                    {
                        // The "Ch{n}_Clicked" name is one-based. ChIndex 0 writes "Ch1_Clicked".
                        // The interface then raises a change that sets the row's border in
                        // DeviceInterface_PropertyChanged.
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(_ClickItem.InterfaceObject)[String.Format("Ch{0}_Clicked", _ClickItem.ChIndex + 1)];
                        if (pd != null)
                        {
                            pd.SetValue(_ClickItem.InterfaceObject, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
            }
        }

        /// <summary>
        /// Returns the cells presenter inside a row, which is the visual that Grid_MouseMove
        /// renders into the drag image. grid is not used, and a null row gives null.
        /// </summary>
        private static DataGridCellsPresenter GetCellPresenter(DataGrid grid, DataGridRow row)
        {
            if (row == null)
                return null;

            DataGridCellsPresenter presenter = DevicesGrid.GetVisualChild<DataGridCellsPresenter>(row);

            return presenter;
        }

        /// <summary>
        /// Releases whose original source is exactly a Button, not a subclass, are ignored, so
        /// clicking a button inside a row does not toggle that row's selection.
        /// </summary>
        private void DiscoveredChannels_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
                if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.Button))
                    return;

            _upEvArgs = e;
            UpClickAction();
        }

        /// <summary>
        /// Toggles selection when the button is released over the same row that was pressed. With
        /// Shift held, the range back to the previous anchor gets the same value. Selection is
        /// written to the interface's "Ch{n}_Selected" property, and the interface's change event
        /// updates the rows.
        /// </summary>
        private void UpClickAction()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpClickAction();
                }));
            }
            else
            {
                try
                {
                    if (_upEvArgs == null)
                    {
                        return;
                    }
                    DataGridRow currentRow = DiscoveredChannels.TryFindFromPoint<DataGridRow>(_upEvArgs.GetPosition(DiscoveredChannels));

                    if (currentRow == null)
                        return;

                    if (_ClickItem == (DevicesGridChItem)currentRow.Item)
                    {
                        // The new state is the inverse of the clicked row's current Selected.
                        // Every row touched by a shift range receives this same value instead of
                        // each being flipped.
                        bool value = !(_ClickItem.Selected);

                        try
                        {
                            // Resets the clicked border before handling selection, so a completed
                            // click never leaves a channel marked clicked.
                            if (_ClickItemRect != null)
                            {
                                PropertyDescriptor pd = TypeDescriptor.GetProperties(_ClickItemRect.InterfaceObject)[String.Format("Ch{0}_Clicked", _ClickItemRect.ChIndex + 1)];
                                if (pd != null)
                                {
                                    pd.SetValue(_ClickItemRect.InterfaceObject, false);
                                }
                                _ClickItemRect = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Norberio.Common.Log.TraceException(ex);
                            ExceptionHandler.Break();
                        }

                        //Multi selects all rows between last selected and current selected if shift_key is pressed
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (_prec_rowselected != null)
                            {
                                // Indexes are container positions, so they follow the current
                                // displayed order, including sorting and drags.
                                int preIndex = DiscoveredChannels.ItemContainerGenerator.IndexFromContainer(_prec_rowselected);
                                int curIndex = DiscoveredChannels.ItemContainerGenerator.IndexFromContainer(currentRow);
                                if (preIndex != -1 && curIndex != -1)
                                {
                                    // The range excludes the current row, which is set after the
                                    // range, and includes the anchor. Example: anchor 5 and
                                    // current 2 set rows 3 to 5. Anchor 2 and current 5 set rows 2
                                    // to 4.
                                    if (curIndex < preIndex)
                                    {
                                        for (int i = curIndex + 1; i <= preIndex; i++)
                                        {
                                            try
                                            {
                                                DataGridRow actRow = (DataGridRow)DiscoveredChannels.ItemContainerGenerator.ContainerFromIndex(i);
                                                DevicesGridChItem actor = (DevicesGridChItem)actRow.Item;
                                                PropertyDescriptor behavior = TypeDescriptor.GetProperties(actor.InterfaceObject)["Connected"];
                                                bool connected = false;
                                                if (behavior != null)
                                                {
                                                    connected = (bool)behavior.GetValue(actor.InterfaceObject);
                                                }
                                                behavior = TypeDescriptor.GetProperties(actor.InterfaceObject)[String.Format("Ch{0}_Selected", actor.ChIndex + 1)];
                                                if (behavior != null)
                                                {
                                                    behavior.SetValue(actor.InterfaceObject, value);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Norberio.Common.Log.TraceException(ex);
                                                ExceptionHandler.Break();
                                            }
                                        }
                                    }
                                    else if (curIndex > preIndex)
                                    {
                                        for (int i = preIndex; i < curIndex; i++)
                                        {
                                            try
                                            {
                                                DataGridRow actRow = (DataGridRow)DiscoveredChannels.ItemContainerGenerator.ContainerFromIndex(i);
                                                DevicesGridChItem actor = (DevicesGridChItem)actRow.Item;
                                                PropertyDescriptor behavior = TypeDescriptor.GetProperties(actor.InterfaceObject)["Connected"];
                                                bool connected = false;
                                                if (behavior != null)
                                                {
                                                    connected = (bool)behavior.GetValue(actor.InterfaceObject);
                                                }

                                                behavior = TypeDescriptor.GetProperties(actor.InterfaceObject)[String.Format("Ch{0}_Selected", actor.ChIndex + 1)];
                                                if (behavior != null)
                                                {
                                                    behavior.SetValue(actor.InterfaceObject, value);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Norberio.Common.Log.TraceException(ex);
                                                ExceptionHandler.Break();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The clicked row itself always receives the new value, with or without
                        // Shift.
                        try
                        {
                            PropertyDescriptor behavior = TypeDescriptor.GetProperties(_ClickItem.InterfaceObject)["Connected"];
                            bool connected = false;
                            if (behavior != null)
                            {
                                connected = (bool)behavior.GetValue(_ClickItem.InterfaceObject);
                            }

                            behavior = TypeDescriptor.GetProperties(_ClickItem.InterfaceObject)[String.Format("Ch{0}_Selected", _ClickItem.ChIndex + 1)];
                            if (behavior != null)
                            {
                                behavior.SetValue(_ClickItem.InterfaceObject, value);
                            }
                        }
                        catch (Exception ex)
                        {
                            Norberio.Common.Log.TraceException(ex);
                            ExceptionHandler.Break();
                        }

                        // Only an exact DataGridRow becomes the anchor for the next shift-click.
                        if (currentRow.GetType() == typeof(DataGridRow))
                            _prec_rowselected = currentRow;
                    }
                }
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
            }
        }

        /// <summary>
        /// Opens the property view for the row's device unless the row is being edited or no main
        /// window is set.
        /// </summary>
        private void DiscoveredChannels_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataGridRow currentRow = (sender as DataGrid).TryFindFromPoint<DataGridRow>(e.GetPosition(DiscoveredChannels));
            if (currentRow != null)
            {
                bool test = currentRow.IsEditing;
                if (!test && mainWndRef != null)
                    mainWndRef.ShowDeviceProperties(((DevicesGridChItem)currentRow.Item).Device);
            }
        }

        // Drag Drop
        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A released button or a source that is a Thumb, such as a column-resize gripper or a
            // scrollbar thumb, cancels any drag state and the anchor row, so resizing or scrolling
            // never starts a drag.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed ||
                (e.OriginalSource != null && e.OriginalSource.GetType() == typeof(Thumb)))
            {
                IsDragging = false;
                InitialSelectedRow = null;
                return;
            }

            try
            {
                // Drag setup runs once, on the first move with the button down. Later moves skip
                // to the popup and hover-selection part.
                if (!IsDragging)
                {
                    if (InitialSelectedRow != null)
                    {
                        if (InitialSelectedRow.ActualWidth > 0 && InitialSelectedRow.ActualHeight > 0)
                        {
                            // The main window decides whether dragging is allowed at all. When it
                            // is not, the move is ignored completely.
                            if (this.mainWndRef.CanDragDevices)
                            {
                                IsDragging = true;

                                DraggedItem = (DevicesGridChItem)InitialSelectedRow.Item;

                                // The device list starts with the pressed row's device and is
                                // handed to the main window's DraggedDevice. The loop below adds
                                // the other devices found on rows of the same connection.
                                List<WDevice> devices = new List<WDevice>();
                                devices.Add(((DevicesGridChItem)InitialSelectedRow.Item).Device);

                                mainWndRef.DraggedDeviceItem = new MainWindow.DraggedDevice(devices, this);

                                mainWndRef.StackDraggedPopup.Children.Clear();

                                Dictionary<WDevice, object> devicedict = new Dictionary<WDevice, object>();

                                // Every visible row sharing the pressed row's IDDevice, meaning
                                // the same connection key from AddDevice, is rendered into the
                                // popup, so all channels of that connection appear in the drag
                                // image. Rows without a generated container or with zero size are
                                // skipped.
                                for (int j = 0; j < DiscoveredChannels.Items.Count; j++)
                                {
                                    DataGridRow row = (DataGridRow)(DiscoveredChannels.ItemContainerGenerator.ContainerFromIndex(j));

                                    if (row != null)
                                    {
                                        if (row.ActualHeight > 0 && row.ActualWidth > 0)
                                        {
                                            string deviceID = ((DevicesGridChItem)row.Item).IDDevice;

                                            if (deviceID == ((DevicesGridChItem)InitialSelectedRow.Item).IDDevice)
                                            {
                                                // Image width is limited to the drag area minus 10
                                                // and never below 0. Example: a 600-wide row with
                                                // GridDrag 400 wide is drawn 390 wide.
                                                int width = (int)row.ActualWidth;

                                                if (mainWndRef != null)
                                                {
                                                    if (width > mainWndRef.GridDrag.ActualWidth - 10)
                                                    {
                                                        width = (int)mainWndRef.GridDrag.ActualWidth - 10;
                                                    }

                                                    if (width < 0)
                                                        width = 0;
                                                }

                                                // Renders at 96 DPI, so device-independent units map
                                                // one-to-one to bitmap pixels.
                                                RenderTargetBitmap bmp = new RenderTargetBitmap(width, (int)row.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default);
                                                DataGridCellsPresenter presenter = GetCellPresenter(DiscoveredChannels, row);
                                                bmp.Render(presenter);
                                                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                                                image.Source = bmp;
                                                mainWndRef.StackDraggedPopup.Children.Add(image);

                                                // devicedict keeps each device from being added more
                                                // than once by this loop.
                                                if(!devicedict.ContainsKey(((DevicesGridChItem)row.Item).Device))
                                                {
                                                    devices.Add(((DevicesGridChItem)row.Item).Device);
                                                    devicedict.Add(((DevicesGridChItem)row.Item).Device, null);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
                IsDragging = false;
                return;
            }

            // Reached on every move with the button down, whether or not a drag just started.
            if (mainWndRef != null)
            {
                if (!mainWndRef.popupDraggedDevice.IsOpen)
                {
                    // The first time the popup is not open, the grid is made read-only and any
                    // sorting is removed. InsertChannel's position-based move needs the unsorted
                    // order.
                    DiscoveredChannels.IsReadOnly = true;
                    mainWndRef.popupDraggedDevice.AllowDrag = true;

                    System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(DiscoveredChannels.ItemsSource);

                    if (dataView != null && dataView.SortDescriptions.Count > 0)
                    {
                        dataView.SortDescriptions.Clear();
                        foreach (var column in DiscoveredChannels.Columns)
                        {
                            column.SortDirection = null;
                        }
                    }
                }

                // Select row on Mouse move
                System.Windows.Point p = e.GetPosition(DiscoveredChannels);
                // Selecting the hovered row makes SelectedItem the drop target used by
                // InsertChannel.
                DataGridRow row = DiscoveredChannels.TryFindFromPoint<DataGridRow>(p);
                if (row != null)
                    DiscoveredChannels.SelectedItem = row.Item;
            }
        }

        /// <summary>
        /// Shows the plugin's context menu for the clicked device, anchored to the row. Rows being
        /// edited, rows without a device and models without a plugin get no menu.
        /// </summary>
        private void DiscoveredChannels_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataGridRow currentRow = (sender as DataGrid).TryFindFromPoint<DataGridRow>(e.GetPosition(DiscoveredChannels));
            if (currentRow == null || currentRow.IsEditing)
                return;

            DevicesGridChItem currentItem = (DevicesGridChItem)currentRow.Item;
            if (currentItem == null || currentItem.Device == null)
                return;
            dynamic client = PluginMgr.GetDevice(currentItem.Device.DeviceModel);
            if (client == null)
                return;
            ContextMenu ctxtMenu = client.GetContextMenu((UserControl)currentItem.InterfaceObject);
            ctxtMenu.PlacementTarget = currentRow;
            ctxtMenu.IsOpen = true;
        }

        /// <summary>
        /// Shows or hides every column whose header text equals the menu item's Tag, following the
        /// item's checked state. Columns with non-string headers never match.
        /// </summary>
        private void VisColumn_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            string str = (string)mi.Tag;

            for (int i = 0; i < DiscoveredChannels.Columns.Count; i++)
            {
                if ((string)DiscoveredChannels.Columns[i].Header == str)
                {
                    if (mi.IsChecked)
                    {
                        DiscoveredChannels.Columns[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        DiscoveredChannels.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct devices of all selected rows, in first-appearance order, so a
        /// device with several selected channels appears once. An empty list means nothing is
        /// selected. null is returned only if the outer try fails.
        /// </summary>
        public List<WDevice> GetSelectedDevices()
        {
            try
            {
                List<WDevice> SelectedDevices = new List<WDevice>();

                for (int j = 0; j < _ListDevices.Count; j++)
                {
                    try
                    {
                        if (_ListDevices[j].Selected)
                        {
                            if (_ListDevices[j].Device != null)
                            {
                                if (SelectedDevices.IndexOf(_ListDevices[j].Device) == -1)
                                {
                                    SelectedDevices.Add(_ListDevices[j].Device);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Norberio.Common.Log.TraceException(ex);
                        ExceptionHandler.Break();
                    }
                }

                return SelectedDevices;
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }

            return null;
        }

        /// <summary>
        /// Returns true when any existing interface reports a WDevice with the same Serial.Value as
        /// Device. A null Device gives false. Each interface is asked only once even when it backs
        /// several channel rows. Failures on a row are logged and that row is skipped.
        /// </summary>
        private bool IsIsList(WDevice Device)
        {
            if (Device == null)
                return false;

            try
            {
                Dictionary<object, object> _ISList = new Dictionary<object, object>();
               
                for (int j = 0; j < _ListDevices.Count; j++)
                {
                    DevicesGridChItem currentItem = _ListDevices[j];
                    if (currentItem != null)
                    {
                        try
                        {
                            UserControl iw = (UserControl)currentItem.InterfaceObject;
                            if (iw != null)
                            {
                                if (!_ISList.ContainsKey(iw))
                                {
                                    _ISList.Add(iw, null);

                                    dynamic client = PluginMgr.GetDevice(currentItem.Device.DeviceModel);
                                    if(client != null)
                                    {
                                        // The serial is taken from the plugin for the interface,
                                        // not from the row's Device, so it reflects what the
                                        // interface currently holds.
                                        WDevice wd = client.GetDevice(iw);
                                        if (wd.Serial.Value == Device.Serial.Value)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Norberio.Common.Log.TraceException(ex);
                            ExceptionHandler.Break();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }

            return false;
        }

        /// <summary>
        /// True as soon as one distinct interface reports its "Connected" property as true.
        /// Interfaces without that property, or whose model has no plugin, count as not connected.
        /// </summary>
        public bool DevicesConnected()
        {
            ObservableCollection<DevicesGridChItem> locker = _ListDevices;

            try
            {
                Dictionary<object, object> _ISList = new Dictionary<object, object>();

                // Locking the collection object serializes this method with ConnectAll and
                // RemoveDeviceAfterDrop, which lock the same object. It does not block changes
                // made elsewhere without the lock.
                lock (locker)
                {
                    for (int j = 0; j < _ListDevices.Count; j++)
                    {
                        DevicesGridChItem currentItem = _ListDevices[j];
                        if (currentItem != null)
                        {
                            try
                            {
                                UserControl iw = (UserControl)currentItem.InterfaceObject;
                                if (iw != null && !_ISList.ContainsKey(iw))
                                {
                                    _ISList.Add(iw, null);

                                    dynamic client = PluginMgr.GetDevice(currentItem.Device.DeviceModel);

                                    if (client != null)
                                    {
                                        PropertyDescriptor pd = TypeDescriptor.GetProperties(iw)["Connected"];
                                        if (pd != null)
                                        {
                                            bool bConnected = (bool)pd.GetValue(iw);

                                            if (bConnected)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Norberio.Common.Log.TraceException(ex);
                                ExceptionHandler.Break();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Brings every distinct interface toward the requested state. A disconnected one is
        /// connected when Connect is true, a connected one is disconnected when Connect is false,
        /// and one already connected gets its "TestConnection" property set when Connect is true.
        /// FromUser is passed through to the plugin.
        /// </summary>
        public void ConnectAll(bool Connect, bool FromUser = false)
        {
            ObservableCollection<DevicesGridChItem> locker = _ListDevices;

            try
            {
                Dictionary<object, object> _ISList = new Dictionary<object, object>();

                // Calls made while a previous pass is still running are dropped instead of queued.
                if (IsConnecting)
                {
                    return;
                }

                IsConnecting = true;

                lock (locker)
                {
                    // _ISList ensures each interface is handled once, even though a multi-channel
                    // device has several rows sharing it.
                    for (int j = 0; j < _ListDevices.Count; j++)
                    {
                        DevicesGridChItem currentItem = _ListDevices[j];
                        if (currentItem != null)
                        {
                            try
                            {
                                UserControl iw = (UserControl)currentItem.InterfaceObject;
                                if (iw != null)
                                {
                                    if (!_ISList.ContainsKey(iw))
                                    {
                                        _ISList.Add(iw, null);

                                        dynamic client = PluginMgr.GetDevice(currentItem.Device.DeviceModel);

                                        if (client != null)
                                        {
                                            PropertyDescriptor pd = TypeDescriptor.GetProperties(iw)["Connected"];
                                            if (pd != null)
                                            {
                                                bool bConnected = (bool)pd.GetValue(iw);

                                                if (bConnected == false && Connect != false)
                                                {
                                                    ((dynamic)client).Connect(iw, false, FromUser);
                                                    // A 10 ms pause after each connect or disconnect
                                                    // spaces out the plugin calls. With n interfaces to
                                                    // change, the pass takes at least n × 10 ms on the
                                                    // calling thread.
                                                    System.Threading.Thread.Sleep(10);
                                                }
                                                else if (bConnected != false && Connect == false)
                                                {
                                                    ((dynamic)client).Disconnect(iw, FromUser);
                                                    System.Threading.Thread.Sleep(10);
                                                }
                                                else if(bConnected != false)
                                                {
                                                    if(Connect)
                                                    {
                                                        pd = TypeDescriptor.GetProperties(iw)["TestConnection"];

                                                        if(pd!=null)
                                                        {
                                                            pd.SetValue(iw, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Norberio.Common.Log.TraceException(ex);
                                ExceptionHandler.Break();
                            }
                        }
                    }

                    // Cleared inside the lock after the loop. The catch clears it too, so an
                    // exception outside the per-row handler does not leave the guard stuck.
                    IsConnecting = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                IsConnecting = false;
            }
        }

        //call when deviceLink is Drag n' droped, to remove channel from ListDevices
        public void RemoveDeviceAfterDrop(WDevice Device)
        {
            // Removes all rows of a device that was dragged away. It first clears each channel's
            // selection, then disconnects each distinct connected interface, drops its
            // DevicesSaved entry, unhooks the rows' EthChanged handlers and deletes the rows. At
            // the end the remaining rows are renumbered.
            ObservableCollection<DevicesGridChItem> locker = _ListDevices;

            try
            {
                if (_ListDevices != null)
                {
                    lock (locker)
                    {
                        Dictionary<object, object> _ISList = new Dictionary<object, object>();

                        // Both passes run from the end, so RemoveAt in the second pass never
                        // shifts rows that are still to be visited.
                        for (int j = _ListDevices.Count - 1; j >= 0; j--)
                        {
                            if (_ListDevices[j].Device == Device)
                            {
                                DevicesGridChItem currentItem = _ListDevices[j];
                                if (currentItem != null)
                                {
                                    try
                                    {
                                        // Selection is cleared through the interface, one-based as
                                        // usual: ChIndex 1 writes "Ch2_Selected".
                                        PropertyDescriptor pd = TypeDescriptor.GetProperties(currentItem.InterfaceObject)[String.Format("Ch{0}_Selected", currentItem.ChIndex + 1)];
                                        if (pd != null)
                                        {
                                            pd.SetValue(currentItem.InterfaceObject, false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Norberio.Common.Log.TraceException(ex);
                                        ExceptionHandler.Break();
                                    }
                                }
                            }
                        }

                        for (int j = _ListDevices.Count - 1; j >= 0; j--)
                        {
                            if (_ListDevices[j].Device == Device)
                            {
                                DevicesGridChItem currentItem = _ListDevices[j];
                                if (currentItem != null)
                                {
                                    try
                                    {
                                        UserControl iw = (UserControl)currentItem.InterfaceObject;
                                        if (iw != null)
                                        {
                                            // Disconnect and DevicesSaved cleanup happen once per
                                            // interface. Further rows of the same interface only
                                            // get their handler removed and are deleted.
                                            if (!_ISList.ContainsKey(iw))
                                            {
                                                _ISList.Add(iw, null);

                                                dynamic client = PluginMgr.GetDevice(currentItem.Device.DeviceModel);

                                                if (client != null)
                                                {
                                                    PropertyDescriptor pd = TypeDescriptor.GetProperties(iw)["Connected"];
                                                    if (pd != null)
                                                    {
                                                        bool bConnected = (bool)pd.GetValue(iw);

                                                        if (bConnected != false)
                                                        {
                                                            //disable window closing event when dragging device
                                                            pd = TypeDescriptor.GetProperties(iw)["ClosePort"];
                                                            // ClosePort is set before Disconnect so the
                                                            // interface knows the port is being closed as part
                                                            // of the drag, per the comment above.
                                                            if (pd != null)
                                                            {
                                                                pd.SetValue(iw, true);
                                                            }

                                                            ((dynamic)client).Disconnect(iw, true);
                                                        }
                                                    }
                                                }

                                                //clear ref in devicessaved
                                                WDevice oldWDevice = null;
                                                // The key is only found inside the foreach and
                                                // removed after it, because removing during the
                                                // enumeration would make the next MoveNext throw.
                                                foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> deviceDict in DevicesSaved)
                                                {
                                                    if (deviceDict.Value["MainList"][0] == iw)
                                                    {
                                                        oldWDevice = deviceDict.Key;
                                                        break;
                                                    }
                                                }
                                                if (oldWDevice != null)
                                                {
                                                    DevicesSaved.Remove(oldWDevice);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Norberio.Common.Log.TraceException(ex);
                                        ExceptionHandler.Break();
                                    }

                                    //remove events handlers!!
                                    if (currentItem.HasEvent())
                                    {
                                        // -= with a new delegate works because delegates compare
                                        // equal by target and method, so the handler added in
                                        // AddDevice is removed.
                                        currentItem.EthChanged -= new EventHandler(DevicesGrid_EthChanged);
                                    }
                                }

                                //delete item from the list
                                _ListDevices.RemoveAt(j);
                            }
                        }

                        //Update the Index from the insert to the end
                        for (int j = 0; j < _ListDevices.Count; j++)
                        {
                            // Only ChNumber and ChOrigIndex are recomputed here. IDNumber and the
                            // interfaces' "IDDev" values keep the numbers from the last full
                            // renumbering.
                            _ListDevices[j].ChNumber = j + 1;
                            _ListDevices[j].ChOrigIndex = j;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Context-menu action that asks the main window to shift its selected devices, passing
        /// true.
        /// </summary>
        private void RowContMenuProp_Click(object sender, RoutedEventArgs e)
        {
            if (mainWndRef != null)
            {
                mainWndRef.ShiftSelectedDevices(true);
            }
        }

        /// <summary>
        /// Clears an alarm from its button. The "Alarm" descriptor is looked up on the type of the
        /// object in the button's Tag. false is then written to the interface of the row last
        /// pressed, _ClickItem, which the mouse-up path never clears. A missing descriptor or no
        /// pressed row throws, and the exception is logged.
        /// </summary>
        private void _btnAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btnAlarm = (Button)sender;

                PropertyDescriptor pd = TypeDescriptor.GetProperties(btnAlarm.Tag)["Alarm"];

                bool alarm = false;

                pd.SetValue(_ClickItem.InterfaceObject, alarm);
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }
        #endregion
    }
}
