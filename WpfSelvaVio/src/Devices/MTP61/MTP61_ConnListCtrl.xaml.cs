/*
 * Shows one single-channel transmitter device as a row in a connection list and keeps its bound
 * Ch1_ properties in step with it. The constructor binds to the device's main processor and
 * transmitter, or to a new offline device when none is given. Online, the frequency, name and
 * group/channel getters read live parameter values; offline, they return cached strings. Periodic
 * polls status and battery data. Device, parameter and channel events are moved to the UI
 * dispatcher before they raise property changes, and PluginDevice builds the control for matching
 * device models.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Norberio.Common;
using Microsoft.Win32;
using SeldeVo;
using Wpf_SelvaVio.Plugin;
using Brarolio.Core.DataList;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Devices.MTP61
{
    /// <summary>
    /// Interaction logic for MTP61_ConnListCtrl.xaml
    /// </summary>
    public partial class MTP61_ConnListCtrl : ConnListCtrl
    {
        #region PRIVATE VARIABLES

        private const string LIST_CTRL_PRE_NAME = "MTP61";
        private SeldeVo.MTP61.Proc _proc;
        private SeldeVo.MTP61.Transmitter _transmitter;
        /// <summary>
        /// Tick counter for Periodic, running 0 to 9, so that the slower reads happen once every
        /// ten ticks.
        /// </summary>
        private int _readPrescaler = 0;

        /// <summary>
        /// Cached display values. The live getters overwrite them when online, and offline the
        /// getters return these as they were last set.
        /// </summary>
        private string _ch1_TunedFreq;
        private string _ch1_Name = "";
        private string _ch1_GrCh;
        private string _ch1_Type = "TX";
        private bool _ch1_Selected;
        private bool _ch1_Visible;
        private int _ch1_TypeWarning;

        #endregion PRIVATE VARIABLES

        #region CONSTRUCTION

        // Constructor
        public MTP61_ConnListCtrl(SeldeVo.MTP61.MTP61 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            InitializeComponent();

            this.AUTOSTATUS_MS = 250;

            // With no device the control still gets a device object of the right type, so _proc
            // and _transmitter below are never taken from a null device; Offline keeps the getters
            // off its parameters.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MTP61.MTP61();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as SeldeVo.MTP61.Proc;
            _transmitter = _proc.Transmitter;
            this.AttachDeviceConnectionEvents(this._device);

            // One entry per processor channel: every channel starts active and unselected.
            // ActiveChannels indexes these lists with the channel count, so they must stay the
            // same length as _proc.Channels.
            _chActive = new List<bool>();
            _chSelected = new List<bool>();

            Ch1_Type = "TX";
            for (int i = 0; i < _proc.Channels.Count; i++)
            {
                _chActive.Add(true);
                _chSelected.Add(false);
            }

            LayoutRoot.ContextMenu = _ctxMenu;
            this.CanBeLiveMonitored = false;
        }
        #endregion CONSTRUCTION

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The parameter's double value is cast to int before formatting, so any fractional part is
        /// dropped. Reading the getter while online also refreshes the cache, but it raises no
        /// change notification; Parameter_ValueChanged does that.
        /// </summary>
        public string Ch1_TunedFreq { get { if (!Offline && _device != null) _ch1_TunedFreq = Formatter.FreqMHz((int)_transmitter.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.TUNED_FREQ].GetDoubleValue(), true, 3); return _ch1_TunedFreq; } set { _ch1_TunedFreq = value; OnPropertyChanged("Ch1_TunedFreq"); } }
        public string Ch1_Name { get { if (!Offline && _device != null) _ch1_Name = _transmitter.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.NAME].GetStringValue(); return _ch1_Name; } set { _ch1_Name = value; OnPropertyChanged("Ch1_Name"); } }
        /// <summary>
        /// Group and channel come from two separate parameters and are formatted together with the
        /// processor's sync group, so a change to either one is reported under this single name.
        /// </summary>
        public string Ch1_GrCh { get { if (!Offline && _device != null) _ch1_GrCh = Formatter.GrCh((int)_transmitter.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.GROUP].GetDoubleValue(), (int)_transmitter.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.CHANNEL].GetDoubleValue(), _proc.SyncGroup); return _ch1_GrCh; } set { _ch1_GrCh = value; OnPropertyChanged("Ch1_GrCh"); } }
        public string Ch1_Type { get { return _ch1_Type; } set { _ch1_Type = value; OnPropertyChanged("Ch1_Type"); } }
        /// <summary>
        /// Setting this always tries to open or close the connection for channel index 0. An
        /// exception there is logged and handled, and the change notification is still raised
        /// afterwards.
        /// </summary>
        public bool Ch1_Selected { get { return _ch1_Selected; } set { _ch1_Selected = value; try { this.OpenCloseConnection(0, _ch1_Selected); } catch (Exception ex) { Log.WriteStringToLog(ex, "Ch1_Selected"); Norberio.Common.Log.TraceException(ex, ""); ExceptionHandler.Break(); } OnPropertyChanged("Ch1_Selected"); } }
        public bool Ch1_Visible { get { return _ch1_Visible; } set { _ch1_Visible = value; OnPropertyChanged("Ch1_Visible"); } }
        public int Ch1_TypeWarning { get { return _ch1_TypeWarning; } set { _ch1_TypeWarning = value; OnPropertyChanged("Ch1_TypeWarning"); } }

        #region CHANNEL_EDITING
        private bool _Ch1_Editing = false;
        public bool Ch1_Editing

        {
            get
            {
                return _Ch1_Editing;
            }
            set
            {
                // The notification is raised only on a real change, so setting the same value
                // again from both close handlers sends nothing.
                if (_Ch1_Editing != value)
                {
                    _Ch1_Editing = value;

                    this.OnPropertyChanged("Ch1_Editing");
                }
            }
        }
        #endregion

        #region CHANNEL_CLICKING
        private bool _Ch1_Clicked = false;
        public bool Ch1_Clicked

        {
            get
            {
                return _Ch1_Clicked;
            }
            set
            {
                // SetClicked(0, value) runs only when the value actually changes, after the change
                // notification.
                if (_Ch1_Clicked != value)
                {
                    _Ch1_Clicked = value;
                    this.OnPropertyChanged("Ch1_Clicked");
                    SetClicked(0, value);
                }
            }
        }
        #endregion
        #endregion PUBLIC PROPERTIES

        #region PROTECTED OVERRIDES

        protected override void Periodic()
        {
            // Nothing is polled while disconnected or while a firmware upgrade runs.
            if (Connected)
            {
                if (IsFwUpgradeRunning())
                    return;

                // When the device is a child of a composite device, streaming is only ever
                // switched on here, never off. A standalone device follows IsStreamingRequired on
                // every tick.
                if ((_device as ICompositeChildDevice).ParentDevice != null)
                {
                    if (!Streaming)
                        Streaming = true;
                }
                else
                    Streaming = IsStreamingRequired();

                // The extended status is requested only when not streaming.
                if (!Streaming)
                    _proc.SendCmd_ReadStatusExt();

                // With the counter going 0,1,…,9, the panel-lock flag is read at 0 and battery
                // temperature at 2, so each is read once per ten ticks, two ticks apart.
                switch (_readPrescaler)
                {
                    case 0:
                        _proc.SendCmd_DataListReadData(_proc.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.PANEL_LOCKED]);
                        break;
                    case 2:
                        _proc.SendCmd_DataListReadData(_proc.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.BAT_TEMP]);
                        break;
                    default:
                        break;
                }

                // Battery level and remaining time are read on every connected tick that is not
                // skipped by a firmware upgrade.
                _proc.SendCmd_DataListReadData(_proc.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.BAT_LEVEL]);
                _proc.SendCmd_DataListReadData(_proc.Parameters[(uint)SeldeVo.MTP61.DataId.UserBasic.BAT_TIME]);

                // Increment and wrap: after tick 9 the counter reaches 10 and goes back to 0.
                if (++_readPrescaler == 10)
                    _readPrescaler = 0;
            }
        }

        public List<Object> ActiveChannels
        {
            get
            {
                // Indexes are boxed as objects. Since the constructor marks every channel active,
                // this yields 0 to Count-1 unless _chActive is changed elsewhere.
                List<Object> active_idx = new List<Object>();

                for (int i = 0; i < _proc.Channels.Count; i++)
                {
                    if (_chActive[i])
                        active_idx.Add(i);
                }

                return active_idx;
            }
        }

        public override bool Monitored
        {
            get
            {
                // Monitoring state follows the channel 1 selection only.
                return _ch1_Selected;
            }
        }

        #endregion

        #region PROTECTED METHODS
        protected override void _Disconnect()
        {
            // Only when auto-status is on: pending traffic is flushed first, and auto-status is
            // switched off even if the flush throws, since the exception is caught and handled.
            if (_proc.AutoStatus.Enabled)
            {
                try
                {
                    (_device as IDeviceConnection).FlushConnection();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "_Disconnect");
                    ExceptionHandler.Handle(ex, true);
                }
                _proc.SendCmd_WriteAutoStatus(false);
            }
        }
       
        protected override void _AttachEvents()
        {
            _proc.DataChanged += On_DeviceDataChanged;
            _proc.ErrorResponse += On_ErrorResponse;

            // Each parameter's PropertyChanged feeds Parameter_ValueChanged, which turns value
            // changes into Ch1_ notifications.
            foreach (var v in _proc.Parameters.Values)
                v.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);

            foreach (var ch in _proc.Channels)
                ch.DataChanged += On_ChannelDataChanged;
        }

        protected override void _DetachEvents()
        {
            _proc.DataChanged -= On_DeviceDataChanged;
            _proc.ErrorResponse -= On_ErrorResponse;

            // Removing a freshly built delegate works, because delegates to the same method on the
            // same target compare equal. This must mirror _AttachEvents exactly, or handlers stay
            // attached.
            foreach (var v in _proc.Parameters.Values)
                v.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);

            foreach (var ch in _proc.Channels)
                ch.DataChanged -= On_ChannelDataChanged;
        }

        protected override void _Close()
        {
            // Going through the property rather than the field runs OpenCloseConnection and raises
            // the change notification.
            this.Ch1_Selected = false;
        }


        #endregion PROTECTED OVERRIDES

        #region PRIVATE METHODS

        protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Events can come from non-UI threads. BeginInvoke queues the same call on the
                // dispatcher and returns at once.
                Dispatcher.BeginInvoke(new System.Action(() => { this.On_DeviceDataChanged(sender, e); }));
                return;
            }
            // The shared handler gets the event first. Only when it returns false does this
            // control react itself, refreshing errors on an auto-status control response.
            if (!this._OnNetv21_DeviceDataChanged(sender, e))
            {
                if (e.Group == (byte)Norberio.Protocol.NETv21Msg.Group.Control)
                { // Control
                    switch (e.Command)
                    {
                        case (byte)Norberio.Protocol.NETv21Msg.Command.Control_Autostatus:
                            this.UpdateErrors(_proc.Errors, "");
                            break;
                    }
                }
            }
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Unlike the other handlers this uses the synchronous Invoke, so the thread
                // raising the parameter change waits until the notification has been raised on the
                // UI thread.
                Dispatcher.Invoke(new System.Action(() => { Parameter_ValueChanged(sender, e); }));
                return;
            }
            var prm = sender as Parameter;
            if (prm != null)
            {
                // Index + 1 builds the property name, so a single parameter (Index -1) and index 0
                // map to a Ch1_ property here. Other indexes raise names no property on this control has.
                if (prm.ID == (uint)SeldeVo.MTP61.DataId.UserBasic.NAME)
                    OnPropertyChanged(string.Format("Ch{0}_Name", Math.Max(prm.Index, 0) + 1));
                else if (prm.ID == (uint)SeldeVo.MTP61.DataId.UserBasic.GROUP || prm.ID == (uint)SeldeVo.MTP61.DataId.UserBasic.CHANNEL)
                    OnPropertyChanged(string.Format("Ch{0}_GrCh", Math.Max(prm.Index, 0) + 1));
                else if (prm.ID == (uint)SeldeVo.MTP61.DataId.UserBasic.TUNED_FREQ)
                    OnPropertyChanged(string.Format("Ch{0}_TunedFreq", Math.Max(prm.Index, 0) + 1));
            }
        }


        private void On_ChannelDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Queued to the UI thread like the device handler.
                Dispatcher.BeginInvoke(new System.Action(() => { this.On_ChannelDataChanged(sender, e); }));
                return;
            }

            if (e.Group == (byte)Norberio.Protocol.NETv21Msg.Group.Control)
            {
                switch (e.Command)
                {
                }
            }
        }

        protected void OpenCloseConnection(int i_ch, bool isChecked)
        {
        }

        protected override void _SetViewStatus(object sender, bool ovr)
        {
            // The view status is copied into the warning when it is zero, when there is no sender,
            // or when the sender is this device's main processor. Nonzero statuses from other
            // senders are ignored.
            if (((_viewStatus == 0) || (sender == null)) || (sender == (_device.MainProcessor as SeldeVo.MTP61.Proc)))
                this.Ch1_TypeWarning = (int)_viewStatus;
        }


        #endregion

        #region OVERRIDES

        protected override void InitCheckAllChild()
        {
        }

        protected override void CheckAllChild()
        {
            try
            {
                // Only selects channel 1 while connected. A failure is logged and shown in a
                // message box titled with the model name and serial.
                if (Connected)
                {
                    Ch1_Selected = true;
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "CheckAllChild");
                System.Windows.MessageBox.Show("Error enabling live controls", String.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void InitAllChild()
        {
            try
            {
                if (Connected)
                {
                    // Control i is initialised with processor channel i, so this expects no more
                    // live-monitor controls than channels. Null entries are skipped, and any
                    // exception is only logged.
                    for (int i = 0; i < _liveMonitorControls.Count; i++)
                    {
                        if (_liveMonitorControls[i] != null)
                            _liveMonitorControls[i].Init(_device, _proc.Channels[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "InitAllChild");
            }
        }

        protected override void UpgradeItem()
        {
        }

        protected override void OnBrowseCompleted()
        {
        }

        public override int GetChannelsNumber()
        {
            // Reports one channel whenever a device is present, and defers to the base class
            // otherwise.
            return _device != null ? 1 : base.GetChannelsNumber();
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Values come through the getters, so an online control reports freshly read parameter
            // values and an offline one reports its cached strings.
            return new Dictionary<string, object> { { "Serial", this.Serial }, { "Ch1_TunedFreq", Ch1_TunedFreq }, { "Ch1_Name", Ch1_Name }, { "Ch1_GrCh", Ch1_GrCh }, { "Ch1_Type", Ch1_Type } };
        }
        #endregion OVERRIDES

        #region PARAMETERS SETTINGS WINDOWS

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The settings window is built only once. Later clicks restore it if minimised, or
            // otherwise focus it.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device, MultipleColumnMinWidth = 120 };

                _settingsWnd.HeaderTypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamName";

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RF", Title = "Radio frequency settings", TypeName = "Wpf_SelvaVio.Devices.MTP61.Settings.ParamRf", Level = 0, ChannelsNum = 1, HasChHeader = true });

                // Level 1 together with ParentHeader "RF" places this page beneath the RF page.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "POWER PROFILES", Title = "RF power profiles vs frequency", TypeName = "Wpf_SelvaVio.Devices.MTP61.Settings.ParamPwrProfile", Level = 1, ChannelsNum = 1, ParentHeader = "RF" });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "AUDIO", Title = "Audio settings", TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamAudio", Level = 0, ChannelsNum = 1, HasChHeader = true });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Miscellaneous settings", TypeName = "Wpf_SelvaVio.Devices.MTP61.Settings.ParamSettings", Level = 0, ChannelsNum = 1 });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });

                // The window's channel count comes from the processor's channel list, while each
                // page above declares one channel.
                _settingsWnd.ChannelsNum = _proc.Channels.Count;

                ShowParamWnd(670, 720);

                // The editing flag stays set until one of the close handlers below clears it.
                this.Ch1_Editing = true;
            }
            else
            {
                if (_settingsWnd.WindowState == WindowState.Minimized)
                    _settingsWnd.WindowState = WindowState.Normal;
                else
                    _settingsWnd.Focus();
            }
        }

        protected override void OnSettingsWnd_Closed(object sender, EventArgs e)
        {
            // The base handler runs first, and the editing flag is cleared afterwards.
            base.OnSettingsWnd_Closed(sender, e);
            this.Ch1_Editing = false;
        }

        protected override void OnParamWndClosed(object sender, EventArgs e)
        {
            base.OnParamWndClosed(sender, e);
            // Either close path clears the editing flag. Since Ch1_Editing ignores repeated
            // values, only one notification results.
            this.Ch1_Editing = false;
        }
        #endregion
    }

    #region PLUGIN DEVICE

    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        /// <summary>
        /// The parameterless constructor binds the plugin to the TREMOLO model.
        /// </summary>
        public PluginDevice()
            : this(SeldeVo.WDevice.Device.TREMOLO)
        {
        }

        public PluginDevice(SeldeVo.WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        { }

        public UserControl GetInterfaceObject(SeldeVo.WDevice Device, SeldeVo.WDevice.Device model = SeldeVo.WDevice.Device.UNKNOWN)
        {
            // A device of another model gets no control. A null device passes through, and so does
            // a TREMOLO device that the cast below cannot convert; both give a null device to the
            // constructor, which then builds an offline control.
            if (Device != null && Device.DeviceModel != SeldeVo.WDevice.Device.TREMOLO)
                return null;

            return new Wpf_SelvaVio.Devices.MTP61.MTP61_ConnListCtrl(Device as SeldeVo.MTP61.MTP61, _minVersion);
        }
        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // Returns null when the control fails IsCtrlValid; otherwise it returns the control's
            // own property snapshot.
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
    #endregion
}
