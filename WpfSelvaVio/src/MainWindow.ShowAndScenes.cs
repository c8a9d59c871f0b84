/*
 * Loads a saved show from an XML file, rebuilds the tab scenes and the monitored devices, manages
 * adding and removing scene tabs, and runs the deferred shutdown of the main window.
 * LoadShowSettings does all of its work on the UI dispatcher. Tabs are rebuilt through AddScene.
 * Devices are created through DevicesManager in a set order, then the device numbers stored in the
 * file are linked to their saved position records in _DevicePosMap. Scenes live in two places, the
 * view model's scene list and the TabItems of m_MainTab, and AddScene and DeleteScene keep the two
 * in step. Closing runs in two passes, guarded by the _mainWndClosing flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SeldeVo;
using Norberio.Common;
using Norberio.Physical;
using Norberio.RemoteControl;
using Wpf_SelvaVio.Devices;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Data;
using System.Windows.Threading;
using System.Windows.Resources;
using System.IO;
using Wpf_SelvaVio.Intermodulation;
using System.IO.Packaging;
using Wpf_SelvaVio.WalkTest;
using System.Diagnostics;
using System.Windows.Interop;
using Wpf_SelvaVio.ViewModels;
using Splat;
using ReactiveUI;
using MessageBox = System.Windows.MessageBox;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ReactiveWindow<MainWindowViewModel>, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true when the file was read and parsed without an unhandled exception, even if
        /// its format is not "1" and nothing was loaded. Dispatcher.Invoke is synchronous, so ret
        /// has been set by the delegate before the method returns it.
        /// </summary>
        private bool LoadShowSettings(string filepath)
        {
            bool ret = false;

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                // Collects a numbered report of devices that loaded with a MAC error. It is shown
                // as a warning in the finally block once loading ends.
                var inactiveburstDevices = new StringBuilder();
                bool inactiveFound = false;
                var inactiveBurstDeviceCount = 0;

                _splashWindow.AddLoadingActivity("Loading show file...");
                try
                {
                    SetTitleText("");

                    // Both device maps are emptied before parsing, so a failed load leaves them
                    // empty or only partly refilled rather than holding the previous show.
                    _DeviceMap.Clear();
                    _DevicePosMap.Clear();

                    Dictionary<int, WDevice> MasterDeviceMap = new Dictionary<int, WDevice>();
                    XDocument showDoc;
                    // The file is opened read-only with FileShare.Read, so other readers of the
                    // same show file are not blocked. The reader is disposed as soon as the
                    // XDocument is built.
                    using (var showReader = new StreamReader(new FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)))
                    {
                        showDoc = XDocument.Load(showReader);
                    }
                    XElement showFile = showDoc.Element("ShowFile");
                    // A missing Format attribute makes .Value throw a NullReferenceException,
                    // which is caught by the outer catch and reported as an error loading the show
                    // file. Any other format value skips all loading but still returns true.
                    if (showFile != null && showFile.Attribute("Format").Value == "1")
                    {
                        SetTitleText(filepath);
                        Debug.WriteLine($"[MainWindow] Loading show file: {filepath}");

                        XElement tabList = showFile.Element("TabList");
                        if (tabList != null)
                        {
                            // Existing tabs are removed here only when a TabList element is
                            // present. Without one, the tabs of the previous show stay.
                            m_MainTab.Items.Clear();

                            IEnumerable<XElement> tabItemListFromDoc = tabList.Elements("TabItem");
                            if (tabItemListFromDoc != null)
                            {
                                foreach (XElement TabItemElement in tabItemListFromDoc)
                                {
                                    int TabItemIndex = -1;
                                    string TabItemName = "";
                                    bool TabItemAllowResize = false;
                                    int TabItemResizeWidth = -1;
                                    int TabItemResizeHeight = -1;
                                    int TabItemStepSize = 4;
                                    // These defaults apply to any attribute the TabItem element
                                    // leaves out. For example, a tab with no StepSize attribute
                                    // gets a step of 4.
                                    System.Windows.Media.Color color = DEFAULT_SCENE_COLOR;

                                    IEnumerable<XAttribute> tabItemAttrList = TabItemElement.Attributes();
                                    if (tabItemAttrList != null)
                                    {
                                        foreach (XAttribute TabItemAttr in tabItemAttrList)
                                        {
                                            // Each attribute is parsed in its own try, so one bad
                                            // value, such as StepSize="abc", is logged and only
                                            // that field keeps its default; the other attributes
                                            // of the tab are still read.
                                            try
                                            {
                                                switch (TabItemAttr.Name.LocalName)
                                                {
                                                    case "TabItemIndex":
                                                        TabItemIndex = int.Parse(TabItemAttr.Value);
                                                        break;
                                                    case "TabItemName":
                                                        TabItemName = TabItemAttr.Value;
                                                        break;
                                                    case "Color":
                                                        // An empty Color attribute keeps
                                                        // DEFAULT_SCENE_COLOR. A string that ColorConverter
                                                        // rejects is logged by the inner catch and also
                                                        // keeps the default.
                                                        if (string.IsNullOrEmpty(TabItemAttr.Value))
                                                        {
                                                            break;
                                                        }

                                                        try
                                                        {
                                                            color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(TabItemAttr.Value);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.WriteStringToLog(ex, "LoadShowSettings");
                                                        }

                                                        break;
                                                    case "StepSize":
                                                        TabItemStepSize = int.Parse(TabItemAttr.Value);
                                                        break;
                                                    case "TabItemAllowResize":
                                                        // Any positive integer turns resizing on. "0" or a
                                                        // negative value turns it off, and a non-integer
                                                        // throws into the per-attribute catch.
                                                        TabItemAllowResize = int.Parse(TabItemAttr.Value) > 0;
                                                        break;
                                                    case "TabItemResizeWidth":
                                                        TabItemResizeWidth = int.Parse(TabItemAttr.Value);
                                                        break;
                                                    case "TabItemResizeHeight":
                                                        TabItemResizeHeight = int.Parse(TabItemAttr.Value);
                                                        break;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteStringToLog(ex, "LoadShowSettings");
                                                Norberio.Common.Log.TraceException(ex, "");
                                                ExceptionHandler.Break();
                                            }
                                        }
                                    }

                                    // TabItemIndex only decides whether the tab is created at all.
                                    // Tabs are added in document order, not sorted by this value,
                                    // so elements with indexes 3 and then 1 become the first and
                                    // second tabs.
                                    if (TabItemIndex != -1)
                                    {
                                        AddScene(TabItemName, TabItemAllowResize, TabItemResizeWidth, TabItemResizeHeight, color, TabItemStepSize);
                                    }
                                }
                            }

                            // select tab
                            XElement tabItemSelFromDoc = tabList.Element("TabSelIndex");
                            if (tabItemSelFromDoc != null)
                            {
                                int TabSelIndex = -1;

                                IEnumerable<XAttribute> listTabSelAttr = tabItemSelFromDoc.Attributes();
                                if (listTabSelAttr != null)
                                {
                                    foreach (XAttribute TabSelAttr in listTabSelAttr)
                                    {
                                        try
                                        {
                                            if (TabSelAttr.Name.LocalName == "TabSelIndex")
                                            {
                                                TabSelIndex = int.Parse(TabSelAttr.Value);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteStringToLog(ex, "LoadShowSettings");
                                            Norberio.Common.Log.TraceException(ex, "");
                                            ExceptionHandler.Break();
                                        }
                                    }
                                }

                                // Only the upper bound is checked. A TabSelIndex that is missing
                                // or fails to parse stays -1 and is assigned as-is.
                                if (TabSelIndex < m_MainTab.Items.Count)
                                {
                                    m_MainTab.SelectedIndex = TabSelIndex;
                                }
                            }
                        }

                        XElement DeviceList = showFile.Element("DeviceList");
                        // use a list to ensure that the devices are loaded in a fixed order.
                        List<Tuple<WDevice.Device, XElement, object, int, bool>> DeviceActionList = new List<Tuple<WDevice.Device, XElement, object, int, bool>>();
                        if (DeviceList != null)
                        {
                            IEnumerable<XElement> deviceCategoryList = DeviceList.Elements("Category");
                            if (deviceCategoryList != null)
                            {
                                // The header is appended as soon as any Category exists, but the
                                // text is shown only when inactiveFound is set.
                                inactiveburstDevices.AppendLine("Show file loading errors (missing MAC):");
                                inactiveburstDevices.AppendLine();
                                foreach (XElement DeviceCategory in deviceCategoryList)
                                {
                                    IEnumerable<XElement> deviceList = DeviceCategory.Elements("Device");
                                    if (deviceList != null)
                                    {
                                        foreach (XElement DeviceElement in deviceList)
                                        {
                                            object thedevice = null;
                                            int devicenum = -1;
                                            // The model starts as 0 and the plugin as null. A
                                            // Device element with no valid DeviceModel attribute,
                                            // or with a model for which PluginMgr returns no
                                            // plugin, is skipped at the null check below.
                                            WDevice.Device ModelIndex = 0;

                                            IEnumerable<XAttribute> deviceAttrList = DeviceElement.Attributes();
                                            bool isSlave = false;
                                            if (deviceAttrList != null)
                                            {
                                                foreach (XAttribute DeviceAttr in deviceAttrList)
                                                {
                                                    try
                                                    {
                                                        switch (DeviceAttr.Name.LocalName)
                                                        {
                                                            case "DeviceModel":
                                                                ModelIndex = (WDevice.Device)int.Parse(DeviceAttr.Value);
                                                                thedevice = PluginMgr.GetDevice(ModelIndex);
                                                                break;
                                                            case "DeviceNum":
                                                                // DeviceNum keys MasterDeviceMap and links the
                                                                // device to its DevicePos entry further down. An
                                                                // element without a DeviceNum keeps -1 and is never
                                                                // linked to positions.
                                                                devicenum = int.Parse((string)DeviceAttr.Value);
                                                                break;
                                                            case "IsChild":
                                                                isSlave = bool.Parse(DeviceAttr.Value);
                                                                break;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.WriteStringToLog(ex, "LoadShowSettings");
                                                        Norberio.Common.Log.TraceException(ex, "");
                                                        ExceptionHandler.Break();
                                                    }
                                                }
                                            }

                                            if (thedevice != null)
                                            {
                                                DeviceActionList.Add(new Tuple<WDevice.Device, XElement, object, int, bool>(ModelIndex, DeviceElement, thedevice, devicenum, isSlave));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // OrderBy is a stable sort with key -1 for MRK9x0 and MGP10 and 0 for
                        // every other model, so those two models are created first and all other
                        // devices keep their file order. For example, [A, MRK9x0, B] becomes
                        // [MRK9x0, A, B].
                        var sortedDeviceActionList = DeviceActionList.OrderBy(x => { WDevice.Device model = x.Item1; if (model == WDevice.Device.MRK9x0 || model == WDevice.Device.MGP10) return -1; else return 0; });
                        DevicesManager.Instance.ClearSlaveMonitoredDevice();

                        // Add the loaded devices to our monitored devices list
                        Splat.Locator.Current.GetService<IShowManager>().IsShowLoaded = true;
                        foreach (var deviceActionTuple in sortedDeviceActionList)
                        {
                            UserControl userControl = null;
                            // AddSavedDevice receives the model, the saved XML element and the
                            // IsChild flag. A null control means the device is left out of
                            // MasterDeviceMap and gets no positions.
                            userControl = DevicesManager.Instance.AddSavedDevice(deviceActionTuple.Item1, deviceActionTuple.Item2, deviceActionTuple.Item5);
                            if (userControl != null)
                            {
                                var device = userControl as IDeviceControl;
                                if (device != null)
                                {
                                    // A device whose managed status is MacError is listed in the
                                    // warning report, numbered from 1, and is not registered in
                                    // MasterDeviceMap. Any DevicePos entries that refer to its
                                    // number are therefore ignored.
                                    if (device.ManagedDevice?.Status == ManagedDeviceStatus.MacError) 
                                    {
                                        inactiveFound = true;
                                        inactiveBurstDeviceCount++;
                                        inactiveburstDevices.AppendLine($"{inactiveBurstDeviceCount}. {device.ManagedDevice.Model}: {device.ManagedDevice.LinkName}");
                                        continue;
                                    }
                                }

                                // When two devices share a DeviceNum, the first one created keeps
                                // the entry. The plugin is called through dynamic, so a plugin
                                // type that has no GetDevice(UserControl) method fails only at run
                                // time and aborts the whole load in the outer catch.
                                if (deviceActionTuple.Item4 != -1 && !MasterDeviceMap.ContainsKey(deviceActionTuple.Item4))
                                {
                                    MasterDeviceMap.Add(deviceActionTuple.Item4, ((dynamic)deviceActionTuple.Item3).GetDevice(userControl));
                                }
                            }
                        }

                        XElement devicePosList = showFile.Element("DevicePositionList");
                        if (devicePosList != null)
                        {
                            IEnumerable<XElement> deviceDevicePos = devicePosList.Elements("DevicePos");
                            if (deviceDevicePos != null)
                            {
                                foreach (XElement DeviceDevicePos in deviceDevicePos)
                                {
                                    int devicePosID = -1;

                                    IEnumerable<XAttribute> DeviceDevicePosAttr = DeviceDevicePos.Attributes();
                                    if (DeviceDevicePosAttr != null)
                                    {
                                        foreach (XAttribute DeviceAttr in DeviceDevicePosAttr)
                                        {
                                            try
                                            {
                                                if (DeviceAttr.Name.LocalName == "DevicePosNum")
                                                {
                                                    devicePosID = int.Parse(DeviceAttr.Value);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteStringToLog(ex, "LoadShowSettings");
                                                Norberio.Common.Log.TraceException(ex, "");
                                                ExceptionHandler.Break();
                                            }
                                        }
                                    }

                                    // Position records are kept only for device numbers that were
                                    // registered above and that map to a non-null WDevice. All
                                    // others are passed over without any message.
                                    if (devicePosID != -1)
                                    {
                                        WDevice dev = null;
                                        if (MasterDeviceMap.ContainsKey(devicePosID))
                                        {
                                            dev = MasterDeviceMap[devicePosID];
                                            if (dev != null)
                                            {
                                                IEnumerable<XElement> deviceDevicePosIDList = DeviceDevicePos.Elements("DevicePosID");
                                                if (deviceDevicePosIDList != null)
                                                {
                                                    foreach (XElement DeviceDevicePosIDElem in deviceDevicePosIDList)
                                                    {
                                                        int devicePositionID = -1;
                                                        List<string> devicePositionDetails = new List<string>();
                                                        Dictionary<int, List<string>> devicePositionMap = null;

                                                        // Every device gets one inner map, from DevicePosID
                                                        // to a list of details. It is created the first time
                                                        // the device is seen and reused for later
                                                        // DevicePosID elements.
                                                        if (_DevicePosMap.ContainsKey(dev))
                                                        {
                                                            devicePositionMap = _DevicePosMap[dev];
                                                        }
                                                        else
                                                        {
                                                            devicePositionMap = new Dictionary<int, List<string>>();
                                                            _DevicePosMap.Add(dev, devicePositionMap);
                                                        }

                                                        DeviceDevicePosAttr = DeviceDevicePosIDElem.Attributes();
                                                        if (DeviceDevicePosAttr != null)
                                                        {
                                                            foreach (XAttribute DeviceAttr in DeviceDevicePosAttr)
                                                            {
                                                                try
                                                                {
                                                                    switch (DeviceAttr.Name.LocalName)
                                                                    {
                                                                        case "DevicePosID":
                                                                            devicePositionID = int.Parse(DeviceAttr.Value);
                                                                            // The details list is put into the map by reference
                                                                            // as soon as the ID is read, so attributes that come
                                                                            // after DevicePosID still reach the stored list. If
                                                                            // the ID already exists, the earlier list stays and
                                                                            // this element's details are dropped. If there is no
                                                                            // DevicePosID attribute, the list is never stored.
                                                                            if (!devicePositionMap.ContainsKey(devicePositionID))
                                                                                devicePositionMap.Add(devicePositionID, devicePositionDetails);
                                                                            break;

                                                                        case "DevicePosIndex":
                                                                            int posIndex = int.Parse(DeviceAttr.Value);
                                                                            // Details are stored as "name-value" strings. For
                                                                            // example, DevicePosIndex="2" is stored as
                                                                            // "DevicePosIndex-2". The index must parse as an
                                                                            // integer, otherwise the catch skips it, while X, Y,
                                                                            // Width and Height are stored without any check.
                                                                            devicePositionDetails.Add(DeviceAttr.Name + "-" + DeviceAttr.Value);
                                                                            break;

                                                                        case "DevicePosX":
                                                                            string x = DeviceAttr.Value;
                                                                            devicePositionDetails.Add(DeviceAttr.Name + "-" + DeviceAttr.Value);
                                                                            break;

                                                                        case "DevicePosY":
                                                                            string y = DeviceAttr.Value;
                                                                            devicePositionDetails.Add(DeviceAttr.Name + "-" + DeviceAttr.Value);
                                                                            break;

                                                                        case "DevicePosWidth":
                                                                            string w = DeviceAttr.Value;
                                                                            devicePositionDetails.Add(DeviceAttr.Name + "-" + DeviceAttr.Value);
                                                                            break;

                                                                        case "DevicePosHeight":
                                                                            string h = DeviceAttr.Value;
                                                                            devicePositionDetails.Add(DeviceAttr.Name + "-" + DeviceAttr.Value);
                                                                            break;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "LoadShowSettings");
                                                                    Norberio.Common.Log.TraceException(ex, "");
                                                                    ExceptionHandler.Break();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    ret = true;
                }
                catch (Exception ex)
                {
                    // Any unhandled failure marks the show as not loaded and shows the exception
                    // text in an error box. ret stays false.
                    Splat.Locator.Current.GetService<IShowManager>().IsShowLoaded = false;
                    string strMessage = "Error loading show file.\n\n";
                    strMessage += ex.Message;
                    Log.WriteStringToLog(ex, "LoadShowSettings");
                    MyMessageBox.Show(this, strMessage, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // The MAC-error warning is shown even if loading failed partway, and it lists
                    // every device counted before the failure.
                    if (inactiveFound)
                    {
                        MyMessageBox.Show(this, inactiveburstDevices.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    // resume discovery
                    Debug.WriteLine($"[MainWindow] Finished loading show file: {filepath}");
                    // Discovery is restarted with the argument 6000 whether the load succeeded or
                    // not.
                    StartDiscovery(6000);
                }
            }));

            return ret;
        }

        //获取Network的固定IP端口
        private Dictionary<string, object> GetFixedPort()
        {
            // Builds a set of the physical connection keys used by the devices in _DeviceMap. The
            // dictionary is used only as a set, so each value is null and each key is added once.
            // The method returns null if the outer loop itself throws, so callers must allow for a
            // null result.
            try
            {
                Dictionary<string, object> listPort = new Dictionary<string, object>();
                foreach (var item in _DeviceMap)
                {
                    if (item.Key != null)
                    {
                        // A device whose connection lookup throws is logged and skipped, and the
                        // remaining devices are still checked.
                        try
                        {
                            ConnectionData conn = WDevice.GetIConnection(item.Key).ConnectionData;
                            if (conn != null)
                            {
                                if (conn.LogicalPort == ConnectionData.LogicPort.Ethernet)
                                {
                                    string key = conn.Eth.RemoteIP.ToString() + conn.Eth.LocalIP.ToString();
                                    if (!listPort.ContainsKey(key))
                                        listPort.Add(key, null);
                                }
                                if (conn.LogicalPort == ConnectionData.LogicPort.Serial)
                                {
                                    // Serial and UPKmini connections are both keyed by the serial
                                    // port name, so a device of each type on the same port adds
                                    // only one key.
                                    string key = conn.Serial.Name;
                                    if (!listPort.ContainsKey(key))
                                        listPort.Add(key, null);
                                }
                                if (conn.LogicalPort == ConnectionData.LogicPort.UPKmini)
                                {
                                    string key = conn.Serial.Name;
                                    if (!listPort.ContainsKey(key))
                                        listPort.Add(key, null);
                                }
                                if (conn.LogicalPort == ConnectionData.LogicPort.SiUSB)
                                {
                                    // SiUSB and UPK300 connections are both keyed by the Silabs
                                    // device index as a string, so the two types share one key
                                    // space.
                                    string key = conn.Silabs.DeviceIndex.ToString();
                                    if (!listPort.ContainsKey(key))
                                        listPort.Add(key, null);
                                }
                                if (conn.LogicalPort == ConnectionData.LogicPort.UPK300)
                                {
                                    string key = conn.Silabs.DeviceIndex.ToString();
                                    if (!listPort.ContainsKey(key))
                                        listPort.Add(key, null);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "GetFixedPort");
                            Norberio.Common.Log.TraceException(ex, "");
                            ExceptionHandler.Break();
                        }
                    }
                }

                return listPort;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "GetFixedPort");
                return null;
            }
        }

        /// <summary>
        /// Closing runs in two passes. The first pass cancels the close, shuts down discovery,
        /// remote devices and servers, and starts the close timer. A Closing event that arrives
        /// after _mainWndClosing is set returns at once without cancelling, so the window really
        /// closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if( _mainWndClosing )
            {
                Debug.WriteLine($"[MainWindow] Defer close halt");
                return;
            }

            // The unsaved-change check runs only when a show path has been recorded. If
            // VerifyShowChanged returns false, the close is cancelled and no shutdown step runs.
            if(!string.IsNullOrEmpty(UserSettings.Instance._LastOpenedShowPath))
            {
                if (!VerifyShowChanged(UserSettings.Instance._LastOpenedShowPath))
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The flag is set before any shutdown step runs, so an exception in a later step does
            // not bring the save check back on the next close.
            _mainWndClosing = true;

            // Stopping discovery may throw. The exception is logged so that the remote, server and
            // window shutdown below still run.
            try
            {
                StopDiscoveryTimer();
                DevicesManager.Instance.StopDiscovery();
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, "Window_Closing");
                Norberio.Common.Log.TraceException(ex, "");
                ExceptionHandler.Break();
            }

            ServerProxy.Instance.DisconnectAllRemoteDevices();
            StopRemoteService();
            // Kill the Ember + server
            CloseEmberPlusServer();

            CloseOpenedWindows();

            // The first close request is always cancelled at this point, and the real close is
            // left for a later pass once background work has ended.
            e.Cancel = true;

            StartCloseTimer();

            // defer close until threads end
            Debug.WriteLine($"[MainWindow] Defer close started");
        }

        /// <summary>
        /// Closes each auxiliary window that has been opened, skipping any that are null.
        /// </summary>
        private void CloseOpenedWindows()
        {
            if (IntemodulationWnd != null)
                    IntemodulationWnd.Close();

            if (EditFreqTableWnd != null) EditFreqTableWnd.Close();
            if (this.ScanMainWnd != null) this.ScanMainWnd.Close();
            if (_walkTestWnd != null) _walkTestWnd.Close();
            if (_logViewWnd != null)
                _logViewWnd.Close();

            if (_logDeviceViewWnd != null)
                _logDeviceViewWnd.Close();

            _networkDiagnosticWindow?.Close();
        }

        //添加東匯點
        private void NewScene(string name)
        {
            // A new scene gets the defaults: resizing off, no size limits, the default color and a
            // step size of 4.
            AddScene(name, false, -1, -1, DEFAULT_SCENE_COLOR);
        }

        /// <summary>
        /// Creates a Scene, registers it with the view model and appends a TabItem whose Tag and
        /// DataContext are both that Scene. The content is laid out as Grid, then ScrollViewer,
        /// then DragCanvas, and DeleteScene depends on exactly this nesting. Returns false after
        /// showing an error box if any step throws.
        /// </summary>
        private bool AddScene(string SceneName, bool AllorResize, int ConstrainWidth, int ConstrainHeight, System.Windows.Media.Color color, int StepSize = 4)
        {
            try
            {
                var scene = new Scene
                {
                    Name = SceneName,
                    Color = color
                };

                TabItem tabItem = new TabItem
                {
                    Tag = scene,
                    DataContext = scene
                };

                // The scene is added to the view model before the tab exists, so if a later step
                // throws, the view model keeps a scene that has no tab.
                ViewModel.AddScene(scene);
                DragCanvas theCanvas = new DragCanvas();
                theCanvas.TabParent = m_MainTab;
                // Before the add, Items.Count equals the index the new tab is about to take. With
                // two tabs already present, the canvas gets TabIndex 2.
                theCanvas.TabIndex = m_MainTab.Items.Count;

                ScrollViewer scroll = new ScrollViewer();
                scroll.Template = (ControlTemplate)this.Resources["ScrollViewerMonitor"];
                // The template has to be applied before FindName, since the ImgBars part does not
                // exist until the template is applied. A null image would throw on the next line
                // and end in the catch.
                scroll.ApplyTemplate();

                theCanvas.ScrollParent = scroll;
                Image img = scroll.Template.FindName("ImgBars", scroll) as Image;
                img.SizeChanged += new SizeChangedEventHandler(ImgBars_SizeChanged);
                // The image and the canvas hold references to each other, so ImgBars_SizeChanged
                // can reach the canvas through the image's Tag.
                img.Tag = theCanvas;
                theCanvas.SrcImage = img;
                theCanvas.StepSize = StepSize;

                scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                scroll.Content = theCanvas;

                Grid pGrid = new Grid();
                pGrid.Background = (SolidColorBrush)System.Windows.Application.Current.FindResource("SceneBackgroundBrush");
                pGrid.Children.Add(scroll);
                tabItem.Content = pGrid;

                m_MainTab.Items.Add(tabItem);
                // The header is searched for only after the tab is added to m_MainTab. If no
                // EditableTabHeader is found, the header color is not set here.
                EditableTabHeader tabHeader = Util.FindVisualChild<EditableTabHeader>(tabItem);
                if (tabHeader != null)
                {
                    tabHeader.Color = color;
                }

                // The width and height values only decide whether this assignment happens.
                // AllowResizing is set only when both are given, and the values themselves are not
                // applied to the canvas in this method.
                if (ConstrainWidth != -1 && ConstrainHeight != -1)
                {
                    theCanvas.AllowResizing = AllorResize;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "AddScene");
                System.Windows.MessageBox.Show("Add Tab Failed!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }

        //刪除東匯點(指定類型)
        private bool DeleteScene(int TabIndex, bool force = false)
        {
            try
            {
                TabItem tabItem = (TabItem)m_MainTab.Items.GetItemAt(TabIndex);

                // The cast chain matches the layout built in AddScene. Content laid out any other
                // way throws an InvalidCastException, which ends in the catch.
                DragCanvas theCanvas = (DragCanvas)((ScrollViewer)((Grid)tabItem.Content).Children[0]).Content;

                if (force)
                {
                    // The view model and DevicesManager are told about the removal before the
                    // canvas is cleared and the tab removed, and the Scene object is still read
                    // from the tab's Tag at that point.
                    ViewModel.RemoveScene((Scene)tabItem.Tag);
                    DevicesManager.Instance.SceneRemoved((Scene)tabItem.Tag);
                    theCanvas.Children.Clear();
                    m_MainTab.Items.RemoveAt(TabIndex);
                    if (m_MainTab.Items.Count == 0)
                    {
                        NewScene("Tab1");
                        m_MainTab.SelectedIndex = 0;
                    }

                    return true;
                }

                string strMessage;
                string strSceneName = ((Scene)tabItem.Tag).Name;
                if (theCanvas.Children.Count > 1)
                {
                    // The device count is the canvas child count minus one. A canvas with 3
                    // children reports 2 monitored devices, and with one child or none the plain
                    // removal text is used.
                    strMessage = string.Format("Tab '{0}' contains {1} monitored devices.", strSceneName, theCanvas.Children.Count - 1);
                }
                else
                {
                    strMessage = string.Format("Tab '{0}' will be removed from show.", strSceneName);
                }
                strMessage += "\nAre you sure?";

                // Only a Yes answer removes the tab. No leaves everything unchanged but still
                // returns true.
                MessageBoxResult result = System.Windows.MessageBox.Show(this, strMessage, "Remove Tab", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    ViewModel.RemoveScene((Scene)tabItem.Tag);
                    DevicesManager.Instance.SceneRemoved((Scene)tabItem.Tag);

                    theCanvas.Children.Clear();
                    m_MainTab.Items.RemoveAt(TabIndex);

                    if (m_MainTab.Items.Count == 0)
                    {
                        NewScene("Tab1");
                        m_MainTab.SelectedIndex = 0;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "DeleteScene");
                System.Windows.MessageBox.Show("Remove Tab failed!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }

        //從文件中讀出點
        private void Menu_LoadScene_Click(object sender, RoutedEventArgs e)
        {
            // Uses the WinForms open dialog limited to a single .wshow file. Cancelling does
            // nothing, and a chosen path is handed to LoadShow.
            System.Windows.Forms.OpenFileDialog openScene = new System.Windows.Forms.OpenFileDialog();

            openScene.Filter = "Norberio show file (*.wshow)|*.wshow";
            openScene.Multiselect = false;

            if (openScene.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LoadShow(openScene.FileName);
            }
        }
    }
}
