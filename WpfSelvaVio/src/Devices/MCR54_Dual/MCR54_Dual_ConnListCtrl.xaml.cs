/*
 * Drives one list row for a device with two receivers. For each receiver it shows a name, tuned
 * frequency and group/channel text, which is read live from the receiver's parameters when online
 * and kept in cached fields when offline. Parameter, processor and receiver events are moved onto
 * the UI thread and turned into property-change notifications, so bindings re-query those getters.
 * Selecting a channel shows or hides that receiver's live monitor control, and those controls are
 * created in the constructor, one per receiver. The base class calls the overrides for the timer
 * tick, event attach and detach, close, view status and the settings window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVo;
using SeldeVo.DataList;
using SeldeVo.MCR54_Dual;
using static Norberio.Protocol.Msg;
using BrarolioLib.AppSettings;
using Wpf_SelvaVio.Plugin;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.MCR54_Dual
{
    /// <summary>
    /// Interaction logic for MCR54_Dual_ConnListCtrl.xaml
    /// </summary>
    public partial class MCR54_Dual_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// Passed to the base constructor together with the minimum version.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "MCR54-Dual";

        /// <summary>
        /// The device's main processor cast to Proc. The receivers, parameters and commands used
        /// throughout the control are all reached through it.
        /// </summary>
        private Proc _proc;

        /// <summary>
        /// A null device builds a placeholder device and marks the control Offline. The property
        /// getters then return cached strings instead of reading parameters.
        /// </summary>
        public MCR54_Dual_ConnListCtrl(SeldeVo.MCR54_Dual.MCR54_Dual device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion)
        {
            InitializeComponent();
            LogicalName = "MCR54_Dual_ConnListCtrl";

            if (device == null)
            {
                _device = new SeldeVo.MCR54_Dual.MCR54_Dual();
                Offline = true;
            }
            else
            {
                _device = device;
            }
            // The `as` cast yields null if MainProcessor is not a Proc. The receiver loop below
            // reads _proc.Receivers right away.
            _proc = _device.MainProcessor as Proc;

            AttachDeviceConnectionEvents(_device);

            _chActive = new List<bool>();
            _chSelected = new List<bool>();
            // Assigned through the setters, even though the fields already hold these defaults, so
            // change notifications are raised.
            Ch1_Type = "RX1";
            Ch2_Type = "RX2";

            // Per-receiver lists are filled in step, one entry per receiver, so index i_ch
            // addresses the same receiver in _chActive, _chSelected, _liveMonitorControls and
            // _proc.Receivers. Every channel starts active and unselected.
            for (int i_ch = 0; i_ch < _proc.Receivers.Count; i_ch++)
            {
                _chActive.Add(true);
                _chSelected.Add(false);
                _liveMonitorControls.Add(new MCR54_Dual_Live((SeldeVo.MCR54_Dual.MCR54_Dual)_device, _proc.Receivers[i_ch], this, i_ch));
                _liveMonitorControls[i_ch].MonitorChanged += OnCtrlMonitorChanged;
            }

            LayoutRoot.ContextMenu = _ctxMenu;
        }

        #region Properties

        private string _ch1_Name = "";
        /// <summary>
        /// When online and a device is present, the getter reads the first receiver's RX_NAME
        /// parameter and caches it. When offline it returns the last cached or assigned value,
        /// which is empty at first.
        /// </summary>
        public string Ch1_Name
        {
            get
            {
                if (Offline == false && _device != null)
                {
                    Receiver rx = _proc.Receivers[0];
                    _ch1_Name = ((StringParameter)rx.Parameters[DataId.UserBasic.Channeled.RX_NAME]).Value;
                }
                return _ch1_Name;
            }
            set
            {
                _ch1_Name = value;
                // The setter only stores and notifies and writes nothing to the device. An online
                // getter overwrites the stored value on its next read.
                OnPropertyChanged("Ch1_Name");
            }
        }

        private string _ch2_Name = "";
        /// <summary>
        /// Same pattern as Ch1_Name, but reads the second receiver.
        /// </summary>
        public string Ch2_Name
        {
            get
            {
                if (Offline == false && _device != null)
                {
                    Receiver rx = _proc.Receivers[1];
                    _ch2_Name = ((StringParameter)rx.Parameters[DataId.UserBasic.Channeled.RX_NAME]).Value;
                }
                return _ch2_Name;
            }
            set
            {
                _ch2_Name = value;
                OnPropertyChanged("Ch2_Name");
            }
        }

        private string _ch1_TunedFreq;
        /// <summary>
        /// When online it reads the first receiver: a powered receiver gets its TUNED_FREQ
        /// formatted by Formatter.FreqMHz, and an unpowered one gets the text "OFF". Offline it
        /// returns the cached string, which stays null until something assigns it.
        /// </summary>
        public string Ch1_TunedFreq
        {
            get
            {
                if (Offline == false)
                {
                    Receiver rx = _proc.Receivers[0];
                    if (rx.IsPowered)
                        _ch1_TunedFreq = Formatter.FreqMHz(((IntParameter)rx.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ]).Value, true, 3);
                    else
                        _ch1_TunedFreq = "OFF";
                }
                return _ch1_TunedFreq;
            }
            set
            {
                _ch1_TunedFreq = value;
                OnPropertyChanged("Ch1_TunedFreq");
            }
        }

        private string _ch2_TunedFreq;
        /// <summary>
        /// Same as Ch1_TunedFreq for the second receiver.
        /// </summary>
        public string Ch2_TunedFreq
        {
            get
            {
                if (Offline == false)
                {
                    Receiver rx = _proc.Receivers[1];
                    if (rx.IsPowered)
                        _ch2_TunedFreq = Formatter.FreqMHz(((IntParameter)rx.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ]).Value, true, 3);
                    else
                        _ch2_TunedFreq = "OFF";
                }
                return _ch2_TunedFreq;
            }
            set
            {
                _ch2_TunedFreq = value;
                OnPropertyChanged("Ch2_TunedFreq");
            }
        }

        private string _ch1_GrCh;
        /// <summary>
        /// Builds the text from the first receiver's GROUP and CHANNEL values, both cast to int,
        /// plus the processor's SyncGroup, using Formatter.GrCh. Offline the cached value is
        /// returned.
        /// </summary>
        public string Ch1_GrCh
        {
            get
            {
                if (Offline == false && _device != null)
                {
                    Receiver rx = _proc.Receivers[0];
                    _ch1_GrCh = Formatter.GrCh((int)((IntParameter)rx.Parameters[DataId.UserBasic.Channeled.GROUP]).Value,
                                               (int)((IntParameter)rx.Parameters[DataId.UserBasic.Channeled.CHANNEL]).Value,
                                               _proc.SyncGroup);
                }
                return _ch1_GrCh;
            }
            set
            {
                _ch1_GrCh = value;
                OnPropertyChanged("Ch1_GrCh");
            }

        }

        private string _ch2_GrCh;
        /// <summary>
        /// Same as Ch1_GrCh for the second receiver.
        /// </summary>
        public string Ch2_GrCh
        {
            get
            {
                if (Offline == false && _device != null)
                {
                    Receiver rx = _proc.Receivers[1];
                    _ch2_GrCh = Formatter.GrCh((int)((IntParameter)rx.Parameters[DataId.UserBasic.Channeled.GROUP]).Value,
                                               (int)((IntParameter)rx.Parameters[DataId.UserBasic.Channeled.CHANNEL]).Value,
                                               _proc.SyncGroup);
                }
                return _ch2_GrCh;
            }
            set
            {
                _ch2_GrCh = value;
                OnPropertyChanged("Ch2_GrCh");
            }

        }

        private string _ch1_Type = "RX1";
        /// <summary>
        /// Fixed label for the first channel, set to "RX1" both here and in the constructor.
        /// </summary>
        public string Ch1_Type
        {
            get { return _ch1_Type; }
            set
            {
                _ch1_Type = value;
                OnPropertyChanged("Ch1_Type");
            }
        }

        private string _ch2_Type = "RX2";
        public string Ch2_Type
        {
            get { return _ch2_Type; }
            set
            {
                _ch2_Type = value;
                OnPropertyChanged("Ch2_Type");
            }
        }

        private bool _ch1_Selected;
        /// <summary>
        /// The selection state behind the channel checkbox.
        /// </summary>
        public bool Ch1_Selected
        {
            get
            {
                return _ch1_Selected;
            }
            set
            {
                // The field is set before the connection change is attempted, so the stored
                // selection stays at the new value even if opening or closing the live control
                // throws.
                _ch1_Selected = value;
                try
                {
                    // Shows or hides the live monitor control for this receiver index.
                    OpenCloseConnection((int)Rx.RX1, _ch1_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "Ch1_Selected");
                    Norberio.Common.Log.TraceException(ex);
                    // The exception is logged and traced, then handed to ExceptionHandler.Break.
                    // The change notification below is still raised.
                    ExceptionHandler.Break();
                }

                OnPropertyChanged("Ch1_Selected");
            }
        }

        private bool _ch2_Selected;
        /// <summary>
        /// Same as Ch1_Selected, but for the second receiver.
        /// </summary>
        public bool Ch2_Selected
        {
            get
            {
                return _ch2_Selected;
            }
            set
            {
                _ch2_Selected = value;
                try
                {
                    OpenCloseConnection((int)Rx.RX2, _ch2_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "Ch2_Selected");
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }

                OnPropertyChanged("Ch2_Selected");
            }
        }

        private bool _ch1_Visible;
        /// <summary>
        /// Plain notifying flag. This control only stores it and raises the change.
        /// </summary>
        public bool Ch1_Visible
        {
            get
            {
                return _ch1_Visible;
            }
            set
            {
                _ch1_Visible = value;
                OnPropertyChanged("Ch1_Visible");
            }
        }

        private bool _ch2_Visible;
        public bool Ch2_Visible
        {
            get
            {
                return _ch2_Visible;
            }
            set
            {
                _ch2_Visible = value;
                OnPropertyChanged("Ch2_Visible");
            }
        }

        private int _ch1_TypeWarning;
        /// <summary>
        /// Holds the current view status as an int, set for both channels at once by
        /// _SetViewStatus.
        /// </summary>
        public int Ch1_TypeWarning
        {
            get { return _ch1_TypeWarning; }
            set
            {
                _ch1_TypeWarning = value;
                OnPropertyChanged("Ch1_TypeWarning");
            }
        }

        private int _ch2_TypeWarning;
        public int Ch2_TypeWarning
        {
            get { return _ch2_TypeWarning; }
            set
            {
                _ch2_TypeWarning = value;
                OnPropertyChanged("Ch2_TypeWarning");
            }
        }

        private bool _Ch1_Editing = false;
        /// <summary>
        /// True while the settings window is open, set by OnContexMenuProperties and cleared by
        /// both close handlers. A notification is raised only on a real change.
        /// </summary>
        public bool Ch1_Editing
        {
            get { return _Ch1_Editing; }
            set
            {
                if (_Ch1_Editing != value)
                {
                    _Ch1_Editing = value;
                    OnPropertyChanged("Ch1_Editing");
                }
            }
        }

        private bool _Ch2_Editing = false;
        public bool Ch2_Editing
        {
            get { return _Ch2_Editing; }
            set
            {
                if (_Ch2_Editing != value)
                {
                    _Ch2_Editing = value;
                    OnPropertyChanged("Ch2_Editing");
                }
            }
        }

        private bool _Ch1_Clicked = false;
        /// <summary>
        /// On a real change it notifies and then forwards the new state to SetClicked with channel
        /// index 0. Assigning the same value again does nothing.
        /// </summary>
        public bool Ch1_Clicked
        {
            get { return _Ch1_Clicked; }
            set
            {
                if (_Ch1_Clicked != value)
                {
                    _Ch1_Clicked = value;
                    OnPropertyChanged("Ch1_Clicked");

                    SetClicked(0, value);
                }
            }
        }

        private bool _Ch2_Clicked = false;
        /// <summary>
        /// Same as Ch1_Clicked, forwarding channel index 1.
        /// </summary>
        public bool Ch2_Clicked
        {
            get { return _Ch2_Clicked; }
            set
            {
                if (_Ch2_Clicked != value)
                {
                    _Ch2_Clicked = value;
                    OnPropertyChanged("Ch2_Clicked");

                    SetClicked(1, value);
                }
            }
        }

        #endregion

        #region Timer Tick

        /// <summary>
        /// Runs on each timer tick and does nothing unless connected and no firmware upgrade is
        /// running. The streaming flag is refreshed on every such tick.
        /// </summary>
        protected override void Periodic()
        {
            if (Connected && IsFwUpgradeRunning() == false)
            {
                Streaming = IsStreamingRequired();

                // The counter is incremented before the switch. After a reset to 0 it counts 1 to
                // 10: the values 2 and 4 fall through to a bare break, and only the tenth tick
                // does work. So voltages are read at most once every ten qualifying ticks.
                switch (++_periodicReadPrescaler)
                {
                    case 2:
                    case 4:
                        break;
                    case 10:
                        // Reset before the read, so the cadence holds even if the read path takes
                        // a different branch.
                        _periodicReadPrescaler = 0;
                        // Read Voltages
                        if (((SeldeVo.MCR54_Dual.MCR54_Dual)_device).BridgeEnableMode == BridgeEnableMode.Disabled)
                        {
                            // Voltages are requested only while the device's BridgeEnableMode is
                            // Disabled. Otherwise the counter still wraps but nothing is read.
                            _proc.ReadAllVoltages();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a data-list read of the COMPANDER parameter for one receiver. Out-of-range
        /// indexes, null receivers and unpowered receivers are skipped with no command sent.
        /// </summary>
        void ReadCompadnerChMod(int index)
        {
            if (index < _proc.Receivers.Count)
            {
                if (_proc.Receivers[index] != null && _proc.Receivers[index].IsPowered)
                {
                    _proc.SendCmd_DataListReadData(_proc.Receivers[index].Parameters[DataId.UserBasic.Channeled.COMPANDER]);
                    _proc.SendCmd_DataListReadData(_proc.Receivers[index].Parameters[DataId.UserBasic.Channeled.COMPANDER]);
                }
            }
        }

        #endregion

        #region Overrided Elements

        /// <summary>
        /// Returns each receiver's RxIndex, boxed as an int, whose _chActive flag is set. The flag
        /// is looked up by RxIndex, not by position in the list. Because the constructor marks
        /// every entry true, all receivers are listed unless a flag is cleared.
        /// </summary>
        public List<object> ActiveChannels
        {
            get
            {
                List<object> chSelection = new List<object>();
                foreach (Receiver rx in _proc.Receivers)
                {
                    if (_chActive[(int)rx.RxIndex])
                        chSelection.Add((int)rx.RxIndex);
                }
                return chSelection;
            }
        }

        /// <summary>
        /// True while either channel is selected.
        /// </summary>
        public override bool Monitored
        {
            get { return _ch1_Selected || _ch2_Selected; }
        }

        /// <summary>
        /// Only acts when the processor's auto-status is enabled. Otherwise the device is left as
        /// is.
        /// </summary>
        protected override void _Disconnect()
        {
            if (_proc.AutoStatus.Enabled)
            {
                // stop autostatus to be sure that the calls to _Close are successful
                try
                {
                    (_device as IDeviceConnection).FlushConnection();
                }
                catch (Exception ex)
                {
                    // A failed flush is logged and handled, and execution continues, so the
                    // auto-status disable command below is still sent.
                    Log.WriteStringToLog(ex, "_Disconnect");
                    ExceptionHandler.Handle(ex);
                }

                // Writes auto-status off with a value of 0.
                _proc.SendCmd_WriteAutoStatus(false, 0);
            }
        }

        /// <summary>
        /// Subscribes to processor data and error events and to PropertyChanged on every parameter
        /// of the processor and of each receiver. _DetachEvents removes exactly the same set.
        /// Calling this twice without a detach in between would subscribe twice.
        /// </summary>
        protected override void _AttachEvents()
        {
            _proc.DataChanged += On_DeviceDataChanged;
            _proc.ErrorResponse += new ErrorEventHandler(On_ErrorResponse);

            // Processor-level parameters also feed Parameter_ValueChanged, but only the channel
            // IDs handled there produce notifications.
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);

            foreach (Receiver rx in _proc.Receivers)
            {
                rx.DataChanged += new DataChangedEventHandler(On_ReceiverDataChanged);
                foreach (Parameter param in rx.Parameters.Values)
                    param.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);
            }
        }

        /// <summary>
        /// The handlers are removed by new delegate instances. This works because delegate equality
        /// compares target and method, not the instance.
        /// </summary>
        protected override void _DetachEvents()
        {
            _proc.DataChanged -= On_DeviceDataChanged;
            _proc.ErrorResponse -= new ErrorEventHandler(On_ErrorResponse);

            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);

            foreach (Receiver rx in _proc.Receivers)
            {
                rx.DataChanged -= On_ReceiverDataChanged;
                foreach (Parameter param in rx.Parameters.Values)
                    param.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);
            }
        }

        /// <summary>
        /// Deselects both channels through their setters, so each live monitor control goes through
        /// the hide path.
        /// </summary>
        protected override void _Close()
        {
            Ch1_Selected = false;
            Ch2_Selected = false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Events raised off the UI thread are re-posted asynchronously to the dispatcher and
        /// handled again there. Posting with BeginInvoke means the raising thread does not wait.
        /// </summary>
        protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { On_DeviceDataChanged(sender, e); }));
                return;
            }

            // The base handler gets the event first. Only when it reports that it did not handle
            // it does the group 0, command 0xC case refresh the error display from the processor's
            // Errors.
            if (!_OnNetv21_DeviceDataChanged(sender, e))
            {
                if (e.Group == 0 && e.Command == 0xC)
                {
                    UpdateErrors(_proc.Errors);
                }
            }
        }

        /// <summary>
        /// Unlike the data handlers, this one marshals with a synchronous Invoke, so the raising
        /// thread blocks until the UI thread has raised the notification.
        /// </summary>
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(new Action(() => { Parameter_ValueChanged(sender, e); }));
                return;
            }

            Parameter param = sender as Parameter;
            if (param != null)
            {
                // Maps a parameter to the bound property of its channel as "Ch" plus Index + 1.
                // For example, TUNED_FREQ with Index 1 raises "Ch2_TunedFreq". PWR_ON shares that
                // case because the frequency getter shows "OFF" for an unpowered receiver. IDs not
                // listed raise nothing.
                switch (param.ID)
                {
                    case DataId.UserBasic.Channeled.PWR_ON:
                    case DataId.UserBasic.Channeled.TUNED_FREQ:
                        OnPropertyChanged(string.Format("Ch{0}_TunedFreq", param.Index + 1));
                        break;
                    case DataId.UserBasic.Channeled.RX_NAME:
                        OnPropertyChanged(string.Format("Ch{0}_Name", param.Index + 1));
                        break;
                    case DataId.UserBasic.Channeled.GROUP:
                    case DataId.UserBasic.Channeled.CHANNEL:
                        OnPropertyChanged(string.Format("Ch{0}_GrCh", param.Index + 1));
                        break;
                }
            }
        }

        /// <summary>
        /// Same thread handling as On_DeviceDataChanged, but there is no base handler. For group 0,
        /// command 0xC the error display is refreshed from the sending receiver's Errors, so the
        /// sender must be a Receiver.
        /// </summary>
        private void On_ReceiverDataChanged(object sender, DataChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { On_ReceiverDataChanged(sender, e); }));
                return;
            }

            if (e.Group == 0 && e.Command == 0xC)
            {
                UpdateErrors(((Receiver)sender).Errors);
            }
        }

        /// <summary>
        /// The channel index selects both the receiver and the live control to show or hide. The
        /// index must be within _proc.Receivers.
        /// </summary>
        protected void OpenCloseConnection(int i_ch, bool isChecked)
        {
            ShowHideLiveControl(i_ch, isChecked, _proc.Receivers[i_ch]);
        }

        #endregion

        /// <summary>
        /// Applies the stored _viewStatus to both live controls and to both warning properties.
        /// This happens when the status is Normal, when there is no sender, or when the sender is
        /// the main processor or the first live control's channel. For any other sender in a
        /// non-Normal status nothing changes.
        /// </summary>
        override protected void _SetViewStatus(object sender, bool ovr)
        {
            if (_viewStatus == ViewStatus.Normal || sender == null || sender == _device.MainProcessor || _liveMonitorControls[0].Channel == sender)
            {
                ((MCR54_Dual_Live)_liveMonitorControls[(int)Rx.RX1]).SetViewStatus(_viewStatus, ovr);
                ((MCR54_Dual_Live)_liveMonitorControls[(int)Rx.RX2]).SetViewStatus(_viewStatus, ovr);
                Ch1_TypeWarning = (int)_viewStatus;
                Ch2_TypeWarning = (int)_viewStatus;
            }
        }

        /// <summary>
        /// Re-selects channels after initialization. A pending entry in _chSelected is cleared
        /// first and then re-applied through the setter, so each pending request is consumed once.
        /// A live control that already reports Monitored is also re-selected. Errors are only
        /// logged.
        /// </summary>
        protected override void InitCheckAllChild()
        {
            try
            {
                if (_liveMonitorControls != null)
                {
                    if (_chSelected[(int)Rx.RX1])
                    {
                        _chSelected[(int)Rx.RX1] = false;
                        Ch1_Selected = true;
                    }

                    if (_chSelected[(int)Rx.RX2])
                    {
                        _chSelected[(int)Rx.RX2] = false;
                        Ch2_Selected = true;
                    }

                    if (_liveMonitorControls[(int)Rx.RX1].Monitored)
                        Ch1_Selected = true;
                    if (_liveMonitorControls[(int)Rx.RX2].Monitored)
                        Ch2_Selected = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "InitCheckAllChild");
            }
        }

        /// <summary>
        /// Selects both channels when connected. This opens both live controls. If an exception
        /// escapes, it is logged and a message box names the device model and serial.
        /// </summary>
        protected override void CheckAllChild()
        {
            try
            {
                if (Connected)
                {
                    Ch1_Selected = true;
                    Ch2_Selected = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "CheckAllChild");
                MessageBox.Show("Error enabling live controls", string.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Re-initializes each non-null live control with the device and the receiver at the same
        /// index. Since the constructor creates one control per receiver, the two lists have
        /// matching lengths.
        /// </summary>
        protected override void InitAllChild()
        {
            try
            {
                if (Connected)
                {
                    for (int i_ch = 0; i_ch < _liveMonitorControls.Count; i_ch++)
                    {
                        if (_liveMonitorControls[i_ch] != null)
                            _liveMonitorControls[i_ch].Init(_device, _proc.Receivers[i_ch]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "InitAllChild");
            }
        }

        /// <summary>
        /// Refreshes exactly two channels. Each property is read and assigned back to itself: the
        /// getter pulls fresh values from the device when online, and the setter stores them and
        /// raises the change, so bindings update. Selected channels also have their live controls
        /// shown again.
        /// </summary>
        protected override void UpgradeItem()
        {
            try
            {
                if (Connected)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        Receiver r = _proc.Receivers[i];
                        switch ((Rx)i)
                        {
                            case Rx.RX1:
                                Ch1_Name = Ch1_Name;
                                Ch1_TunedFreq = Ch1_TunedFreq;
                                Ch1_GrCh = Ch1_GrCh;
                                if (Ch1_Selected)
                                    OnShowLiveCtrl(_liveMonitorControls[i], r, i);
                                break;
                            case Rx.RX2:
                                Ch2_Name = Ch2_Name;
                                Ch2_TunedFreq = Ch2_TunedFreq;
                                Ch2_GrCh = Ch2_GrCh;
                                if (Ch2_Selected)
                                    OnShowLiveCtrl(_liveMonitorControls[i], r, i);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "UpgradeItem");
                MessageBox.Show("Error refresh connection control", string.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Intentionally empty: nothing needs doing here when browsing completes.
        /// </summary>
        protected override void OnBrowseCompleted()
        {
        }

        /// <summary>
        /// Returns 1 whenever a device object exists. The base count is used only when _device is
        /// null.
        /// </summary>
        public override int GetChannelsNumber()
        {
            if (_device != null)
                return 1;// this device doesnt extends mcrddevice_connlistctrl
            else
                return base.GetChannelsNumber();
        }

        /// <summary>
        /// Values come through the getters, so when online they reflect the current device
        /// parameters rather than only the cached fields.
        /// </summary>
        public override Dictionary<string, object> GetPropertyDict()
        {
            return new Dictionary<string, object>()
                {
                    {"Serial", Serial},
                    {"Ch1_TunedFreq",  Ch1_TunedFreq},
                    {"Ch1_Name",       Ch1_Name},
                    {"Ch1_GrCh",       Ch1_GrCh},
                    {"Ch1_Type",       Ch1_Type},
                    {"Ch2_TunedFreq",  Ch2_TunedFreq},
                    {"Ch2_Name",       Ch2_Name},
                    {"Ch2_GrCh",       Ch2_GrCh},
                    {"Ch2_Type",       Ch2_Type},
                };
        }

        /// <summary>
        /// Builds the settings window once and reuses it on later requests. Level 1 entries are
        /// attached under the Level 0 entry named by ParentHeader. The RF and AUDIO pages take one
        /// column per processor channel, and the rest take a single column.
        /// </summary>
        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd()
                {
                    Device = _device,
                    MultipleColumnMinWidth = 120
                };

                _settingsWnd.HeaderTypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamName";

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "RF",
                    Title = "Radio frequency settings",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamRf",
                    Level = 0,
                    ChannelsNum = _proc.Channels.Count,
                    HasChHeader = true
                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "AUDIO",
                    Title = "Audio settings",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamAudio",
                    Level = 0,
                    ChannelsNum = _proc.Channels.Count,
                    HasChHeader = true
                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "ROUTE",
                    Title = "Advance audio routing",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamAudioAdvance",
                    Level = 1,
                    ChannelsNum = 1,
                    HasChHeader = false,
                    ParentLevel = 0,
                    ParentHeader = "AUDIO"
                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "HEADPHONES",
                    Title = "Headphones settings",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamHeadphone",
                    Level = 1,
                    ChannelsNum = 1,
                    HasChHeader = false,
                    ParentLevel = 0,
                    ParentHeader = "AUDIO"
                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "CAL TONE",
                    Title = "Calibration tone control",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamCalTone",
                    Level = 1,
                    ChannelsNum=1,
                    HasChHeader = false,
                    ParentLevel = 0,
                    ParentHeader = "AUDIO"
                });


                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "SETTINGS",
                    Title = "Miscellaneous settings",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamMisc",
                    Level = 0,
                    ChannelsNum = 1,
                    HasChHeader = false
                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "PANEL",
                    Title = "Panel settings",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamPanel",
                    Level = 0,
                    ChannelsNum=1,
                    HasChHeader = false
                });

                // Presets load or store directly, so Apply and Revert are turned off for this
                // page.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "PRESETS",
                    Title = "Load / store presets",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamPreset",
                    Level = 0,
                    ChannelsNum = 1,
                    EnableApply = false,
                    EnableRevert = false
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "ACTIVATION CODE",
                    Title = "Companders activation code",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ActCode",
                    Level = 0,
                    ChannelsNum = 1

                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "INFO",
                    Title = "Device information",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamInfo",
                    Level = 0,
                    ChannelsNum = 1
                });

                _settingsWnd.Settings.Add(new DeviceSettingsDescr()
                {
                    Header = "SUPPLIES DIAGNOSTIC",
                    Title = "Internal power supplies",
                    TypeName = "Wpf_SelvaVio.Devices.MCR54_Dual.Settings.ParamDiagnostic",
                    Level = 1,
                    ChannelsNum = 1,
                    ParentLevel = 0,
                    ParentHeader = "INFO"
                });

                _settingsWnd.ChannelsNum = _proc.Channels.Count;
                // Shows the window at 990 by 650. Both Editing flags then mark the row as being
                // edited until a close handler clears them.
                ShowParamWnd(990, 650);
                Ch1_Editing = true;
                Ch2_Editing = true;

            }
            else
            {
                // A window that already exists is restored if minimized, otherwise brought to
                // focus. No second instance is created.
                if (_settingsWnd.WindowState == WindowState.Minimized)
                    _settingsWnd.WindowState = WindowState.Normal;
                else
                    _settingsWnd.Focus();
            }

        }

        /// <summary>
        /// Runs the base close handling first, then clears both Editing flags set when the window
        /// was opened.
        /// </summary>
        protected override void OnSettingsWnd_Closed(object sender, EventArgs e)
        {
            base.OnSettingsWnd_Closed(sender, e);
            Ch1_Editing = false;
            Ch2_Editing = false;
        }

        /// <summary>
        /// Same cleanup as OnSettingsWnd_Closed, for the parameter window close path.
        /// </summary>
        protected override void OnParamWndClosed(object sender, EventArgs e)
        {
            base.OnParamWndClosed(sender, e);
            Ch1_Editing = false;
            Ch2_Editing = false;
        }
    }
}
