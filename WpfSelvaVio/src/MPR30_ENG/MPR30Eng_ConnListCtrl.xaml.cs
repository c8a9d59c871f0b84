/*
 * Shows one MPR30Eng receiver as a single-channel row in the connection list, with name, tuned
 * frequency, group/channel and a live monitor control. When online, the bound getters read
 * straight from the receiver, so device events mostly just raise property-changed notifications.
 * When offline, the getters return cached strings. The constructor builds a one-entry channel
 * state and a single live control at index 0. Base-class hooks then attach device events, open or
 * close that live control through Ch1_Selected, and refresh values on UpgradeItem. The context
 * menu opens a settings window with five pages and tracks it through Ch1_Editing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SeldeVo;
using SeldeVo.MPR30Eng;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR30_ENG
{
    public partial class MPR30Eng_ConnListCtrl : ConnListCtrl
    {
        #region Constants

        const string LIST_CTRL_PRE_NAME = "MPR30Eng";

        #endregion

        #region Members

        /// <summary>
        /// Cached display strings. The getters return them as they are while Offline, and overwrite
        /// them from the receiver otherwise.
        /// </summary>
        private string _ch_TunedFreq;
        private string _ch_GrCh;
        private bool _ch1_Selected;
        private bool _ch1_Visible;
        private int _ch1_TypeWarning;
        private bool _Ch1_Editing;
        private bool _Ch1_Clicked;
        private string _ch_Name = "";
        private string _ch_Type = "Tx1";

        #endregion

        #region Constructor

        /// <summary>
        /// A null device yields a placeholder device and sets Offline, so every getter falls back
        /// to the cached fields instead of querying hardware.
        /// </summary>
        public MPR30Eng_ConnListCtrl(SeldeVo.MPR30Eng.MPR30Eng device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            InitializeComponent();

            if (device != null)
            {
                _device = device;
            }
            else
            {
                _device = new SeldeVo.MPR30Eng.MPR30Eng();
                Offline = true;
            }

            // Both lists get exactly one entry, for channel 0. ActiveChannels and
            // InitCheckAllChild index [0] and rely on it existing.
            _chActive = new List<bool>();
            _chSelected = new List<bool>();

            Ch1_Type = "Rx";
            _chActive.Add(true);
            _chSelected.Add(false);

            // The single live control is bound to the main processor's receiver, with channel
            // index 0. Its monitor changes are routed to the base handler.
            _liveMonitorControls.Add(new MPR30EngLive((SeldeVo.MPR30Eng.MPR30Eng)_device, ((TIProc)_device.MainProcessor).Receiver, this, 0));
            _liveMonitorControls[0].MonitorChanged += OnCtrlMonitorChanged;

            LayoutRoot.ContextMenu = _ctxMenu;
        }

        #endregion

        #region Properties

        public string Ch1_TunedFreq
        {
            // Online, each read formats the receiver's current frequency and stores it, so the
            // result reflects the device even without a notification. Offline, it returns whatever
            // was last assigned.
            get
            {
                if (!Offline && _device != null)
                {
                    Rx receiver = ((TIProc)_device.MainProcessor).Receiver;
                    _ch_TunedFreq = Formatter.FreqMHz(receiver.TunedFreq.FreqHz, true, 3);
                }
                return _ch_TunedFreq;
            }
            set
            {
                _ch_TunedFreq = value;
                OnPropertyChanged("Ch1_TunedFreq");
            }
        }

        public string Ch1_Name
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Rx receiver = ((TIProc)_device.MainProcessor).Receiver;
                    _ch_Name = receiver.Name.Value;
                }
                return _ch_Name;
            }
            set
            {
                _ch_Name = value;
                OnPropertyChanged("Ch1_Name");
            }
        }

        /// <summary>
        /// Combines the receiver's tuned group and channel with the processor's sync group through
        /// Formatter.GrCh. As with the other getters, it caches the result for offline use.
        /// </summary>
        public string Ch1_GrCh
        {
            get
            {
                if (!Offline && _device != null)
                {
                    TIProc proc = (TIProc)_device.MainProcessor;
                    Rx receiver = proc.Receiver;
                    _ch_GrCh = Formatter.GrCh(receiver.TunedChannel.Group, receiver.TunedChannel.Channel, proc.SyncGroup);
                }
                return _ch_GrCh;
            }
            set
            {
                _ch_GrCh = value;
                OnPropertyChanged("Ch1_GrCh");
            }
        }

        public string Ch1_Type
        {
            get { return _ch_Type; }
            set
            {
                _ch_Type = value;
                OnPropertyChanged("Ch1_Type");
            }
        }

        public bool Ch1_Selected
        {
            get { return _ch1_Selected; }
            // The field is set before OpenCloseConnection runs, so Monitored already reports the
            // new state. A failure to show or hide the live control is logged and breaks into the
            // exception handler. The change notification is still raised afterwards.
            set
            {
                _ch1_Selected = value;
                try
                {
                    OpenCloseConnection(0, _ch1_Selected);
                }
                catch (Exception exc)
                {
                    Norberio.Common.Log.TraceException(exc, "");
                    Log.WriteStringToLog(exc, "Ch1_Selected");
                    ExceptionHandler.Break();
                }
                OnPropertyChanged("Ch1_Selected");
            }
        }

        public bool Ch1_Visible
        {
            get { return _ch1_Visible; }
            set
            {
                _ch1_Visible = value;
                OnPropertyChanged("Ch1_Visible");
            }
        }

        public int Ch1_TypeWarning
        {
            get { return _ch1_TypeWarning; }
            set
            {
                _ch1_TypeWarning = value;
                OnPropertyChanged("Ch1_TypeWarning");
            }
        }

        public bool Ch1_Editing
        {
            get { return _Ch1_Editing; }
            // Notifies only on an actual change, so repeated true or false assignments from the
            // settings window open and close paths stay silent.
            set
            {
                if (_Ch1_Editing != value)
                {
                    _Ch1_Editing = value;
                    OnPropertyChanged("Ch1_Editing");
                }
            }
        }

        public bool Ch1_Clicked
        {
            get { return _Ch1_Clicked; }
            set
            {
                // On a real change, the base SetClicked is told about channel 0 after the
                // notification.
                if (_Ch1_Clicked != value)
                {
                    _Ch1_Clicked = value;
                    OnPropertyChanged("Ch1_Clicked");
                    SetClicked(0, value);
                }
            }
        }

        public List<object> ActiveChannels
        {
            // Returns a new list each time, containing the boxed index 0 when channel 0 is active
            // and otherwise empty.
            get
            {
                List<object> channels = new List<object>();
                if (_chActive[0])
                    channels.Add(0);
                return channels;
            }
        }

        public override bool Monitored
        {
            get { return _ch1_Selected; }
        }

        #endregion

        #region Connection handling

        /// <summary>
        /// Streaming is re-evaluated only while connected. It is left untouched during a firmware
        /// upgrade.
        /// </summary>
        protected override void Periodic()
        {
            if (Connected)
            {
                if (IsFwUpgradeRunning())
                    return;

                Streaming = IsStreamingRequired();
            }
        }

        protected override void _Disconnect()
        {
            // Auto status is turned off only if it is currently enabled. A failed flush is logged
            // and handled, and the disable command is still sent after it.
            TIProc proc = (TIProc)_device.MainProcessor;
            if (proc.AutoStatus.Enabled)
            {
                try
                {
                    ((IDeviceConnection)_device).FlushConnection();
                }
                catch (Exception exc)
                {
                    Log.WriteStringToLog(exc, "_Disconnect");
                    ExceptionHandler.Handle(exc, true);
                }
                proc.SendCmd_WriteAutoStatus(false, 0);
            }
        }

        /// <summary>
        /// Subscribes the same handlers that _DetachEvents removes. The two must stay symmetric, or
        /// handlers would run twice or linger after detach.
        /// </summary>
        protected override void _AttachEvents()
        {
            TIProc proc = (TIProc)_device.MainProcessor;
            proc.DataChanged += On_DeviceDataChanged;
            proc.ErrorResponse += On_ErrorResponse;
            proc.Receiver.DataChanged += On_ReceiverDataChanged;
        }

        protected override void _DetachEvents()
        {
            TIProc proc = (TIProc)_device.MainProcessor;
            proc.DataChanged -= On_DeviceDataChanged;
            proc.ErrorResponse -= On_ErrorResponse;
            proc.Receiver.DataChanged -= On_ReceiverDataChanged;
        }

        protected override void _Close()
        {
            Ch1_Selected = false;
        }

        #endregion

        #region DevData Handler

        protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            // Device events can arrive off the UI thread. The call re-posts itself through the
            // dispatcher and returns, so the body below only runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }

            // The shared NETv2 handler gets the first look. When it returns true, the command is
            // considered handled and the switch is skipped.
            if (_OnNetv2_DeviceDataChanged(sender, e))
                return;

            TIProc proc = (TIProc)_device.MainProcessor;
            switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
            {
                case Norberio.Protocol.NETv2Msg.Cmd.ERRORS:
                    if (Connected)
                        UpdateErrors(proc.Errors, "");
                    break;
            }
        }

        private void On_ReceiverDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_ReceiverDataChanged(sender, e)));
                return;
            }

            // NAME assigns through the setter, which caches the name and notifies. For channel and
            // frequency, only a notification is raised, because the getters re-read the receiver
            // when online.
            switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
            {
                case Norberio.Protocol.NETv2Msg.Cmd.NAME:
                    Ch1_Name = ((Rx)sender).Name.ToString();
                    break;
                case Norberio.Protocol.NETv2Msg.Cmd.TUNECHANNEL:
                    OnPropertyChanged("Ch1_GrCh");
                    break;
                case Norberio.Protocol.NETv2Msg.Cmd.TUNEFREQUENCY:
                    OnPropertyChanged("Ch1_TunedFreq");
                    break;
            }
        }

        #endregion

        #region Live controls

        protected void OpenCloseConnection(int i_ch, bool isChecked)
        {
            // The receiver is always the target. The trailing -1 is passed through unchanged to
            // the base ShowHideLiveControl.
            ShowHideLiveControl(i_ch, isChecked, ((TIProc)_device.MainProcessor).Receiver, -1);
        }

        protected override void _SetViewStatus(object sender, bool ovr)
        {
            // The status is applied when it is 0, when there is no sender, or when the sender is
            // the main processor or the live control's own channel. Events from any other source
            // are ignored.
            if (_viewStatus == 0 || sender == null || sender == _device.MainProcessor || _liveMonitorControls[0].Channel == sender)
            {
                ((MPR30EngLive)_liveMonitorControls[0]).SetViewStatus(_viewStatus, ovr);
                Ch1_TypeWarning = (int)_viewStatus;
            }
        }

        protected override void InitCheckAllChild()
        {
            try
            {
                if (_liveMonitorControls != null)
                {
                    // A pending selection flag is consumed (cleared) before Ch1_Selected is set,
                    // so the live control is opened once. A monitor that is already running also
                    // forces selection.
                    if (_chSelected[0])
                    {
                        _chSelected[0] = false;
                        Ch1_Selected = true;
                    }
                    if (_liveMonitorControls[0].Monitored)
                        Ch1_Selected = true;
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "InitCheckAllChild");
            }
        }

        /// <summary>
        /// Connected devices get channel 0 selected, which opens the live control. A failure shows
        /// an error box titled with the model name and serial.
        /// </summary>
        protected override void CheckAllChild()
        {
            try
            {
                if (Connected)
                    Ch1_Selected = true;
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "CheckAllChild");
                MessageBox.Show("Error enabling live controls",
                    string.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void InitAllChild()
        {
            try
            {
                // Initialises the live control with the device and its receiver, but only while
                // connected. Errors are only logged.
                if (Connected)
                    _liveMonitorControls[0].Init(_device, ((TIProc)_device.MainProcessor).Receiver);
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "InitAllChild");
            }
        }

        protected override void UpgradeItem()
        {
            try
            {
                // Pushes fresh receiver values through the setters so that bound views receive
                // notifications. If the channel is selected, the live control is shown again for
                // the receiver.
                if (Connected)
                {
                    TIProc proc = (TIProc)_device.MainProcessor;
                    Rx receiver = proc.Receiver;

                    Ch1_Name = receiver.Name.Value;
                    Ch1_TunedFreq = Formatter.FreqMHz(receiver.TunedFreq.FreqHz, true, 3);
                    Ch1_GrCh = Formatter.GrCh(receiver.TunedChannel.Group, receiver.TunedChannel.Channel, proc.SyncGroup);

                    if (Ch1_Selected)
                        OnShowLiveCtrl(_liveMonitorControls[0], receiver, 0, -1);
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "UpgradeItem");
                MessageBox.Show("Error refresh connection control",
                    string.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void OnBrowseCompleted()
        {
        }

        #endregion

        #region Exported functions

        public override int GetChannelsNumber()
        {
            // Reports one channel whenever a device object is present. Because the constructor
            // always assigns one, the base value is used only when _device is null.
            if (_device != null)
                return 1;

            return base.GetChannelsNumber();
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Values are read through the property getters, so online they are taken from the
            // device at the moment of the call.
            return new Dictionary<string, object>()
            {
                { "Serial", Serial },
                { "Ch1_TunedFreq", Ch1_TunedFreq },
                { "Ch1_Name", Ch1_Name },
                { "Ch1_GrCh", Ch1_GrCh },
                { "Ch1_Type", Ch1_Type }
            };
        }

        #endregion

        #region Settings window

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The first call builds the window with five pages, shows it at 640 by 560 and marks
            // the channel as being edited. Later calls only restore a minimized window or focus
            // the existing one.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd() { Device = _device, MultipleColumnMinWidth = 120 };
                _settingsWnd.HeaderTypeName = "Wpf_SelvaVio.MPR30_ENG.Settings.ParamName";

                _settingsWnd.Settings.Add(new DeviceSettingsDescr() { Header = "RF", Title = "Radio frequency settings", TypeName = "Wpf_SelvaVio.MPR30_ENG.Settings.ParamRf", Level = 0, ChannelsNum = 1, HasChHeader = true });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr() { Header = "AUDIO", Title = "Audio settings", TypeName = "Wpf_SelvaVio.MPR30_ENG.Settings.ParamAudio", Level = 0, ChannelsNum = 1, HasChHeader = true });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr() { Header = "PRESETS", Title = "Load / store presets", TypeName = "Wpf_SelvaVio.MPR30_ENG.Settings.ParamPreset", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr() { Header = "PANEL", Title = "Panel settings", TypeName = "Wpf_SelvaVio.MPR30_ENG.Settings.ParamPanel", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr() { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.MPR30_ENG.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });
                _settingsWnd.ChannelsNum = 1;

                ShowParamWnd(640, 560);
                Ch1_Editing = true;
                return;
            }

            if (_settingsWnd.WindowState == WindowState.Minimized)
            {
                _settingsWnd.WindowState = WindowState.Normal;
                return;
            }

            _settingsWnd.Focus();
        }

        /// <summary>
        /// Both close paths clear Ch1_Editing after the base handling, so the editing indicator
        /// ends however the window goes away.
        /// </summary>
        protected override void OnSettingsWnd_Closed(object sender, EventArgs e)
        {
            base.OnSettingsWnd_Closed(sender, e);
            Ch1_Editing = false;
        }

        protected override void OnParamWndClosed(object sender, EventArgs e)
        {
            base.OnParamWndClosed(sender, e);
            Ch1_Editing = false;
        }

        #endregion
    }
}
