/*
 * Drives the connection-list row for a four-receiver MCR54 device, exposing each channel's name,
 * tuned frequency, group/channel text and type as bindable properties. While online these
 * properties re-read receiver parameters; offline they fall back to cached fields. The constructor
 * builds one live monitor control per receiver, and the ChN_Selected setters show or hide those
 * controls. The base-class hooks (Periodic, _AttachEvents, _SetViewStatus, UpgradeItem and the
 * rest) poll the device, subscribe to parameter and error events, and refresh the UI, with
 * parameter events marshalled onto the UI thread and turned into "ChN_..." PropertyChanged
 * notifications. Many members index receivers and controls 0 to 3 directly and assume four
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Norberio.Common;
using SeldeVo;
using SeldeVo.DataList;
using SeldeVo.MCR54;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.MCR54.View;
using Version = SeldeVo.Version;

namespace Wpf_SelvaVio.MCR54
{
    public partial class MCR54_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// Processor of the device, taken from MainProcessor in the constructor; every receiver
        /// lookup, event subscription and command in this control goes through it.
        /// </summary>
        private Proc _proc;

        /// <summary>
        /// Cached receiver names. While online the getters overwrite them from the device, so
        /// offline they hold only what was last read or assigned.
        /// </summary>
        private string _ch1_Name = "";
        private string _ch2_Name = "";
        private string _ch3_Name = "";
        private string _ch4_Name = "";

        /// <summary>
        /// Fixed receiver labels. The constructor assigns the same values again through the
        /// properties so that bindings get a change notification.
        /// </summary>
        private string _ch1_Type = "RX1";
        private string _ch2_Type = "RX2";
        private string _ch3_Type = "RX3";
        private string _ch4_Type = "RX4";

        /// <summary>
        /// Last formatted tuned frequency per channel, or "OFF" if the receiver was unpowered at
        /// the last read. Null until the first read while online or the first assignment.
        /// </summary>
        private string _ch1_TunedFreq; 
        private string _ch2_TunedFreq;
        private string _ch3_TunedFreq;
        private string _ch4_TunedFreq;

        /// <summary>
        /// Last group/channel text per channel, built by Formatter.GrCh from the receiver's group
        /// id, its channel id and the processor's SyncGroup.
        /// </summary>
        private string _ch1_GrCh;
        private string _ch2_GrCh;
        private string _ch3_GrCh;
        private string _ch4_GrCh;

        /// <summary>
        /// Per-channel selection that decides whether the live monitor control for that receiver is
        /// shown; Monitored ORs all four.
        /// </summary>
        private bool _ch1_Selected;
        private bool _ch2_Selected;
        private bool _ch3_Selected;
        private bool _ch4_Selected;

        private bool _ch1_Visible;
        private bool _ch2_Visible;
        private bool _ch3_Visible;
        private bool _ch4_Visible;

        /// <summary>
        /// Per-channel warning level, which _SetViewStatus sets to the integer value of the current
        /// view status for all four channels at once.
        /// </summary>
        private int _ch1_TypeWarning;
        private int _ch2_TypeWarning;
        private int _ch3_TypeWarning;
        private int _ch4_TypeWarning;

        /// <summary>
        /// True while the settings window opened from the context menu is showing. All four are set
        /// together when it opens and cleared when it closes.
        /// </summary>
        private bool _Ch1_Editing;
        private bool _Ch2_Editing;
        private bool _Ch3_Editing;
        private bool _Ch4_Editing;

        /// <summary>
        /// Per-channel click state; each change is forwarded to SetClicked with the zero-based
        /// channel index.
        /// </summary>
        private bool _Ch1_Clicked;
        private bool _Ch2_Clicked;
        private bool _Ch3_Clicked;
        private bool _Ch4_Clicked;
        /// <summary>
        /// Name prefix handed to the base list-control constructor.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "MCR54";

        /// <summary>
        /// Initializes the new instance of the list device control.
        /// </summary>
        /// <param name="device">MCR54 device object</param>
        public MCR54_ConnListCtrl(SeldeVo.MCR54.MCR54 device, Version minVersion) :
            base(LIST_CTRL_PRE_NAME, minVersion)
        {
            // InitializeComponent runs first so that LayoutRoot exists when the context menu is
            // attached at the end of the constructor.
            InitializeComponent();

            // Without a device, an empty MCR54 is created and the control is marked Offline, so
            // the property getters skip device reads and return their cached fields.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MCR54.MCR54();
                Offline = true;
            }
            _proc = _device.MainProcessor as Proc;
            // Connection events are attached to whichever device object ends up in _device,
            // including the placeholder built for offline use.
            AttachDeviceConnectionEvents(_device);

            // _chActive and _chSelected get one entry per receiver below. ActiveChannels indexes
            // them by RxIndex, and InitCheckAllChild reads indexes 0 to 3 directly.
            _chActive = new List<bool>();
            _chSelected = new List<bool>();
            Ch1_Type = "RX1";
            Ch2_Type = "RX2";
            Ch3_Type = "RX3";
            Ch4_Type = "RX4";

            // Builds one live control per receiver at the receiver's own index, so
            // _liveMonitorControls[i], _proc.Receivers[i] and the ChN properties with N = i + 1
            // all describe the same channel. Each channel starts active and unselected.
            for (int i = 0; i < _proc.Receivers.Count; i++)
            {
                _chActive.Add(true);
                _chSelected.Add(false);
                _liveMonitorControls.Add(
                    new MCR54Live((SeldeVo.MCR54.MCR54)_device, _proc.Receivers[i], this, i));

                // Every live control reports monitor changes back to OnCtrlMonitorChanged on this
                // list control.
                _liveMonitorControls[i].MonitorChanged +=
                    new System.EventHandler(OnCtrlMonitorChanged);
            }
            LayoutRoot.ContextMenu = _ctxMenu;
        }

        /// <summary>
        /// While online, each read refreshes the cache from receiver 0: a powered receiver yields
        /// its TunedFreq parameter formatted by Formatter.FreqMHz, and an unpowered one yields
        /// "OFF". Offline, the cached value is returned unchanged. UpgradeItem relies on this read
        /// side effect.
        /// </summary>
        public string Ch1_TunedFreq
        {
            get
            {
                if (!Offline)
                {
                    Receiver rx = _proc.Receivers[0];
                    if (rx.IsPowered)
                        _ch1_TunedFreq = Formatter.FreqMHz(((IntParameter)
                            rx.Parameters[Proc.uid_Tuning_Rx_TunedFreq]).Value);
                    else
                        _ch1_TunedFreq = "OFF";
                }
                return _ch1_TunedFreq;
            }
            set
            {
                // The setter only updates the cache and raises PropertyChanged; it does not write
                // the frequency to the receiver.
                _ch1_TunedFreq = value;
                OnPropertyChanged("Ch1_TunedFreq");
            }
        }

        /// <summary>
        /// Same as Ch1_TunedFreq, but reads receiver index 1.
        /// </summary>
        public string Ch2_TunedFreq
        {
            get
            {
                if (!Offline)
                {
                    Receiver rx = _proc.Receivers[1];
                    if (rx.IsPowered)
                        _ch2_TunedFreq = Formatter.FreqMHz(((IntParameter)
                            rx.Parameters[Proc.uid_Tuning_Rx_TunedFreq]).Value);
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

        /// <summary>
        /// Same as Ch1_TunedFreq for receiver index 2, and also skips the device read when _device
        /// is null.
        /// </summary>
        public string Ch3_TunedFreq
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[2];
                    if (rx.IsPowered)
                        _ch3_TunedFreq = Formatter.FreqMHz(((IntParameter)
                            rx.Parameters[Proc.uid_Tuning_Rx_TunedFreq]).Value);
                    else
                        _ch3_TunedFreq = "OFF";
                }
                return _ch3_TunedFreq;
            }
            set
            {
                _ch3_TunedFreq = value;
                OnPropertyChanged("Ch3_TunedFreq");
            }
        }

        /// <summary>
        /// Same as Ch3_TunedFreq, for receiver index 3.
        /// </summary>
        public string Ch4_TunedFreq
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[3];
                    if (rx.IsPowered)
                        _ch4_TunedFreq = Formatter.FreqMHz(((IntParameter)
                            rx.Parameters[Proc.uid_Tuning_Rx_TunedFreq]).Value);
                    else
                        _ch4_TunedFreq = "OFF";
                }
                return _ch4_TunedFreq;
            }
            set
            {
                _ch4_TunedFreq = value;
                OnPropertyChanged("Ch4_TunedFreq");
            }
        }

        /// <summary>
        /// While online, every read takes the Name string parameter of receiver 0 into the cache;
        /// the setter only caches and notifies.
        /// </summary>
        public string Ch1_Name
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[0];
                    _ch1_Name = ((StringParameter)rx.Parameters[
                        Proc.uid_Tuning_Rx_Name]).Value;
                }
                return _ch1_Name;
            }
            set
            {
                _ch1_Name = value;
                OnPropertyChanged("Ch1_Name");
            }
        }

        /// <summary>
        /// Same pattern as Ch1_Name for receiver index 1.
        /// </summary>
        public string Ch2_Name
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[1];
                    _ch2_Name = ((StringParameter)rx.Parameters[
                        Proc.uid_Tuning_Rx_Name]).Value;
                }
                return _ch2_Name;
            }
            set
            {
                _ch2_Name = value;
                OnPropertyChanged("Ch2_Name");
            }
        }

        /// <summary>
        /// Same pattern as Ch1_Name for receiver index 2.
        /// </summary>
        public string Ch3_Name
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[2];
                    _ch3_Name = ((StringParameter)rx.Parameters[
                        Proc.uid_Tuning_Rx_Name]).Value;
                }
                return _ch3_Name;
            }
            set
            {
                _ch3_Name = value;
                OnPropertyChanged("Ch3_Name");
            }
        }

        /// <summary>
        /// Same pattern as Ch1_Name for receiver index 3.
        /// </summary>
        public string Ch4_Name
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[3];
                    _ch4_Name = ((StringParameter)rx.Parameters[
                        Proc.uid_Tuning_Rx_Name]).Value;
                }
                return _ch4_Name;
            }
            set
            {
                _ch4_Name = value;
                OnPropertyChanged("Ch4_Name");
            }
        }

        /// <summary>
        /// While online, the GroupId and ChannelId integer parameters of receiver 0 are cast to int
        /// and passed with the processor's SyncGroup to Formatter.GrCh. The formatted text is
        /// cached and returned.
        /// </summary>
        public string Ch1_GrCh
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[0];
                    _ch1_GrCh = Formatter.GrCh((int)((IntParameter)
                        rx.Parameters[Proc.uid_Tuning_Rx_GroupId]).Value,
                        (int)((IntParameter)rx.Parameters[Proc.uid_Tuning_Rx_ChannelId]).Value,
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

        /// <summary>
        /// Same as Ch1_GrCh for receiver index 1.
        /// </summary>
        public string Ch2_GrCh
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[1];
                    _ch2_GrCh = Formatter.GrCh((int)((IntParameter)
                        rx.Parameters[Proc.uid_Tuning_Rx_GroupId]).Value,
                        (int)((IntParameter)rx.Parameters[Proc.uid_Tuning_Rx_ChannelId]).Value,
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

        /// <summary>
        /// Same as Ch1_GrCh for receiver index 2.
        /// </summary>
        public string Ch3_GrCh
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[2];
                    _ch3_GrCh = Formatter.GrCh((int)((IntParameter)
                        rx.Parameters[Proc.uid_Tuning_Rx_GroupId]).Value,
                        (int)((IntParameter)rx.Parameters[Proc.uid_Tuning_Rx_ChannelId]).Value,
                        _proc.SyncGroup);
                }
                return _ch3_GrCh;
            }
            set
            {
                _ch3_GrCh = value;
                OnPropertyChanged("Ch3_GrCh");
            }
        }

        /// <summary>
        /// Same as Ch1_GrCh for receiver index 3.
        /// </summary>
        public string Ch4_GrCh
        {
            get
            {
                if (!Offline && _device != null)
                {
                    Receiver rx = _proc.Receivers[3];
                    _ch4_GrCh = Formatter.GrCh((int)((IntParameter)
                        rx.Parameters[Proc.uid_Tuning_Rx_GroupId]).Value,
                        (int)((IntParameter)rx.Parameters[Proc.uid_Tuning_Rx_ChannelId]).Value,
                        _proc.SyncGroup);
                }
                return _ch4_GrCh;
            }
            set
            {
                _ch4_GrCh = value;
                OnPropertyChanged("Ch4_GrCh");
            }
        }

        /// <summary>
        /// Type labels are plain stored strings and are never read from the device.
        /// </summary>
        public string Ch1_Type
        {
            get
            {
                return _ch1_Type;
            }
            set
            {
                _ch1_Type = value;
                OnPropertyChanged("Ch1_Type");
            }
        }

        public string Ch2_Type
        {
            get
            {
                return _ch2_Type;
            }
            set
            {
                _ch2_Type = value;
                OnPropertyChanged("Ch2_Type");
            }
        }

        public string Ch3_Type
        {
            get
            {
                return _ch3_Type;
            }
            set
            {
                _ch3_Type = value;
                OnPropertyChanged("Ch3_Type");
            }
        }

        public string Ch4_Type
        {
            get
            {
                return _ch4_Type;
            }
            set
            {
                _ch4_Type = value;
                OnPropertyChanged("Ch4_Type");
            }
        }

        /// <summary>
        /// The flag is stored before OpenCloseConnection runs, so the live control is shown or
        /// hidden to match the new value. A failure is logged, traced and passed to
        /// ExceptionHandler.Break. PropertyChanged is raised either way, so the binding shows the
        /// stored flag even if the control did not open.
        /// </summary>
        public bool Ch1_Selected
        {
            get
            {
                return _ch1_Selected;
            }
            set
            {
                _ch1_Selected = value;
                try
                {
                    OpenCloseConnection(0, _ch1_Selected);
                }
                catch (Exception ex) 
                {
                    Log.WriteStringToLog(ex, nameof(Ch1_Selected));
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
                OnPropertyChanged("Ch1_Selected");
            }
        }
        /// <summary>
        /// Same as Ch1_Selected for channel index 1.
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
                    OpenCloseConnection(1, _ch2_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, nameof(Ch2_Selected));
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
                OnPropertyChanged("Ch2_Selected");
            }
        }

        /// <summary>
        /// Same as Ch1_Selected for channel index 2.
        /// </summary>
        public bool Ch3_Selected
        {
            get
            {
                return _ch3_Selected;
            }
            set
            {
                _ch3_Selected = value;
                try
                {
                    OpenCloseConnection(2, _ch3_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, nameof(Ch3_Selected));
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
                OnPropertyChanged("Ch3_Selected");
            }
        }

        /// <summary>
        /// Same as Ch1_Selected for channel index 3.
        /// </summary>
        public bool Ch4_Selected
        {
            get
            {
                return _ch4_Selected;
            }
            set
            {
                _ch4_Selected = value;
                try
                {
                    OpenCloseConnection(3, _ch4_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, nameof(Ch4_Selected));
                    Norberio.Common.Log.TraceException(ex);
                    ExceptionHandler.Break();
                }
                OnPropertyChanged("Ch4_Selected");
            }
        }

        /// <summary>
        /// Visibility flags are stored and notified on every assignment, even when the value is
        /// unchanged.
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

        public bool Ch3_Visible
        {
            get
            {
                return _ch3_Visible;
            }
            set
            {
                _ch3_Visible = value;
                OnPropertyChanged("Ch3_Visible");
            }
        }

        public bool Ch4_Visible
        {
            get
            {
                return _ch4_Visible;
            }
            set
            {
                _ch4_Visible = value;
                OnPropertyChanged("Ch4_Visible");
            }
        }

        /// <summary>
        /// Warning level written by _SetViewStatus; it notifies on every assignment.
        /// </summary>
        public int Ch1_TypeWarning
        {
            get
            {
                return _ch1_TypeWarning;
            }
            set
            {
                _ch1_TypeWarning = value;
                OnPropertyChanged("Ch1_TypeWarning");
            }
        }

        public int Ch2_TypeWarning
        {
            get
            {
                return _ch2_TypeWarning;
            }

            set
            {
                _ch2_TypeWarning = value;
                OnPropertyChanged("Ch2_TypeWarning");
            }
        }

        public int Ch3_TypeWarning
        {
            get
            {
                return _ch3_TypeWarning;
            }

            set
            {
                _ch3_TypeWarning = value;
                OnPropertyChanged("Ch3_TypeWarning");
            }
        }

        public int Ch4_TypeWarning
        {
            get
            {
                return _ch4_TypeWarning;
            }

            set
            {
                _ch4_TypeWarning = value;
                OnPropertyChanged("Ch4_TypeWarning");
            }
        }

        /// <summary>
        /// Notifies only on an actual change, so setting true again while the settings window is
        /// already open raises nothing.
        /// </summary>
        public bool Ch1_Editing
        {
            get
            {
                return _Ch1_Editing;
            }
            set
            {
                if (_Ch1_Editing != value)
                {
                    _Ch1_Editing = value;
                    OnPropertyChanged("Ch1_Editing");
                }
            }
        }

        public bool Ch2_Editing
        {
            get
            {
                return _Ch2_Editing;
            }
            set
            {
                if (_Ch2_Editing != value)
                {
                    _Ch2_Editing = value;
                    OnPropertyChanged("Ch2_Editing");
                }
            }
        }

        public bool Ch3_Editing
        {
            get
            {
                return _Ch3_Editing;
            }
            set
            {
                if (_Ch3_Editing != value)
                {
                    _Ch3_Editing = value;
                    OnPropertyChanged("Ch3_Editing");
                }
            }
        }

        public bool Ch4_Editing
        {
            get
            {
                return _Ch4_Editing;
            }
            set
            {
                if (_Ch4_Editing != value)
                {
                    _Ch4_Editing = value;
                    OnPropertyChanged("Ch4_Editing");
                }
            }
        }

        /// <summary>
        /// Acts only on a change. PropertyChanged is raised first, then SetClicked receives the
        /// zero-based index 0 and the new value.
        /// </summary>
        public bool Ch1_Clicked
        {
            get
            {
                return _Ch1_Clicked;
            }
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

        /// <summary>
        /// Same as Ch1_Clicked with index 1.
        /// </summary>
        public bool Ch2_Clicked
        {
            get
            {
                return _Ch2_Clicked;
            }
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

        /// <summary>
        /// Same as Ch1_Clicked with index 2.
        /// </summary>
        public bool Ch3_Clicked
        {
            get
            {
                return _Ch3_Clicked;
            }
            set
            {
                if (_Ch3_Clicked != value)
                {
                    _Ch3_Clicked = value;
                    OnPropertyChanged("Ch3_Clicked");
                    SetClicked(2, value);
                }
            }
        }

        /// <summary>
        /// Same as Ch1_Clicked with index 3.
        /// </summary>
        public bool Ch4_Clicked
        {
            get
            {
                return _Ch4_Clicked;
            }
            set
            {
                if (_Ch4_Clicked != value)
                {
                    _Ch4_Clicked = value;
                    OnPropertyChanged("Ch4_Clicked");
                    SetClicked(3, value);
                }
            }
        }

        /// <summary>
        /// Update data from device
        /// </summary>
        protected override void Periodic()
        {
            // Nothing is polled while disconnected or while a firmware upgrade runs. Otherwise
            // Streaming is recomputed on every call before the prescaler step.
            if (Connected)
            {
                if (IsFwUpgradeRunning())
                    return;

                Streaming = IsStreamingRequired();

                // With the counter counting up from 0, calls 2, 4, 6 and 8 each poll one receiver
                // (0 to 3) through ReadCompadnerChMod. Call 10 resets the counter, reads voltages
                // and polls every receiver. So each receiver is polled up to twice per ten calls,
                // and odd calls send nothing.
                switch (++_periodicReadPrescaler)
                {
                    case 10:
                        _periodicReadPrescaler = 0;
                        // A device that does not implement IBridgeService falls through ?? to
                        // Disabled, so its voltages are still read.
                        if (((_device as IBridgeService)?.BridgeEnableMode ?? BridgeEnableMode.Disabled) == BridgeEnableMode.Disabled)
                            _proc.ReadAllVoltages();

                        // In this full pass, status and maximum analog level are requested for
                        // every receiver without the power and metadata checks that
                        // ReadCompadnerChMod applies.
                        for (int i = 0; i < _proc.Receivers.Count; i++)
                        {
                            _proc.SendCmd_DataListReadData(_proc.Receivers[i].Parameters[
                                Proc.uid_Compander_Tx_Status]);
                            _proc.SendCmd_DataListReadData(_proc.Receivers[i].Parameters[
                                Proc.uid_Compander_Tx_AnalogLevelMax]);
                        }

                        break;

                    case 2:
                        ReadCompadnerChMod(0);
                        break;

                    case 4:
                        ReadCompadnerChMod(1);
                        break;

                    case 6:
                        ReadCompadnerChMod(2);
                        break;

                    case 8:
                        ReadCompadnerChMod(3);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends the same two reads for one receiver, but only when the index is below the receiver
        /// count, the receiver exists and is powered, and the processor's Rx_MetaData flag is true.
        /// Otherwise that slot of the cycle sends nothing.
        /// </summary>
        void ReadCompadnerChMod(int index)
        {
            if (index < _proc.Receivers.Count)
                if (_proc.Receivers[index] != null && _proc.Receivers[index].IsPowered &&
                    _proc.Parameters[Proc.uid_Rx_MetaData].GetBoolValue())
                {
                    _proc.SendCmd_DataListReadData(_proc.Receivers[index].Parameters[
                        Proc.uid_Compander_Tx_Status]);
                    _proc.SendCmd_DataListReadData(_proc.Receivers[index].Parameters[
                        Proc.uid_Compander_Tx_AnalogLevelMax]);
                }
        }

        /// <summary>
        /// Get list of active channels
        /// </summary>
        public List<object> ActiveChannels
        {
            // Returns the boxed int RxIndex of each receiver whose _chActive entry is true.
            // RxIndex is used as the list index, so it must fall inside the list built in the
            // constructor. Because all entries start true, every receiver is listed until an entry
            // is cleared.
            get
            {
                List<object> active = new List<object>();

                foreach (Receiver rx in _proc.Receivers)
                    if (_chActive[(int)rx.RxIndex])
                        active.Add((int)rx.RxIndex);

                return active;
            }
        }

        public override bool Monitored
        {
            get
            {
                // The row counts as monitored when any of the four channels is selected.
                return _ch1_Selected || _ch2_Selected || _ch3_Selected || _ch4_Selected;
            }
        }

        /// <summary>
        /// Device disconect event handler
        /// </summary>
        protected override void _Disconnect()
        {
            // Runs only when auto status is enabled: the connection is flushed, then a command
            // turns auto status off. A flush failure is logged and handled, but the command is
            // still sent.
            if (_proc.AutoStatus.Enabled)
            {
                try
                {
                    ((IDeviceConnection)_device).FlushConnection();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, nameof(_Disconnect));
                    ExceptionHandler.Handle(ex);
                }
                _proc.SendCmd_WriteAutoStatus(false);
            }
        }

        protected override void _AttachEvents()
        {
            // Subscribes to processor data and error events, then routes PropertyChanged from
            // every processor-level and every per-receiver parameter to Parameter_ValueChanged.
            _proc.DataChanged += new DataChangedEventHandler(On_DeviceDataChanged);
            _proc.ErrorResponse += new ErrorEventHandler(On_ErrorResponse);

            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);

            foreach (Receiver rx in _proc.Receivers)
            {
                rx.DataChanged += new DataChangedEventHandler(On_ReceiverDataChanged);
                foreach (Parameter param in rx.Parameters.Values)
                    param.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);
            }
        }

        protected override void _DetachEvents()
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method. The subscriptions here must mirror _AttachEvents exactly, or a handler
            // stays attached.
            _proc.DataChanged -= new DataChangedEventHandler(On_DeviceDataChanged);
            _proc.ErrorResponse -= new ErrorEventHandler(On_ErrorResponse);

            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);

            foreach (Receiver rx in _proc.Receivers)
            {
                rx.DataChanged -= new DataChangedEventHandler(On_ReceiverDataChanged);
                foreach (Parameter param in rx.Parameters.Values)
                    param.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);
            }
        }

        protected override void _Close()
        {
            // Deselects through the properties rather than the fields, so each channel's live
            // control is hidden through OpenCloseConnection.
            Ch1_Selected = false;
            Ch2_Selected = false;
            Ch3_Selected = false;
            Ch4_Selected = false;
        }

        protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            // Events can arrive on a non-UI thread. The call is re-queued asynchronously on the UI
            // thread and this invocation returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }

            /* Handle new style messages */
            if (!_OnNetv21_DeviceDataChanged(sender, e))
            {
                // Only when the shared NETv21 handler does not consume the message does a
                // System_Error message update the error list from the processor's errors.
                if (e.Group == (byte)Norberio.Protocol.NETv21Msg.Group.System && e.Command == (int)Norberio.Protocol.NETv21Msg.Command.System_Error)
                    UpdateErrors(_proc.Errors);
            }
        }

        /// <summary>
        /// Unlike the data-changed handlers, this uses the synchronous Dispatcher.Invoke, so the
        /// raising thread waits until the UI thread has handled the change.
        /// </summary>
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            /* update UI from serial thread */
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            // The parameter ID picks the property, and the zero-based param.Index picks the
            // channel. For example, Index 2 with the Name id raises "Ch3_Name", and the binding
            // then re-reads the getter, which fetches the fresh value. An Index outside 0 to 3
            // builds a name that matches no property.
            if (sender is Parameter param)
            {
                switch (param.ID)
                {
                    case Proc.uid_Tuning_Rx_GroupId:
                    case Proc.uid_Tuning_Rx_ChannelId:
                        OnPropertyChanged($"Ch{param.Index + 1}_GrCh");
                        break;
                    case Proc.uid_Tuning_Rx_Name:
                        OnPropertyChanged($"Ch{param.Index + 1}_Name");
                        break;
                    // Parameter 1025 is treated the same as the tuned frequency and refreshes
                    // ChN_TunedFreq.
                    case 1025:
                    case Proc.uid_Tuning_Rx_TunedFreq:
                        OnPropertyChanged($"Ch{param.Index + 1}_TunedFreq");
                        break;
                }
            }
        }

        private void On_ReceiverDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_ReceiverDataChanged(sender, e)));
                return;
            }

            // System_Error messages from a receiver update the error list, tagged with that
            // receiver's RxIndex as text.
            if (e.Group == (byte)Norberio.Protocol.NETv21Msg.Group.System && e.Command == (int)Norberio.Protocol.NETv21Msg.Command.System_Error)
            {
                if (sender is Receiver rx)
                    UpdateErrors(rx.Errors, $"{rx.RxIndex}");
            }
        }

        /// <summary>
        /// Zero-based channel index; the receiver at the same index is handed to
        /// ShowHideLiveControl with the show or hide flag.
        /// </summary>
        protected void OpenCloseConnection(int i_ch, bool isChecked)
        {
            ShowHideLiveControl(i_ch, isChecked, _proc.Receivers[i_ch]);
        }

        /// <summary>
        /// The status is pushed when it is Normal, when there is no sender, or when the sender is
        /// the main processor or the first live control's channel; any other sender is ignored.
        /// When it applies, all four live controls and all four TypeWarning values get the same
        /// status.
        /// </summary>
        protected override void _SetViewStatus(object sender, bool ovr)
        {
            if (_viewStatus == ViewStatus.Normal ||
                sender == null ||
                sender == _device.MainProcessor ||
                _liveMonitorControls[0].Channel == sender)
            {
                ((MCR54Live)_liveMonitorControls[0]).SetViewStatus(_viewStatus, ovr);
                ((MCR54Live)_liveMonitorControls[1]).SetViewStatus(_viewStatus, ovr);
                ((MCR54Live)_liveMonitorControls[2]).SetViewStatus(_viewStatus, ovr);
                ((MCR54Live)_liveMonitorControls[3]).SetViewStatus(_viewStatus, ovr);

                Ch1_TypeWarning = (int)_viewStatus;
                Ch2_TypeWarning = (int)_viewStatus;
                Ch3_TypeWarning = (int)_viewStatus;
                Ch4_TypeWarning = (int)_viewStatus;
            }
        }

        /// <summary>
        /// Restores selections. Each channel flagged in _chSelected has its flag cleared and is
        /// then selected through its property, which opens its live control. After that, any live
        /// control already reporting Monitored is selected as well. Exceptions are only logged.
        /// </summary>
        protected override void InitCheckAllChild()
        {
            try
            {
                if (_liveMonitorControls != null)
                {
                    if (_chSelected[0])
                    {
                        _chSelected[0] = false;
                        Ch1_Selected = true;
                    }
                    if (_chSelected[1])
                    {
                        _chSelected[1] = false;
                        Ch2_Selected = true;
                    }
                    if (_chSelected[2])
                    {
                        _chSelected[2] = false;
                        Ch3_Selected = true;
                    }
                    if (_chSelected[3])
                    {
                        _chSelected[3] = false;
                        Ch4_Selected = true;
                    }

                    if (_liveMonitorControls[0].Monitored)
                        Ch1_Selected = true;
                    if (_liveMonitorControls[1].Monitored)
                        Ch2_Selected = true;
                    if (_liveMonitorControls[2].Monitored)
                        Ch3_Selected = true;
                    if (_liveMonitorControls[3].Monitored)
                        Ch4_Selected = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(InitCheckAllChild));
            }
        }

        protected override void CheckAllChild()
        {
            try
            {
                // Selects all four channels, opening every live control, but only while connected.
                // A failure is logged and reported in a message box titled with the model name and
                // serial.
                if (Connected)
                {
                    Ch1_Selected = true;
                    Ch2_Selected = true;
                    Ch3_Selected = true;
                    Ch4_Selected = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(CheckAllChild));
                MessageBox.Show("Error enabling live controls",
                    $"{WDevice.GetDeviceModelName(_device.DeviceModel)} {_device.Serial.Value}",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void InitAllChild()
        {
            try
            {
                // When connected, re-initializes each live control with the device and the
                // receiver at the same index; null slots are skipped and failures are only logged.
                if (Connected)
                    for (int i = 0; i < _liveMonitorControls.Count; i++)
                        if (_liveMonitorControls[i] != null)
                            _liveMonitorControls[i].Init(_device,
                                _proc.Receivers[i]);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(InitAllChild));
            }
        }

        protected override void UpgradeItem()
        {
            /* refresh item controls */
            try
            {
                // Refreshes all four channels. Self-assignments such as Ch1_Name = Ch1_Name make
                // the getter re-read the device and the setter raise PropertyChanged. Selected
                // channels also have their live control shown again through OnShowLiveCtrl. The
                // loop index is cast to Rx to pick each channel's properties.
                if (Connected)
                    for (int i = 0; i < 4; i++)
                    {
                        Receiver rx = _proc.Receivers[i];
                        switch ((Rx)i)
                        {
                            case Rx.RX1:
                                Ch1_Name = Ch1_Name;
                                Ch1_TunedFreq = Ch1_TunedFreq;
                                Ch1_GrCh = Ch1_GrCh;
                                if (Ch1_Selected)
                                    OnShowLiveCtrl(_liveMonitorControls[i], rx, i);
                                break;
                            case Rx.RX2:
                                Ch2_Name = Ch2_Name;
                                Ch2_TunedFreq = Ch2_TunedFreq;
                                Ch2_GrCh = Ch2_GrCh;
                                if (Ch2_Selected)
                                    OnShowLiveCtrl(_liveMonitorControls[i], rx, i);
                                break;
                            case Rx.RX3:
                                Ch3_Name = Ch3_Name;
                                Ch3_TunedFreq = Ch3_TunedFreq;
                                Ch3_GrCh = Ch3_GrCh;
                                if (Ch3_Selected)
                                    OnShowLiveCtrl(_liveMonitorControls[i], rx, i);
                                break;
                            case Rx.RX4:
                                Ch4_Name = Ch4_Name;
                                Ch4_TunedFreq = Ch4_TunedFreq;
                                Ch4_GrCh = Ch4_GrCh;
                                if (Ch4_Selected) 
                                    OnShowLiveCtrl(_liveMonitorControls[i], rx, i);
                                break;
                        }
                    }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(UpgradeItem));
                MessageBox.Show("Error refresh connection control",
                    $"{WDevice.GetDeviceModelName(_device.DeviceModel)} {_device.Serial.Value}",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void OnBrowseCompleted()
        {
        }

        public override int GetChannelsNumber()
        {
            // Reports 1 whenever _device is set, which the constructor ensures, and defers to the
            // base count otherwise.
            if (_device != null)
                return 1;
            else
                return base.GetChannelsNumber();
        }

        public override System.Collections.Generic.Dictionary<string, object> GetPropertyDict()
        {
            // Values come through the getters, so online the snapshot holds freshly read receiver
            // values and offline the cached ones. The keys repeat the property names.
            return new Dictionary<string, object>
            {
                { "Serial", Serial },
                { "Ch1_TunedFreq",  Ch1_TunedFreq },
                { "Ch1_Name",  Ch1_Name },
                { "Ch1_GrCh",  Ch1_GrCh },
                { "Ch1_Type",  Ch1_Type },
                { "Ch2_TunedFreq",  Ch2_TunedFreq },
                { "Ch2_Name",  Ch2_Name },
                { "Ch2_GrCh",  Ch2_GrCh },
                { "Ch2_Type",  Ch2_Type },
                { "Ch3_TunedFreq",  Ch3_TunedFreq },
                { "Ch3_Name",  Ch3_Name },
                { "Ch3_GrCh",  Ch3_GrCh },
                { "Ch3_Type",  Ch3_Type },
                { "Ch4_TunedFreq",  Ch4_TunedFreq },
                { "Ch4_Name",  Ch4_Name },
                { "Ch4_GrCh",  Ch4_GrCh },
                { "Ch4_Type",  Ch4_Type }
            };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The settings window is built only while _settingsWnd is null; later calls restore it
            // from minimized or focus it.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd
                {
                    Device = _device,
                    MultipleColumnMinWidth = 120,
                    HeaderTypeName = "Wpf_SelvaVio.MCR54.Settings.ParamName"
                };

                // Level 0 pages are top level. A Level 1 page names its parent through ParentLevel
                // and ParentHeader, which must equal a top-level Header: ROUTE, HEADPHONES and CAL
                // TONE sit under AUDIO, and SUPPLIES DIAGNOSTIC sits under INFO. RF and AUDIO get
                // one column per processor channel; the others use a single column.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "RF",
                    Title = "Radio frequency settings",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamRf",
                    Level = 0,
                    ChannelsNum = _proc.Channels.Count,
                    HasChHeader = true
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "AUDIO",
                    Title = "Audio settings",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamAudio",
                    Level = 0,
                    ChannelsNum = _proc.Channels.Count,
                    HasChHeader = true
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "ROUTE",
                    Title = "Advance audio routing",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamAudioAdvance",
                    Level = 1,
                    ChannelsNum = 1,
                    HasChHeader = false,
                    ParentLevel = 0,
                    ParentHeader = "AUDIO"
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "HEADPHONES",
                    Title = "Headphones settings",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamHeadphone",
                    Level = 1,
                    ChannelsNum = 1,
                    HasChHeader = false,
                    ParentLevel = 0,
                    ParentHeader = "AUDIO"
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "CAL TONE",
                    Title = "Calibration tone control",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamCalTone",
                    Level = 1,
                    ChannelsNum = 1,
                    HasChHeader = false,
                    ParentLevel = 0,
                    ParentHeader = "AUDIO"
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "SETTINGS",
                    Title = "Miscellaneous settings",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamMisc",
                    Level = 0,
                    ChannelsNum = 1,
                    HasChHeader = false
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "PANEL",
                    Title = "Panel settings",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamPanel",
                    Level = 0,
                    ChannelsNum = 1,
                    HasChHeader = false
                });
                // The presets page turns off apply and revert.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "PRESETS",
                    Title = "Load / store presets",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamPreset",
                    Level = 0,
                    ChannelsNum = 1,
                    EnableApply = false,
                    EnableRevert = false
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "ACTIVATION CODE",
                    Title = "Companders activation code",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ActCode",
                    Level = 0,
                    ChannelsNum = 1
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "INFO",
                    Title = "Device information",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamInfo",
                    Level = 0,
                    ChannelsNum = 1
                });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr
                {
                    Header = "SUPPLIES DIAGNOSTIC",
                    Title = "Internal power supplies",
                    TypeName = "Wpf_SelvaVio.MCR54.Settings.ParamDiagnostic",
                    Level = 1,
                    ChannelsNum = 1,
                    ParentLevel = 0,
                    ParentHeader = "INFO"
                });

                // The window's channel count comes from the processor's channels. All four Editing
                // flags are raised only after the window has been shown.
                _settingsWnd.ChannelsNum = _proc.Channels.Count;
                ShowParamWnd(990, 680);
                Ch1_Editing = true;
                Ch2_Editing = true;
                Ch3_Editing = true;
                Ch4_Editing = true;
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
            // Both close paths clear all four Editing flags. Because their setters notify only on
            // change, running both paths raises each notification once.
            base.OnSettingsWnd_Closed(sender, e);
            Ch1_Editing = false;
            Ch2_Editing = false;
            Ch3_Editing = false;
            Ch4_Editing = false;
        }
        protected override void OnParamWndClosed(object sender, EventArgs e)
        {
            base.OnParamWndClosed(sender, e);
            Ch1_Editing = false;
            Ch2_Editing = false;
            Ch3_Editing = false;
            Ch4_Editing = false;
        }
    }
}
