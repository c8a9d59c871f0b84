using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using SeldeVo;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Base of the row a device model shows in the devices grid (X_ConnListCtrl). It holds the
    /// unit, connects and disconnects it, polls it (Periodic), shows its live tiles on the canvas
    /// (ShowCtrlLive/HideCtrlLive), follows its errors and opens its settings window. The rows
    /// bind to their own properties ("ChN_Xxx"), which the grid also reads by name.
    /// </summary>
    public class ConnListCtrl : UserControl, INotifyPropertyChanged, Devices.IDeviceControl
    {
        private const int PERIODIC_MS = 1000;

        protected WDevice _device;
        protected SeldeVo.Version _minVersion;
        protected List<LiveMonitorCtrl> _liveMonitorControls = new List<LiveMonitorCtrl>();
        /// <summary>
        /// One entry per channel: the channel is in use / the channel's live tile is wanted (kept
        /// while not connected, applied by InitCheckAllChild).
        /// </summary>
        protected List<bool> _chActive = new List<bool>();
        protected List<bool> _chSelected = new List<bool>();
        protected ViewStatus _viewStatus = ViewStatus.Normal;
        protected DeviceSettingsWnd _settingsWnd;
        protected ContextMenu _ctxMenu;
        protected int _periodicReadPrescaler;
        /// <summary>
        /// Period of the unit's automatic status while streaming.
        /// </summary>
        protected int AUTOSTATUS_MS = 500;
        protected bool CanBeLiveMonitored = true;

        private readonly string _preName;
        private readonly DispatcherTimer _timerPeriodic;
        private readonly MenuItem _menuProperties;
        private bool _connected;
        private bool _streaming;
        private bool _selected;
        private bool _paramChange = true;
        private int _connectionState;
        private string _serial = "";

        public event PropertyChangedEventHandler PropertyChanged;
        public event TxRxLiveEventHandler ShowCtrlLive;
        public event TxRxLiveEventHandler HideCtrlLive;

        public ConnListCtrl(string preName, SeldeVo.Version minVersion, string logicalName = "")
        {
            _preName = preName;
            _minVersion = minVersion;
            LogicalName = logicalName;
            DataContext = this;

            _menuProperties = new MenuItem() { Header = "Properties..." };
            _menuProperties.Click += (s, e) => OnContexMenuProperties(s, e);
            _ctxMenu = new ContextMenu();
            _ctxMenu.Items.Add(_menuProperties);

            _timerPeriodic = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = TimeSpan.FromMilliseconds(PERIODIC_MS) };
            _timerPeriodic.Tick += OnTimerPeriodic_Tick;
        }

        #region Properties

        public string LogicalName { get; set; }

        public WDevice OwnDevice { get { return _device; } }

        /// <summary>
        /// The main window's entry of the unit this row shows.
        /// </summary>
        public Data.ManagedDevice ManagedDevice { get; set; }

        /// <summary>
        /// A row built without a unit (from a saved show) shows the values last read.
        /// </summary>
        public bool Offline { get; set; }

        public string Serial
        {
            get
            {
                if (!Offline && _device != null && _device.Serial != null)
                    _serial = _device.Serial.Value;
                return _serial;
            }
        }

        public bool Connected
        {
            get { return _connected; }
            private set
            {
                if (_connected != value)
                {
                    _connected = value;
                    OnPropertyChanged("Connected");
                }
            }
        }

        /// <summary>
        /// The unit sends its status by itself (auto status every AUTOSTATUS_MS) while true.
        /// </summary>
        public bool Streaming
        {
            get { return _streaming; }
            set
            {
                if (_streaming != value)
                {
                    _streaming = value;
                    (_device?.MainProcessor?.AppMsgSender as NetV2CmdSender)?.SendCmd_WriteAutoStatus(value, AUTOSTATUS_MS);
                    OnPropertyChanged("Streaming");
                }
            }
        }

        /// <summary>
        /// True while the unit reports errors; setting false acknowledges them and clears the
        /// alarm shown on the row and its tiles.
        /// </summary>
        public bool Alarm
        {
            get { return _viewStatus != ViewStatus.Normal; }
            set
            {
                if (!value && _viewStatus != ViewStatus.Normal)
                {
                    _viewStatus = ViewStatus.Normal;
                    _SetViewStatus(null, true);
                    OnPropertyChanged("Alarm");
                }
            }
        }

        /// <summary>
        /// Errors last reported by the unit, one line each.
        /// </summary>
        public string ErrorsDescr { get; private set; } = "";

        public bool IsSelected
        {
            get { return _selected; }
            private set
            {
                _selected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// The settings window may be opened only while true.
        /// </summary>
        public bool ParamChange
        {
            get { return _paramChange; }
            set
            {
                _paramChange = value;
                _menuProperties.IsEnabled = value;
            }
        }

        /// <summary>
        /// 0 = disconnected, as the grid reads it.
        /// </summary>
        public int ConnectionState
        {
            get { return _connectionState; }
            private set
            {
                _connectionState = value;
                OnPropertyChanged("ConnectionState");
            }
        }

        public virtual bool Monitored
        {
            get { return _liveMonitorControls.Any(c => c.Monitored); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Opens the unit's link (when not open) and starts handling the unit: its events, the rows'
        /// values and the periodic poll. All channels' live tiles are shown with connectAllChild,
        /// else the ones selected before. Nothing starts when the link does not open.
        /// </summary>
        public void Connect(bool connectAllChild, bool fromUser)
        {
            if (Connected || Offline || _device == null)
                return;
            IDeviceConnection connection = WDevice.GetIConnection(_device);
            if (connection != null && !_device.IsPortOpened && !connection.Connect(connection.ConnectionData))
                return;

            _AttachEvents();
            Connected = true;
            ConnectionState = 1;
            InitAllChild();
            UpgradeItem();
            if (connectAllChild)
                CheckAllChild();
            else
                InitCheckAllChild();
            _timerPeriodic.Start();
        }

        /// <summary>
        /// Stops handling the unit and closes its link; its live tiles are closed with closeLive.
        /// </summary>
        public void Disconnect(bool fromUser, bool closeLive = true)
        {
            if (!Connected)
                return;

            _timerPeriodic.Stop();
            try
            {
                _Disconnect();
                // A rack member leaves the rack's link to the rack's other units.
                (_device as IDeviceConnection)?.Disconnect();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, _preName + " Disconnect");
            }
            if (closeLive)
                _Close();
            _DetachEvents();
            Streaming = false;
            Connected = false;
            ConnectionState = 0;
        }

        public void SetState(int state)
        {
            ConnectionState = state;
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
        }

        public ContextMenu GetContextMenu()
        {
            return _ctxMenu;
        }

        public WDevice.Device GetDeviceModel()
        {
            return _device != null ? _device.DeviceModel : WDevice.Device.Unknown;
        }

        public virtual Dictionary<string, object> GetPropertyDict()
        {
            return new Dictionary<string, object>() { { "Serial", Serial } };
        }

        public virtual int GetChannelsNumber()
        {
            return 0;
        }

        public virtual int GetCtrlID(UserControl ctrl)
        {
            return _liveMonitorControls.IndexOf(ctrl as LiveMonitorCtrl);
        }

        public virtual UserControl GetCtrlFromID(int ctrlID)
        {
            return ctrlID >= 0 && ctrlID < _liveMonitorControls.Count ? _liveMonitorControls[ctrlID] : null;
        }

        /// <summary>
        /// Saves the unit's serial and, per channel, whether it is in use and its live tile shown.
        /// </summary>
        public void WriteToXml(XElement device)
        {
            device.Add(new XAttribute("Serial", Serial ?? ""));
            for (int i = 0; i < _chActive.Count; i++)
            {
                bool selected = i < _liveMonitorControls.Count ? _liveMonitorControls[i].Monitored : _chSelected[i];
                device.Add(new XElement("Channel",
                    new XAttribute("Index", i),
                    new XAttribute("Active", _chActive[i]),
                    new XAttribute("Selected", selected)));
            }
        }

        /// <summary>
        /// Reads back what WriteToXml saved; the live tiles are shown when the unit connects. A row
        /// built without a unit keeps the saved serial as its device's, so the unit of that serial
        /// joins it (Join).
        /// </summary>
        public void ReadFromXml(XElement device)
        {
            XAttribute serial = device.Attribute("Serial");
            if (serial != null && Offline)
                _device.Serial.Value = _serial = serial.Value;
            foreach (XElement channel in device.Elements("Channel"))
            {
                int i = (int)channel.Attribute("Index");
                if (i >= 0 && i < _chActive.Count)
                {
                    _chActive[i] = (bool)channel.Attribute("Active");
                    _chSelected[i] = (bool)channel.Attribute("Selected");
                }
            }
        }

        /// <summary>
        /// A row built without a unit (from a show) joins the unit discovery found with its model
        /// and serial: the row's device takes the unit's link and reads the unit, then connects,
        /// showing the tiles the show had, as a discovered row connects a unit discovery read.
        /// </summary>
        public void Join(WDevice unit)
        {
            IDeviceConnection connection = _device as IDeviceConnection;
            ConnectionData unitLink = WDevice.GetIConnection(unit)?.ConnectionData;
            if (!Offline || connection == null || unitLink == null)
                return;
            connection.ConnectionData = new ConnectionData(unitLink);
            Offline = false;
            if (!connection.Connect(connection.ConnectionData))
                return;
            System.EventHandler read = null;
            read = (s, e) => { connection.BrowseCompleted -= read; Dispatcher.BeginInvoke(new Action(() => Connect(false, false))); };
            connection.BrowseCompleted += read;
            connection.Browse(WDevice.BrowsingMode.CompleteReadOnly, unitLink.Psw);
        }

        #endregion

        #region Overridables

        protected virtual void _AttachEvents() { }
        protected virtual void _DetachEvents() { }
        /// <summary>
        /// Last messages to the unit before it is let go (e.g. auto status off).
        /// </summary>
        protected virtual void _Disconnect() { }
        /// <summary>
        /// Closes the row's live tiles.
        /// </summary>
        protected virtual void _Close() { }
        /// <summary>
        /// Shows _viewStatus on the row and the tiles; sender is the processor or channel that
        /// reported, or null for all.
        /// </summary>
        protected virtual void _SetViewStatus(object sender, bool ovr) { }
        /// <summary>
        /// Poll of the unit, every second while connected.
        /// </summary>
        protected virtual void Periodic() { }
        protected virtual void UpgradeItem() { }
        protected virtual void InitAllChild() { }
        protected virtual void InitCheckAllChild() { }
        protected virtual void CheckAllChild() { }
        protected virtual void OnBrowseCompleted() { }

        protected virtual void OnContexMenuProperties(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// The settings window was closed: the next request opens a new one.
        /// </summary>
        protected virtual void OnSettingsWnd_Closed(object sender, EventArgs e)
        {
            Window wnd = sender as Window;
            if (wnd != null)
                wnd.Closed -= OnSettingsWnd_Closed;
            if (sender == _settingsWnd)
                _settingsWnd = null;
        }

        /// <summary>
        /// A parameter window was closed: its owner comes back to the front.
        /// </summary>
        protected virtual void OnParamWndClosed(object sender, EventArgs e)
        {
            Window wnd = sender as Window;
            if (wnd != null)
            {
                wnd.Closed -= OnParamWndClosed;
                wnd.Owner?.Activate();
            }
        }

        #endregion

        #region Helpers for the rows

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Follows the unit's link: a closed link disconnects the row, a completed browse refreshes it.
        /// </summary>
        protected void AttachDeviceConnectionEvents(WDevice device)
        {
            IDeviceConnection connection = WDevice.GetIConnection(device);
            if (connection != null)
            {
                connection.ConnectionClosed += OnDevice_ConnectionClosed;
                connection.BrowseCompleted += OnDevice_BrowseCompleted;
            }
        }

        protected bool IsFwUpgradeRunning()
        {
            try
            {
                return _device?.MainProcessor != null && _device.MainProcessor.IsBootloaderRunning;
            }
            catch (NullReferenceException)
            {
                // no device data read yet
                return false;
            }
        }

        /// <summary>
        /// The unit must stream its status while one of its live tiles is shown.
        /// </summary>
        protected bool IsStreamingRequired()
        {
            return CanBeLiveMonitored && _liveMonitorControls.Any(c => c.Monitored);
        }

        /// <summary>
        /// Takes the errors the unit (or one of its parts, named by source) reported: any error puts
        /// the row in Alarm, none back in Normal.
        /// </summary>
        protected void UpdateErrors(Errors errors, string source = "")
        {
            List<Errors.Code> codes = errors != null ? errors.Codes.Where(c => c != Errors.Code.NULL).ToList() : new List<Errors.Code>();
            string prefix = string.IsNullOrEmpty(source) ? "" : source + ": ";
            ErrorsDescr = string.Join(Environment.NewLine, codes.Select(c => prefix + Errors.GetErrorDescr(c)));
            ViewStatus status = codes.Count > 0 ? ViewStatus.Alarm : ViewStatus.Normal;
            if (status != _viewStatus)
            {
                _viewStatus = status;
                _SetViewStatus(null, false);
                OnPropertyChanged("Alarm");
            }
            OnPropertyChanged("ErrorsDescr");
        }

        /// <summary>
        /// NETv2 messages every row handles alike; true when the message is taken.
        /// </summary>
        protected bool _OnNetv2_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.ID:
                case NETv2Msg.Cmd.SERIAL:
                    OnPropertyChanged("Serial");
                    return true;
            }
            return false;
        }

        /// <summary>
        /// NETv21 messages every row handles alike; true when the message is taken.
        /// </summary>
        protected bool _OnNetv21_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (e.Group == (int)NETv21Msg.Group.System && e.Command == (int)NETv21Msg.Command.System_Serial)
            {
                OnPropertyChanged("Serial");
                return true;
            }
            return false;
        }

        protected void On_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            Norberio.Common.Log.Trace(string.Format("{0} {1}: error response {2}", _preName, Serial, e.Code));
        }

        /// <summary>
        /// Marks the live tile of channel ch as clicked (its frame on the canvas).
        /// </summary>
        protected void SetClicked(int ch, bool clicked)
        {
            if (ch >= 0 && ch < _liveMonitorControls.Count)
                _liveMonitorControls[ch].Clicked = clicked;
        }

        /// <summary>
        /// Shows or closes the live tile of channel ch. Not connected, the wish is kept for when the
        /// unit connects.
        /// </summary>
        protected void ShowHideLiveControl(int ch, bool show, object channel, int position = -1)
        {
            if (ch < 0 || ch >= _liveMonitorControls.Count)
                return;
            if (!Connected || !CanBeLiveMonitored)
            {
                if (ch < _chSelected.Count)
                    _chSelected[ch] = show;
                if (show || !_liveMonitorControls[ch].Monitored)
                    return;
            }
            if (show)
                OnShowLiveCtrl(_liveMonitorControls[ch], channel, ch, position);
            else
                OnHideLiveCtrl(_liveMonitorControls[ch]);
        }

        /// <summary>
        /// Binds the tile to its channel and asks the main window to put it on the canvas.
        /// </summary>
        protected void OnShowLiveCtrl(LiveMonitorCtrl ctrl, object channel, int index, int position = -1)
        {
            ctrl.Init(_device, channel);
            ctrl.Monitored = true;
            ShowCtrlLive?.Invoke(this, ctrl);
        }

        protected void OnHideLiveCtrl(LiveMonitorCtrl ctrl)
        {
            ctrl.Monitored = false;
            HideCtrlLive?.Invoke(this, ctrl);
        }

        /// <summary>
        /// Asks the main window to put on the canvas (show) or take off a tile that is no
        /// LiveMonitorCtrl.
        /// </summary>
        protected void OnShowHideCtrl(UserControl ctrl, bool show)
        {
            if (show)
                ShowCtrlLive?.Invoke(this, ctrl);
            else
                HideCtrlLive?.Invoke(this, ctrl);
        }

        /// <summary>
        /// A tile taken off the canvas clears its channel's "ChN_Selected" on the row.
        /// </summary>
        protected void OnCtrlMonitorChanged(object sender, EventArgs e)
        {
            LiveMonitorCtrl ctrl = sender as LiveMonitorCtrl;
            int i = _liveMonitorControls.IndexOf(ctrl);
            if (ctrl == null || i < 0 || ctrl.Monitored)
                return;
            PropertyDescriptor pd = TypeDescriptor.GetProperties(this)["Ch" + (i + 1).ToString() + "_Selected"];
            if (pd != null && (bool)pd.GetValue(this))
                pd.SetValue(this, false);
        }

        /// <summary>
        /// Shows _settingsWnd, filled by the row, over the window of the row.
        /// </summary>
        protected void ShowParamWnd(double width, double height)
        {
            _settingsWnd.Width = width;
            _settingsWnd.Height = height;
            _settingsWnd.Owner = Window.GetWindow(this);
            _settingsWnd.Closed += OnSettingsWnd_Closed;
            _settingsWnd.Closed += OnParamWndClosed;
            _settingsWnd.Show();
        }

        #endregion

        #region Events

        private void OnTimerPeriodic_Tick(object sender, EventArgs e)
        {
            try
            {
                Periodic();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, _preName + " Periodic");
            }
        }

        private void OnDevice_ConnectionClosed(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnDevice_ConnectionClosed(sender, e)));
                return;
            }
            Disconnect(false, true);
        }

        private void OnDevice_BrowseCompleted(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnDevice_BrowseCompleted(sender, e)));
                return;
            }
            OnBrowseCompleted();
            if (Connected)
                UpgradeItem();
        }

        #endregion
    }
}
