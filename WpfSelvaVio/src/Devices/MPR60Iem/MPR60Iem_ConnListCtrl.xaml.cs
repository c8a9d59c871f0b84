/*
 * Builds the list row for one MPR60Iem unit, which has a single receiver channel at index 0. The
 * constructor caches the unit's main processor and receiver, prepares one-entry channel flag lists
 * and a live monitor control. The base class then drives the row through the overrides here:
 * Periodic polls status and battery data, device events are marshalled onto the UI thread, and
 * selecting the row shows or hides the live control. The Ch1_* properties are the row's bindable
 * display state, and GetPropertyDict exports them. The context menu opens a single settings
 * window, and Ch1_Editing is set while that window is open.
 */
namespace Wpf_SelvaVio.Devices.MPR60Iem {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using SeldeVo;
    using SeldeVo.MPR60Iem.Data;
    using SeldeVo.MPR60Iem;
    using static Norberio.Protocol.Msg;
    using Wpf_SelvaVio.Plugin;

    public partial class MPR60Iem_ConnListCtrl : ConnListCtrl {
        /// <summary>
        /// Name prefix passed to the base list control.
        /// </summary>
        const string LIST_CTRL_PRE_NAME = nameof(MPR60Iem);
        Proc _proc;
        Receiver _receiver;
        /// <summary>
        /// Counts Periodic calls from 0 to 9 so that battery data is read on one call in ten.
        /// </summary>
        int _readPrescaler;

        /// <summary>
        /// Row of one unit (its single receiver is channel 0); without a device it is built around
        /// a new MPR60Iem and marked Offline.
        /// </summary>
        public MPR60Iem_ConnListCtrl(SeldeVo.MPR60Iem.MPR60Iem device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion) {
            // Without a device the row still needs a processor and a receiver, so a placeholder
            // unit is created and the row is flagged Offline.
            InitializeComponent();
            if (device == null) {
                _device = new SeldeVo.MPR60Iem.MPR60Iem();
                Offline = true;
            } else {
                _device = device;
            }
            // `_proc` and `_receiver` are cached once here, and every later handler, poll and
            // settings call uses them.
            _proc = _device.MainProcessor as Proc;
            _receiver = _proc.Receiver;

            AttachDeviceConnectionEvents(_device);

            // One entry per channel: the only channel starts active and unselected, and
            // ActiveChannels reads these flags.
            _chActive = new List<bool> { true };
            _chSelected = new List<bool> { false };
            // The live control for channel 0 sits at index 0, which matches the channel index that
            // OpenCloseConnection and InitAllChild use.
            _liveMonitorControls.Add(new MPR60IemLive((SeldeVo.MPR60Iem.MPR60Iem)_device, _receiver, this, 0));
            _liveMonitorControls[0].MonitorChanged += OnCtrlMonitorChanged;

            LayoutRoot.ContextMenu = _ctxMenu;
        }
        #region live control attribute
        string _ch1_TunedFreq;
        public string Ch1_TunedFreq {
            get => _ch1_TunedFreq;
            // PropertyChanged is raised only when the text actually changes, so identical status
            // updates cause no binding refresh.
            set { if (!string.Equals(_ch1_TunedFreq, value)) { _ch1_TunedFreq = value; OnPropertyChanged(nameof(Ch1_TunedFreq)); } }
        }
        string _ch1_Name;
        public string Ch1_Name {
            get => _ch1_Name;
            set { if (!string.Equals(_ch1_Name, value)) { _ch1_Name = value; OnPropertyChanged(nameof(Ch1_Name)); } }
        }
        string _ch1_GrCh;
        public string Ch1_GrCh {
            get => _ch1_GrCh;
            set { if (!string.Equals(_ch1_GrCh, value)) { _ch1_GrCh = value; OnPropertyChanged(nameof(Ch1_GrCh)); } }
        }
        string _ch1_Type;
        public string Ch1_Type {
            get => _ch1_Type;
            // This setter has no equality guard, so every assignment raises PropertyChanged.
            set { _ch1_Type = value; OnPropertyChanged(nameof(Ch1_Type)); }
        }
        bool _ch1_Selected;
        public bool Ch1_Selected {
            get => _ch1_Selected;
            set {
                _ch1_Selected = value;
                try {
                    // Opening or closing is done on every assignment, even when the value is
                    // unchanged. A failure is logged, and PropertyChanged is still raised
                    // afterwards, so the bound view follows the new value anyway.
                    OpenCloseConnection(0, _ch1_Selected);
                } catch (Exception ex) {
                    Log.WriteStringToLog(ex);
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
                OnPropertyChanged(nameof(Ch1_Selected));
            }
        }
        bool _ch1_Visible;
        public bool Ch1_Visible {
            get => _ch1_Visible;
            set { _ch1_Visible = value; OnPropertyChanged(nameof(Ch1_Visible)); }
        }
        int _ch1_TypeWarning;
        /// <summary>
        /// Holds the current view status as an int, written by _SetViewStatus.
        /// </summary>
        public int Ch1_TypeWarning {
            get => _ch1_TypeWarning;
            set { _ch1_TypeWarning = value; OnPropertyChanged(nameof(Ch1_TypeWarning)); }
        }
        bool _Ch1_Editing;
        public bool Ch1_Editing {
            get => _Ch1_Editing;
            set {
                if (_Ch1_Editing != value) {
                    _Ch1_Editing = value;
                    OnPropertyChanged(nameof(Ch1_Editing));
                }
            }
        }
        bool _Ch1_Clicked;
        public bool Ch1_Clicked {
            get => _Ch1_Clicked;
            set {
                if (_Ch1_Clicked != value) {
                    _Ch1_Clicked = value;
                    OnPropertyChanged(nameof(Ch1_Clicked));
                    // The base class is told about the click only when the value changes.
                    SetClicked(0, value);
                }
            }
        }
        #endregion

        #region BaseClass Method
        protected override void Periodic() {
            // Nothing is polled while disconnected or during a firmware upgrade.
            if (Connected) {
                if (IsFwUpgradeRunning()) {
                    return;
                }
                // The extended status is read explicitly only when no stream is delivering it.
                Streaming = IsStreamingRequired();
                if (!Streaming) {
                    _proc.SendCmd_ReadStatusExt();
                }
                switch (_readPrescaler) {
                    case 0:
                        _proc.ReadBatteryData();
                    break;
                }
                // Example: the first call reads the battery (prescaler 0), calls 2 to 10 skip it,
                // and the 11th call reads it again.
                if (++_readPrescaler == 10) { _readPrescaler = 0; }
            }
        }
        #endregion

        /// <summary>               
        /// List of selected Channel
        /// </summary>
        public List<object> ActiveChannels {
            // Returns the boxed indices of the processor's channels whose `_chActive` flag is set.
            // With the single true flag and one channel, the result is { 0 }.
            get {
                List<object> activeCh = new List<object>();
                for (int CurChId = 0; CurChId < _proc.Channels.Count; CurChId++) {
                    if (_chActive[CurChId]) {
                        activeCh.Add(CurChId);
                    }
                }
                return activeCh;
            }
        }

        #region Derived from abstrac and Public method
        /// <summary>
        /// The row counts as monitored while its channel is selected.
        /// </summary>
        public override bool Monitored => _ch1_Selected;

        protected override void _Disconnect() {
            // Auto status is switched off only when it is enabled. The connection is flushed
            // first, and a flush failure is logged and handled without skipping the disable
            // command.
            if (_proc.AutoStatus.Enabled) {
                try {
                    ((IDeviceConnection)_device).FlushConnection();
                } catch (Exception exc) {
                    Log.WriteStringToLog(exc);
                    ExceptionHandler.Handle(exc);
                }
                _proc.SendCmd_WriteAutoStatus(false, 0);
            }
        }
        protected override void _AttachEvents() {
            // Channel events are attached as well as processor events, and _DetachEvents removes
            // the same set.
            _proc.DataChanged += new DataChangedEventHandler(On_DeviceDataChanged);
            _proc.ErrorResponse += new ErrorEventHandler(On_ErrorResponse);
            foreach (Channel ch in _proc.Channels) {
                ch.DataChanged += new DataChangedEventHandler(On_ChannelDataChanged);
            }
        }
        protected override void _DetachEvents() {
            // A new delegate built from the same method compares equal, so `-=` removes the
            // handler added in _AttachEvents.
            _proc.DataChanged -= new DataChangedEventHandler(On_DeviceDataChanged);
            _proc.ErrorResponse -= new ErrorEventHandler(On_ErrorResponse);
            foreach (Channel ch in _proc.Channels) {
                ch.DataChanged -= new DataChangedEventHandler(On_ChannelDataChanged);
            }
        }
        protected override void _Close() {
            // Closing deselects the channel, which also hides its live control through the
            // Ch1_Selected setter.
            Ch1_Selected = false;
        }
        #endregion

        #region Protected method
        protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e) {
            // Device events can arrive on a non-UI thread. The call is re-queued asynchronously on
            // the dispatcher, and the base handler only ever runs on the UI thread.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            _OnNetv21_DeviceDataChanged(sender, e);
        }
        void On_ChannelDataChanged(object sender, DataChangedEventArgs e) {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => On_ChannelDataChanged(sender, e)));
                return;
            }
        }
        protected void OpenCloseConnection(int i_ch, bool isChecked) {
            // Shows or hides the live control for channel `i_ch`, according to whether it is
            // selected.
            ShowHideLiveControl(i_ch, isChecked, _proc.Channels[i_ch]);
        }
        protected override void _SetViewStatus(object sender, bool ovr) {
            // A status is applied when it is Normal, when it has no sender, or when it comes from
            // the main processor, so warnings raised by other senders are not shown here.
            if ((_viewStatus == ViewStatus.Normal) || (sender == null) || (sender == _device.MainProcessor)) {
                ((MPR60IemLive)_liveMonitorControls[0]).SetViewStatus(_viewStatus, ovr);
                // The enum is stored as an int so the view can bind to the warning level.
                Ch1_TypeWarning = (int)_viewStatus;
            }
        }
        protected override void InitCheckAllChild() { }
        protected override void CheckAllChild() {
            try {
                if (Connected) {
                    // Selecting the channel opens its live control; nothing happens while
                    // disconnected.
                    Ch1_Selected = true;
                }
            } catch (Exception ex) {
                Log.WriteStringToLog(ex);
                // On failure the user sees a dialog whose caption names the model and serial
                // number.
                MessageBox.Show("Error enabling live controls"
                    , $"{SeldeVo.WDevice.GetDeviceModelName(_device.DeviceModel)} {_device.Serial.Value}"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Hand

                );
            }
        }
        protected override void InitAllChild() {
            try {
                if (Connected) {
                    // Each non-null live control is initialised with the device and with the
                    // channel at the same index. Errors are only logged.
                    for (int i_ch = 0; i_ch < _liveMonitorControls.Count; i_ch++) {
                        if (_liveMonitorControls[i_ch] != null) {
                            _liveMonitorControls[i_ch].Init(_device, _proc.Channels[i_ch]);
                        }
                    }
                }
            } catch (Exception ex) {
                Log.WriteStringToLog(ex);
            }
        }
        protected override void UpgradeItem() { }
        protected override void OnBrowseCompleted() { }
        #endregion

        #region Device Mrthod
        public override int GetChannelsNumber() {
            // Returns 1 whenever a device is present, and the constructor always assigns one.
            if (_device != null) {
                return 1;
            } else {
                return base.GetChannelsNumber();
            }
        }

        #endregion

        #region Process Gui from Base Class 
        public override Dictionary<string, object> GetPropertyDict() {
            // The keys are the property names, so the values can be matched back to the bound
            // properties.
            Dictionary<string, object> ret = new Dictionary<string, object>();
            ret.Add(nameof(Serial), this.Serial);
            ret.Add(nameof(Ch1_TunedFreq), Ch1_TunedFreq);
            ret.Add(nameof(Ch1_Name), Ch1_Name);
            ret.Add(nameof(Ch1_GrCh), Ch1_GrCh);
            ret.Add(nameof(Ch1_Type), Ch1_Type);
            return ret;
        }
        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e) {
            // The settings window is built only once; later calls restore it or bring it to the
            // front.
            if (_settingsWnd == null) {
                _settingsWnd = new DeviceSettingsWnd {
                    Device = _device,
                    MultipleColumnMinWidth = 120
                };

                // One ParamName instance serves as the common header for RF, SQUELCH, AUDIO and
                // EQUALIZER, because `_auLocalCHeader` refers to the same object.
                var _rfLocalCHeader = new Settings.ParamName();
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RF", Title = "Radio frequency settings", TypeName = "Wpf_SelvaVio.Devices.MPR60Iem.Settings.ParamRf", Level = 0, ChannelsNum = 1, CommonHeader = _rfLocalCHeader });
                // Level 1 with a ParentHeader nests SQUELCH under RF; EQUALIZER is nested under
                // AUDIO the same way.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SQUELCH", Title = "Squelch settings", TypeName = "Wpf_SelvaVio.Devices.MPR60Iem.Settings.ParamSquelch", Level = 1, ParentHeader = "RF", ChannelsNum = 1, CommonHeader = _rfLocalCHeader });
                var _auLocalCHeader = _rfLocalCHeader;
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "AUDIO", Title = "Audio settings", TypeName = "Wpf_SelvaVio.Devices.MPR60Iem.Settings.ParamAudio", Level = 0, ChannelsNum = 1, CommonHeader = _auLocalCHeader });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "EQUALIZER", Title = "Graphic equalizer settings", TypeName = "Wpf_SelvaVio.Devices.MPR60Iem.Settings.ParamEq", Level = 1, ParentHeader = "AUDIO", ChannelsNum = 1, CommonHeader = _auLocalCHeader });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Miscellaneous settings", TypeName = "Wpf_SelvaVio.Devices.MPR60Iem.Settings.ParamPanel", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.MPR60Iem.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });

                _settingsWnd.ChannelsNum = this._proc.Channels.Count;

                ShowParamWnd(880, 780);
                // The row is marked as being edited while the window is open; both close handlers
                // clear the flag.
                this.Ch1_Editing = true;
            } else {
                if (_settingsWnd.WindowState == WindowState.Minimized) {
                    _settingsWnd.WindowState = WindowState.Normal;
                } else {
                    _settingsWnd.Focus();
                }
            }
        }
        protected override void OnSettingsWnd_Closed(object sender, EventArgs e) {
            base.OnSettingsWnd_Closed(sender, e);
            this.Ch1_Editing = false;
        }
        protected override void OnParamWndClosed(object sender, EventArgs e) {
            base.OnParamWndClosed(sender, e);
            this.Ch1_Editing = false;
        }
        #endregion

        void UpdateName(string name) {
            Ch1_Name = name;
        }
        void UpdateTunedFreq(uint freq) {
            // The value is cast to int before formatting.
            Ch1_TunedFreq = Formatter.FreqMHz((int)freq, true, 3);
        }
        void UpdateGrCh(IList<byte> grCh) {
            // Reads only the first two bytes, so `grCh` must contain at least two elements, and
            // formats them together with the processor's sync and free group values.
            Ch1_GrCh = Formatter.GrCh(grCh[0], grCh[1], _proc.SyncGroup, _proc.FreeGroup);
        }
    }
}
