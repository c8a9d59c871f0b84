using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Abt.Controls.SciChart.Model.DataSeries;
using Norberio.EmberPlusServer;
using ReactiveUI;
using SeldeVo;
using Wpf_SelvaVio.Classes;
using Wpf_SelvaVio.Data;
using Wpf_SelvaVio.Intermodulation;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Tools.Options;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The main window's members that MainWindow.2-5 use: the show's device maps, the tool windows
    /// it keeps open, discovery start/stop, the devices dragged from the grid and the live
    /// controls on the scene canvases.
    /// </summary>
    public partial class MainWindow : ReactiveWindow<MainWindowViewModel>, INotifyPropertyChanged
    {
        private const int NET_IF_STARTUP_CHECK_TIMEOUT_MS = 2000;
        private const int CLOSE_CHECK_INTERVAL_MS = 200;
        private static readonly Color DEFAULT_SCENE_COLOR = Colors.White;
        private static readonly string PWD_FILE = Path.Combine(Const.SETTINGS_APP_DIR, "SelvaVio.pwd");

        private readonly string Initial_Title_Info = "SelvaVio " + Const.APP_VER;

        /// <summary>
        /// Per device: "MainList" holds its list control (kept by the grid), "LiveControl" the live
        /// monitor controls shown on the scenes.
        /// </summary>
        private readonly Dictionary<WDevice, Dictionary<string, List<UserControl>>> _DeviceMap = new Dictionary<WDevice, Dictionary<string, List<UserControl>>>();

        /// <summary>
        /// Per device and control id, the place a show file gives its live control
        /// ("DevicePosIndex-n", "DevicePosX-n", ...).
        /// </summary>
        private readonly Dictionary<WDevice, Dictionary<int, List<string>>> _DevicePosMap = new Dictionary<WDevice, Dictionary<int, List<string>>>();

        public Dictionary<WDevice, Dictionary<string, List<UserControl>>> DeviceMap => _DeviceMap;

        /// <summary>
        /// The program's product name (its assembly's AssemblyProduct), empty when it has none.
        /// </summary>
        public string ProductName => (GetType().Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), true).FirstOrDefault() as System.Reflection.AssemblyProductAttribute)?.Product ?? string.Empty;

        private Dictionary<string, object> _DevicePortToAvoid;
        private readonly SplashWindow _splashWindow = new SplashWindow();
        private readonly DispatcherTimer _tmrDiscovery = new DispatcherTimer();
        private readonly DispatcherTimer _tmrRestartDiscovery = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(NET_IF_STARTUP_CHECK_TIMEOUT_MS) };
        private readonly DispatcherTimer _tmrClose = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CLOSE_CHECK_INTERVAL_MS) };
        private bool _AvoidDiscovery;
        private bool _mainWndClosing;

        private string _PWd = string.Empty;
        private bool ParamChange = true;

        public Wpf_SelvaVio.Frequency_Tool.ScanMainWnd ScanMainWnd;
        private Wpf_SelvaVio.Frequency_Tool.FreqTableWnd EditFreqTableWnd;
        private IntermodulationMainWnd IntemodulationWnd;
        private Window _walkTestWnd;
        private Window _logViewWnd;
        private Window _logDeviceViewWnd;
        private Window _networkDiagnosticWindow;

        private string ScanRegion = "Europe";
        private XyDataSeries<double, double> _LastScanData;

        private int SpuriousSelValue;
        private int ProtectionSelValue;
        private int ChCenterIndex;
        private int ChCenterSelValue;
        private int ChIncrValue;
        private bool IntergOnly;
        private bool IntergFirst;
        private bool CenterCh;
        private double _interModWindowWidth;
        private double _interModWindowHeight;
        private double _interModWindowLeft = -1;
        private double _interModWindowTop = -1;
        private GridLength _interModWindowLeftCol;
        private GridLength _interModWindowRowSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Devices may be dragged from the grid onto a scene while the show is unlocked.
        /// </summary>
        public bool CanDragDevices => ParamChange;

        public DraggedDevice DraggedDeviceItem { get; set; }

        /// <summary>
        /// The devices of the grid rows being dragged onto a scene.
        /// </summary>
        public class DraggedDevice
        {
            public DraggedDevice(List<WDevice> devices, DevicesGrid grid)
            {
                Devices = devices;
                Grid = grid;
            }

            public List<WDevice> Devices { get; }
            public DevicesGrid Grid { get; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_DevicesGrid.mainWndRef = this;
            m_DevicesGrid.DevicesSaved = _DeviceMap;
            DevicesManager.Instance.Grid = m_DevicesGrid;

            _tmrDiscovery.Tick += (s, a) => { if (!_AvoidDiscovery && !_mainWndClosing) DevicesManager.Instance.StartDiscovery(); };
            _tmrRestartDiscovery.Tick += (s, a) => { _tmrRestartDiscovery.Stop(); StartDiscovery(1000 * 6); };
            _tmrClose.Tick += (s, a) => { if (!DevicesManager.Instance.IsRunning) { _tmrClose.Stop(); Close(); } };
            StartServices();

            ReadPwdFile(PWD_FILE);
            NewScene("Tab1");
            m_MainTab.SelectedIndex = 0;

            // The show of the last session is opened again (loading restarts the discovery).
            string lastShow = UserSettings.Instance._LastOpenedShowPath;
            if (!string.IsNullOrEmpty(lastShow) && File.Exists(lastShow))
            {
                LoadShow(lastShow);
                return;
            }
            UserSettings.Instance._LastOpenedShowPath = "";
            SetTitleText("");
            StartDiscovery(1000 * 6);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            WritePwdFile(PWD_FILE);
            UserSettings.Instance.Save();
        }

        #region Discovery
        /// <summary>
        /// Searches now on the selected network interface and then every period ms.
        /// </summary>
        private void StartDiscovery(int period)
        {
            NetworkInterface netIf = GetSelectedNetworkInterface();
            List<IPAddress> addresses = netIf == null ? null : Global.GetIPAddressFromNetIf(netIf);
            if (addresses != null && addresses.Count > 0)
                DevicesManager.Instance.LocalIp = addresses[0].ToString();
            if (!string.IsNullOrEmpty(_settings.DiscoveryAddress))
                Norberio.Tibbo.TibboMgr.BroadcastAddress = Norberio.Digi.DigiMgr.GroupAddress = _settings.DiscoveryAddress;

            _tmrDiscovery.Interval = TimeSpan.FromMilliseconds(period);
            _tmrDiscovery.Start();
            if (!_AvoidDiscovery)
                DevicesManager.Instance.StartDiscovery();
        }

        private void StopDiscoveryTimer()
        {
            _tmrDiscovery.Stop();
            _tmrRestartDiscovery.Stop();
        }

        /// <summary>
        /// Closes the window once the discovery has stopped.
        /// </summary>
        private void StartCloseTimer()
        {
            _tmrClose.Start();
        }

        /// <summary>
        /// The running adapter the settings name, else the machine's first running IPv4 one (see
        /// Global.GetSelectedNetworkInterface), or null.
        /// </summary>
        private NetworkInterface GetSelectedNetworkInterface()
        {
            return Global.GetSelectedNetworkInterface(_settings.NetsIFDescr);
        }
        #endregion

        private void CloseEmberPlusServer()
        {
            try
            {
                EmberPlusServer.Instance?.StopServer();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "CloseEmberPlusServer");
            }
        }

        #region Toolbar
        private void btnCalcFreq_Click(object sender, RoutedEventArgs e) => ShowCalcFreqWindow();
        private void btnWdfEditor_Click(object sender, RoutedEventArgs e) => ShowWdfEditorWindow();
        private void btnLoadFreq_Click(object sender, RoutedEventArgs e) => ShowLoadFreqWindow();
        private void btnLoadSettings_Click(object sender, RoutedEventArgs e) => ShowLoadSettingsWindow();
        private void btnSaveSettings_Click(object sender, RoutedEventArgs e) => ShowSaveSettingsWindow();
        #endregion

        #region User settings
        /// <summary>
        /// Opens the options on the page named page (class Option + page, e.g. "RemoteCtrl", else the
        /// first); true when the user applied and saved them.
        /// </summary>
        public bool ShowUserSettings(string page)
        {
            var pages = new List<IOptionControl>
            {
                new OptionAlarms { UserSettings = UserSettings.Instance },
                new OptionEmberPlus { UserSettings = UserSettings.Instance },
                new OptionRemoteCtrl { UserSettings = UserSettings.Instance },
            };
            var tabs = new TabControl();
            foreach (IOptionControl option in pages)
            {
                option.InitializeSettings();
                tabs.Items.Add(new TabItem { Header = option.MenuText, Content = option, ToolTip = option.Title });
            }
            tabs.SelectedIndex = Math.Max(0, pages.FindIndex(o => string.Equals(o.GetType().Name, "Option" + page, StringComparison.OrdinalIgnoreCase)));

            var ok = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(tabs);
            var wnd = new Window { Title = "Options", Owner = this, Content = panel, Width = 600, Height = 450, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            ok.Click += (s, e) =>
            {
                if (!pages.All(o => o.Validate()))
                    return;
                pages.ForEach(o => o.ApplyChanges());
                UserSettings.Instance.Save();
                wnd.DialogResult = true;
            };
            return wnd.ShowDialog() == true;
        }
        #endregion

        #region Device map and live controls
        private bool FindOnDeviceMap(WDevice device)
        {
            return device != null && _DeviceMap.ContainsKey(device);
        }

        /// <summary>
        /// The index of the tab whose canvas holds ctrl, or -1.
        /// </summary>
        private int Find_Control(UserControl ctrl)
        {
            for (int i = 0; i < m_MainTab.Items.Count; i++)
            {
                DragCanvas canvas = GetSceneCanvas(i);
                if (canvas != null && canvas.Children.Contains(ctrl))
                    return i;
            }
            return -1;
        }

        private DragCanvas GetSceneCanvas(int tabIndex)
        {
            return ((m_MainTab.Items[tabIndex] as TabItem)?.Content as Grid)?.Children.OfType<ScrollViewer>().FirstOrDefault()?.Content as DragCanvas;
        }

        /// <summary>
        /// A plug-in asks to show a live monitor control of the device of its list control
        /// (sender): it goes on the scene a loaded show placed it on, else on the selected scene.
        /// </summary>
        public void On_ReqShowTxWindowLive(object sender, UserControl liveControl)
        {
            try
            {
                dynamic client = PluginMgr.GetDevice(sender.GetType().Namespace);
                if (client == null || liveControl == null || Find_Control(liveControl) != -1)
                    return;

                WDevice device = client.GetDevice((UserControl)sender);
                if (!FindOnDeviceMap(device))
                    _DeviceMap.Add(device, new Dictionary<string, List<UserControl>>());
                if (!_DeviceMap[device].ContainsKey("LiveControl"))
                    _DeviceMap[device].Add("LiveControl", new List<UserControl>());
                _DeviceMap[device]["LiveControl"].Add(liveControl);

                int ctrlId = client.GetCtrlID((UserControl)sender, liveControl);
                Dictionary<string, double> place = GetSavedPlace(device, ctrlId);
                int tabIndex = place.ContainsKey("DevicePosIndex") && place["DevicePosIndex"] < m_MainTab.Items.Count ? (int)place["DevicePosIndex"] : Math.Max(0, m_MainTab.SelectedIndex);
                DragCanvas canvas = GetSceneCanvas(tabIndex);
                if (canvas == null)
                    return;

                Canvas.SetLeft(liveControl, place.ContainsKey("DevicePosX") ? place["DevicePosX"] : 0);
                Canvas.SetTop(liveControl, place.ContainsKey("DevicePosY") ? place["DevicePosY"] : canvas.Children.OfType<UIElement>().Select(c => canvas.GetRectElement(c).Bottom).DefaultIfEmpty(0).Max());
                if (place.ContainsKey("DevicePosWidth") && place["DevicePosWidth"] > 0)
                    liveControl.Width = place["DevicePosWidth"];
                if (place.ContainsKey("DevicePosHeight") && place["DevicePosHeight"] > 0)
                    liveControl.Height = place["DevicePosHeight"];
                canvas.Children.Add(liveControl);

                var managedDevice = DevicesManager.Instance.ActiveDevices.Lookup(device.UniqueId);
                if (managedDevice.HasValue)
                    managedDevice.Value.Scenes.Add((Scene)((TabItem)m_MainTab.Items[tabIndex]).Tag);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "On_ReqShowTxWindowLive");
            }
        }

        /// <summary>
        /// A plug-in asks to remove a live monitor control from its scene.
        /// </summary>
        public void On_ReqDelTxWindowLive(object sender, UserControl liveControl)
        {
            try
            {
                int tabIndex = Find_Control(liveControl);
                if (tabIndex != -1)
                    GetSceneCanvas(tabIndex).Children.Remove(liveControl);
                foreach (var controls in _DeviceMap.Values.Where(m => m.ContainsKey("LiveControl")))
                    controls["LiveControl"].Remove(liveControl);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "On_ReqDelTxWindowLive");
            }
        }

        /// <summary>
        /// The "Name-Value" entries LoadShowSettings stored for the control, as numbers.
        /// </summary>
        private Dictionary<string, double> GetSavedPlace(WDevice device, int ctrlId)
        {
            var place = new Dictionary<string, double>();
            if (_DevicePosMap.ContainsKey(device) && _DevicePosMap[device].ContainsKey(ctrlId))
            {
                foreach (string entry in _DevicePosMap[device][ctrlId])
                {
                    int dash = entry.IndexOf('-');
                    if (dash > 0 && double.TryParse(entry.Substring(dash + 1), out double value))
                        place[entry.Substring(0, dash)] = value;
                }
            }
            return place;
        }

        /// <summary>
        /// Opens the settings of the devices selected in the grid (the Properties entry of each
        /// plug-in's context menu).
        /// </summary>
        public void ShiftSelectedDevices(bool showProperties)
        {
            if (!showProperties)
                return;
            foreach (WDevice device in m_DevicesGrid.GetSelectedDevices())
                ShowDeviceProperties(device);
        }

        /// <summary>
        /// Opens the device's settings window: the "Properties..." entry of its plug-in's context menu,
        /// unless the entry is disabled (locked show).
        /// </summary>
        public void ShowDeviceProperties(WDevice device)
        {
            if (!FindOnDeviceMap(device) || !_DeviceMap[device].ContainsKey("MainList") || _DeviceMap[device]["MainList"].Count == 0)
                return;
            dynamic client = PluginMgr.GetDevice(device.DeviceModel);
            ContextMenu menu = client?.GetContextMenu(_DeviceMap[device]["MainList"][0]);
            MenuItem properties = menu?.Items.OfType<MenuItem>().FirstOrDefault(m => "Properties...".Equals(m.Header as string, StringComparison.OrdinalIgnoreCase));
            if (properties != null && properties.IsEnabled)
                properties.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }
        #endregion

        #region Drag and drop of grid devices onto a scene
        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!popupDraggedDevice.AllowDrag || DraggedDeviceItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point p = e.GetPosition(GridDrag);
            popupDraggedDevice.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupDraggedDevice.HorizontalOffset = p.X + 10;
            popupDraggedDevice.VerticalOffset = p.Y + 10;
            popupDraggedDevice.IsDragging = true;
            popupDraggedDevice.IsOpen = true;
        }

        /// <summary>
        /// Dropped on a scene, the dragged devices are selected in their plug-ins, become active and
        /// are connected, and their rows show their live controls there (On_ReqShowTxWindowLive);
        /// dropped on the grid, the row is moved.
        /// </summary>
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!popupDraggedDevice.IsDragging || DraggedDeviceItem == null)
                return;
            try
            {
                if (m_MainTab.IsMouseOver)
                {
                    foreach (WDevice device in DraggedDeviceItem.Devices.Distinct())
                    {
                        if (!FindOnDeviceMap(device) || !_DeviceMap[device].ContainsKey("MainList") || _DeviceMap[device]["MainList"].Count == 0)
                            continue;
                        UserControl ctrl = _DeviceMap[device]["MainList"][0];
                        dynamic client = PluginMgr.GetDevice(device.DeviceModel);
                        client?.SetSelected(ctrl, true);
                        var managedDevice = DevicesManager.Instance.DiscoveredDevices.Lookup(device.UniqueId);
                        if (managedDevice.HasValue)
                        {
                            DevicesManager.Instance.DiscoveredDevices.RemoveKey(device.UniqueId);
                            DevicesManager.Instance.ActiveDevices.AddOrUpdate(managedDevice.Value);
                        }
                        // Active first: its tiles are counted on the scene they go to.
                        client?.Connect(ctrl, true, true);
                    }
                }
                else if (GridDrag.IsMouseOver)
                {
                    // Dropped on the grid: the dragged row moves to the row under the pointer.
                    DraggedDeviceItem.Grid.InsertChannel();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Window_PreviewMouseLeftButtonUp");
            }
            finally
            {
                popupDraggedDevice.IsDragging = false;
                popupDraggedDevice.AllowDrag = false;
                DraggedDeviceItem.Grid.ResetDragDrop();
                DraggedDeviceItem = null;
            }
        }
        #endregion
    }
}
