/*
 * Provides the connection-list entry for an MPR52Eng receiver with two channels, RX1 and RX2, plus
 * the plugin classes that create that entry and scan for the device models. The control keeps
 * per-channel name, frequency, group/channel and selection values for WPF binding. Online, the
 * getters re-read these from the processor's receivers; offline, they return the last value set.
 * Processor and receiver events are moved onto the UI thread, and then they either raise property
 * notifications or change state, for example dropping RX2 when stereo mode ends. Selecting a
 * channel opens or closes its live monitor control, and the settings window marks both channels as
 * being edited while it is open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.DivOpMode;
using SeldeVo.MPR52Eng;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.MPR52_ENG
{
    public partial class MPR52Eng_ConnListCtrl : Wpf_SelvaVio.Plugin.ConnListCtrl
    {
        /// <summary>
        /// Passed to the base constructor as the name prefix for this list control.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "MPR52Eng";

        /// <summary>
        /// Cached once in the constructor from the device's main processor; every receiver lookup
        /// by channel index goes through it.
        /// </summary>
        private TIProc _proc;
        /// <summary>
        /// Backing values for the bound channel properties. Offline they are the only source;
        /// online the getters overwrite them from the receivers on each read.
        /// </summary>
        private string _ch1_Name = "";
        private string _ch2_Name = "";
        /// <summary>
        /// Last operating mode seen. It is compared with the processor's current mode when an
        /// RF_SETTINGS op-mode message arrives, so that a change between Standard and the stereo
        /// modes is detected only once.
        /// </summary>
        private Mode _divOpMode;
        private string _ch1_TunedFreq;
        private string _ch2_TunedFreq;
        private string _ch1_GrCh;
        private string _ch2_GrCh;
        private bool _ch1_Selected;
        private bool _ch2_Selected;
        private bool _ch1_Visible;
        private bool _ch2_Visible;
        /// <summary>
        /// Channel type labels start as RX1 and RX2, and the constructor sets them again through
        /// the properties so that bindings get notified.
        /// </summary>
        private string _ch1_Type = "RX1";
        private string _ch2_Type = "RX2";
        /// <summary>
        /// Holds the current view status cast to int and is set by _SetViewStatus for both channels
        /// at the same time.
        /// </summary>
        private int _ch1_TypeWarning;
        private int _ch2_TypeWarning;
        /// <summary>
        /// True while the settings window is open, so the UI can highlight the channel.
        /// </summary>
        private bool _Ch1_Editing;
        private bool _Ch2_Editing;
        /// <summary>
        /// Mirrors the click state that is forwarded to the base class through SetClicked.
        /// </summary>
        private bool _Ch1_Clicked;
        private bool _Ch2_Clicked;

        public MPR52Eng_ConnListCtrl(MPR52Eng device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")       //ConnListCtrl
        {
            InitializeComponent();

            // A null device gives an offline control on a new MPR52Eng instance, so _proc and the
            // receiver list still exist for the loop below.
            if (device != null)
                _device = device;
            else 
            {
                _device = new MPR52Eng();
                Offline = true;
            }

            // The rest of the constructor and every channel index depend on this cast giving the
            // processor that owns the receivers.
            _proc = _device.MainProcessor as TIProc;


            // These lists are indexed like _proc.Receivers: entry i of _chActive, _chSelected and
            // _liveMonitorControls belongs to receiver i.
            _chActive = new List<bool>();
            _chSelected = new List<bool>();

            Ch1_Type = "RX1";
            Ch2_Type = "RX2";

            // Each receiver starts active and unselected and gets its own live monitor control,
            // which knows its index and this parent. Its MonitorChanged is routed to the base
            // handler.
            for (int i = 0; i < _proc.Receivers.Count; i++)
            {
                _chActive.Add(true);
                _chSelected.Add(false);

                _liveMonitorControls.Add(new MPR52EngLive(_device as MPR52Eng, _proc.Receivers[i], this, i));
                _liveMonitorControls[i].MonitorChanged += OnCtrlMonitorChanged;
            }

            // Takes a snapshot of the starting mode so that the first op-mode message can be
            // compared against it.
            _divOpMode  = _proc.DivOpMode.Value;

            LayoutRoot.ContextMenu = _ctxMenu;
        }

        //Parametri per GUI
        public string Ch1_TunedFreq
        {
            get
            {
                // When online the cached string is refreshed from RX1 before it is returned, but
                // no change notification is raised here. On_ReceiverDataChanged raises one so that
                // bindings call this getter again.
                if (Offline == false && _device != null)
                {
                    Rx rx = _proc.Receivers[(int)RX.RX1];
                    // Formats the tuned frequency in MHz with 3 decimals through the shared
                    // formatter.
                    _ch1_TunedFreq = Wpf_SelvaVio.Plugin.Formatter.FreqMHz(rx.TunedFreq.FreqHz, true, 3);
                }
                return _ch1_TunedFreq;
            }
            set
            {
                // Offline this value is what the getter returns. Online it lasts only until the
                // next read.
                _ch1_TunedFreq = value;
                OnPropertyChanged("Ch1_TunedFreq");
            }
        }

        public string Ch2_TunedFreq
        {
            get
            {
                // Same refresh-on-read pattern as Ch1_TunedFreq, using RX2.
                if (Offline == false && _device != null)
                {
                    Rx rx = _proc.Receivers[(int)RX.RX2];
                    _ch2_TunedFreq = Wpf_SelvaVio.Plugin.Formatter.FreqMHz(rx.TunedFreq.FreqHz, true, 3);
                }
                return _ch2_TunedFreq;
            }
            set
            {
                _ch2_TunedFreq = value;
                OnPropertyChanged("Ch2_TunedFreq");
            }
        }

        public string Ch1_Name
        {
            get
            {
                // Online the name comes from RX1's Name.Value; offline the stored string is
                // returned.
                if (Offline == false && _device != null)
                {
                    Rx rx = _proc.Receivers[(int)RX.RX1];
                    _ch1_Name = rx.Name.Value;
                }
                return _ch1_Name;
            }
            set
            {
                _ch1_Name = value;
                OnPropertyChanged("Ch1_Name");
            }
        }

        public string Ch2_Name
        {
            get
            {
                // Same refresh-on-read pattern as Ch1_Name, using RX2.
                if (Offline == false && _device != null)
                {
                    Rx rx = _proc.Receivers[(int)RX.RX2];
                    _ch2_Name = rx.Name.Value;
                }
                return _ch2_Name;
            }
            set
            {
                _ch2_Name = value;
                OnPropertyChanged("Ch2_Name");
            }
        }

        public string Ch1_GrCh
        {
            get
            {
                if (Offline == false && _device != null)
                {
                    Rx rx = _proc.Receivers[(int)RX.RX1];
                    // Group/channel text is built from RX1's tuned group and channel together with
                    // the processor's SyncGroup.
                    _ch1_GrCh = Wpf_SelvaVio.Plugin.Formatter.GrCh(rx.TunedChannel.Group, rx.TunedChannel.Channel, (_device.MainProcessor as TIProc).SyncGroup);
                }
                return _ch1_GrCh;
            }
            set
            {
                _ch1_GrCh = value;
                OnPropertyChanged("Ch1_GrCh");
            }
        }

        public string Ch2_GrCh
        {
            get
            {
                if (Offline == false && _device != null)
                {
                    Rx rx = _proc.Receivers[(int)RX.RX2];
                    // Same group/channel formatting as Ch1_GrCh, using RX2.
                    _ch2_GrCh = Wpf_SelvaVio.Plugin.Formatter.GrCh(rx.TunedChannel.Group, rx.TunedChannel.Channel, (_device.MainProcessor as TIProc).SyncGroup);
                }
                return _ch2_GrCh;
            }
            set
            {
                _ch2_GrCh = value;
                OnPropertyChanged("Ch2_GrCh");
            }
        }

        public string Ch1_Type
        {
            get { return _ch1_Type; }
            set
            {
                _ch1_Type = value;
                OnPropertyChanged("Ch1_Type");
            }
        }

        public string Ch2_Type
        {
            get { return _ch2_Type; }
            set
            {
                _ch2_Type = value;
                OnPropertyChanged("Ch2_Type");
            }
        }

        public bool Ch1_Selected
        {
            get { return _ch1_Selected; }
            set
            {
                // The field is stored before the live control is opened or closed, so it keeps the
                // new value even if OpenCloseConnection throws. The exception is logged and
                // traced, and the notification below is still raised.
                _ch1_Selected = value;

                try
                {
                    // True shows RX1's live monitor control and false hides it, through
                    // OpenCloseConnection.
                    OpenCloseConnection((int)RX.RX1, _ch1_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "Ch1_Selected");
                    Norberio.Common.Log.TraceException(ex, "");
                    ExceptionHandler.Break();
                } 
                OnPropertyChanged("Ch1_Selected");
            }
        }

        public bool Ch2_Selected
        {
            get { return _ch2_Selected; }
            set
            {
                // Same flow as Ch1_Selected for RX2: the value is stored first, a failure is
                // logged, and the notification is always raised.
                _ch2_Selected = value;

                try
                {
                    OpenCloseConnection((int)RX.RX2, _ch2_Selected);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "Ch2_Selected");
                    Norberio.Common.Log.TraceException(ex, "");
                    ExceptionHandler.Break();
                } 
                OnPropertyChanged("Ch2_Selected");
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

        public bool Ch2_Visible
        {
            get { return _ch2_Visible; }
            set
            {
                _ch2_Visible = value;
                OnPropertyChanged("Ch2_Visible");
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

        public int Ch2_TypeWarning
        {
            get { return _ch2_TypeWarning; }
            set
            {
                _ch2_TypeWarning = value;
                OnPropertyChanged("Ch2_TypeWarning");
            }
        }

        public bool Ch1_Editing
        {
            get { return _Ch1_Editing; }
            set
            {
                // Notifies only on a real change, so repeated true or false assignments from the
                // settings-window handlers raise no extra events.
                if (_Ch1_Editing != value)
                {
                    _Ch1_Editing = value;
                    OnPropertyChanged("Ch1_Editing");
                }
                //there are no proprieties that need to be set, only highlight the element to signify that it is being edited
            }
        }

        public bool Ch2_Editing
        {
            get { return _Ch2_Editing; }
            set
            {
                // Same change-only notification as Ch1_Editing.
                if (_Ch2_Editing != value)
                {
                    _Ch2_Editing = value;
                    OnPropertyChanged("Ch2_Editing");
                }
                //there are no proprieties that need to be set, only highlight the element to signify that it is being edited
            }
        }

        public bool Ch1_Clicked
        {
            get { return _Ch1_Clicked; }
            set
            {
                // Only a real change is notified and forwarded to SetClicked. Setting the same
                // value twice sends nothing to the base class.
                if (_Ch1_Clicked != value)
                {
                    _Ch1_Clicked = value;
                    OnPropertyChanged("Ch1_Clicked");
                    SetClicked((int)RX.RX1, value);
                }
            }
        }

        public bool Ch2_Clicked
        {
            get { return _Ch2_Clicked; }
            set
            {
                // Same change-only behaviour as Ch1_Clicked, for RX2.
                if (_Ch2_Clicked != value)
                {
                    _Ch2_Clicked = value;
                    OnPropertyChanged("Ch2_Clicked");
                    SetClicked((int)RX.RX2, value);
                }
            }
        }

        /// <summary>
        /// Does nothing while disconnected or during a firmware upgrade. Otherwise it recomputes
        /// Streaming from IsStreamingRequired on each periodic tick.
        /// </summary>
        protected override void Periodic()
        {
            if (Connected == false)
                return;

            if (IsFwUpgradeRunning() == true)
                return;

            Streaming = IsStreamingRequired();
        }

        //Return a list of visible ctrl (mono = 1, stereo = 2)
        public List<Object> ActiveChannels
        {
            get
            {
                // RX1 is listed whenever it is active. RX2 is added only in Stereo or
                // Stereo_via_link_cable mode and only when it is also active, so Standard mode
                // gives a single entry.
                List<Object> ret = new List<Object>();
                if (_chActive[(int)RX.RX1] == true) ret.Add((int)RX.RX1);

                // Reads the live processor mode rather than the _divOpMode snapshot, so the answer
                // is correct during the op-mode handler even before the snapshot is updated.
                Mode m = _proc.DivOpMode.Value;
                if ((m == Mode.Stereo || m == Mode.Stereo_via_link_cable) &&
                   _chActive[(int)RX.RX2] == true) ret.Add((int)RX.RX2);

                return ret;
            }
        }

        public override bool Monitored
        {
            // The device counts as monitored when either channel is selected.
            get { return Ch1_Selected || Ch2_Selected; }
        }

        protected override void _Disconnect()
        {
            // Only acts when auto-status broadcasting is on: the connection is flushed, then auto
            // status is switched off. A flush exception is handled and the disable command is
            // still sent.
            TIProc proc = _device.MainProcessor as TIProc;
            if (proc.AutoStatus.Enabled == true)
            {
                //se sta facendo broadcasting e non ho la conferma che dopo il mio messaggio 
                //non ci sia nessun messaggio arrivato, non mando nulla
                //altrimenti potrebbe arrivare un ack non atteso e mandare in errore il programma
                //alla successiva lettura
                try
                {
                    ((IDeviceConnection)_device).FlushConnection();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "_Disconnect");
                    ExceptionHandler.Handle(ex, true);
                }

                // Turns automatic status reporting off with the arguments false and 0.
                proc.SendCmd_WriteAutoStatus(false, 0);
            }
        }

        /// <summary>
        /// Subscribes to processor data and error events and to every receiver's data event.
        /// _DetachEvents removes exactly the same handlers, so any handler added here must also be
        /// removed there to avoid duplicate calls.
        /// </summary>
        protected override void _AttachEvents()
        {
            TIProc proc = _device.MainProcessor as TIProc;
            proc.DataChanged += On_DeviceDataChanged;
            proc.ErrorResponse += On_ErrorResponse;

            foreach (Rx rx in proc.Receivers)
            {
                rx.DataChanged += On_ReceiverDataChanged;
            }
        }

        protected override void _DetachEvents()
        {
            TIProc proc = _device.MainProcessor as TIProc;
            proc.DataChanged -= On_DeviceDataChanged;
            proc.ErrorResponse -= On_ErrorResponse;

            foreach (Rx rx in proc.Receivers)
            {
                rx.DataChanged -= On_ReceiverDataChanged;
            }
        }

        /// <summary>
        /// Closing deselects only RX1, which hides its live control through the Ch1_Selected
        /// setter.
        /// </summary>
        protected override void _Close()
        {
            Ch1_Selected = false;
        }

        protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            // Events may arrive off the UI thread, so the call is queued on the dispatcher with
            // the same arguments and this invocation returns. The queued call then passes the
            // check.
            if (Dispatcher.CheckAccess() == false)
            {
                Dispatcher.BeginInvoke(new Action(() => { On_DeviceDataChanged(sender, e); }));
                return;
            }

            // Messages already handled by the shared NETv2 handler stop here.
            if (_OnNetv2_DeviceDataChanged(sender, e) == true)
                return;

            var proc = _device.MainProcessor as TIProc;
            switch ((NETv2Msg.Cmd)e.Command)
            {
                // APPVER and RXCONFIG need no action in this control.
                case NETv2Msg.Cmd.APPVER:
                    break;

                case NETv2Msg.Cmd.RXCONFIG:
                    break;

                case NETv2Msg.Cmd.ERRORS: 
                    // Errors from the processor are pushed to the error display only while
                    // connected, with an empty source label.
                    if (Connected)
                        UpdateErrors(proc.Errors, "");
                    break;

                case NETv2Msg.Cmd.RF_SETTINGS:
                    if (e.SubCommand == (int)NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE)
                    {
                        // Acts only when the new mode differs from the snapshot. Example: Stereo
                        // to Standard notifies ActiveChannels and deselects RX2, which closes its
                        // live control. Standard to Stereo only notifies. Stereo to
                        // Stereo_via_link_cable does neither, but still updates the snapshot.
                        if (_divOpMode != _proc.DivOpMode.Value)
                        {
                            switch (_divOpMode)
                            {
                                case Mode.Standard:
                                    OnPropertyChanged("ActiveChannels");
                                    break;
                                case Mode.Stereo:
                                case Mode.Stereo_via_link_cable:
                                    if (_proc.DivOpMode.Value == Mode.Standard)
                                    {
                                        OnPropertyChanged("ActiveChannels");
                                        Ch2_Selected = false;
                                    }
                                    break;
                            }
                            // The snapshot must be updated after the switch, because the switch
                            // branches on the old mode.
                            _divOpMode = _proc.DivOpMode.Value;
                        }
                    }
                    break;
            }
        }

        private void On_ReceiverDataChanged(object sender, DataChangedEventArgs e)
        {
            // Receiver events are marshalled to the UI thread in the same way as processor events.
            if (Dispatcher.CheckAccess() == false)
            {
                Dispatcher.BeginInvoke(new Action(() => { On_ReceiverDataChanged(sender, e); }));
                return;
            }

            TIProc proc = _device.MainProcessor as TIProc;

            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.ERRORS:
                    // Receiver errors are labelled "RF " followed by the receiver id so they can
                    // be told apart from processor errors.
                    if (Connected)
                        UpdateErrors((sender as Rx).Errors, "RF " + (sender as Rx).RxId.ToString());
                    break;

                case NETv2Msg.Cmd.NAME:
                    switch ((sender as Rx).RxId)
                    {
                        case RX.RX1:
                            // The name is pushed through the setter so that bindings update.
                            // Online, the getter still reads Name.Value on the next access.
                            Ch1_Name = (sender as Rx).Name.ToString();
                            break;
                        case RX.RX2:
                            Ch2_Name = (sender as Rx).Name.ToString();
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.TUNECHANNEL:
                    switch ((sender as Rx).RxId)
                    {
                        case RX.RX1:
                            // Tuning changes only raise notifications, and the getters rebuild the
                            // text from the receiver when bindings read it again.
                            OnPropertyChanged("Ch1_GrCh");
                            break;
                        case RX.RX2:
                            OnPropertyChanged("Ch2_GrCh");
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.TUNEFREQUENCY:
                    switch ((sender as Rx).RxId)
                    {
                        case RX.RX1:
                            OnPropertyChanged("Ch1_TunedFreq");
                            break;
                        case RX.RX2:
                            OnPropertyChanged("Ch2_TunedFreq");
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows or hides the live control for channel i_ch with its receiver, passing -1 as the
        /// last argument.
        /// </summary>
        protected void OpenCloseConnection(int i_ch, bool isChecked)
        {
            //Apro la connessione alla periferica
            ShowHideLiveControl(i_ch, isChecked, _proc.Receivers[i_ch],-1);
        }

        protected override void _SetViewStatus(object sender, bool ovr)
        {
            // The status is applied when it is Normal, has no sender, or comes from the main
            // processor or from RX1's live-control channel. Both live controls and both warning
            // values are always updated together, so a non-Normal status coming from RX2's channel
            // is ignored.
            if (_viewStatus == Wpf_SelvaVio.Plugin.ViewStatus.Normal ||
                sender == null ||
                sender == _device.MainProcessor ||
                _liveMonitorControls[(int)RX.RX1].Channel == sender)
            {
                (_liveMonitorControls[(int)RX.RX1] as MPR52EngLive).SetViewStatus(_viewStatus, ovr);
                (_liveMonitorControls[(int)RX.RX2] as MPR52EngLive).SetViewStatus(_viewStatus, ovr);

                Ch1_TypeWarning = (int)_viewStatus;
                Ch2_TypeWarning = (int)_viewStatus;
            }
        }

        protected override void InitCheckAllChild()
        {
            try
            {
                if (_liveMonitorControls != null)
                {
                    // A pending selection flag is cleared before the property is set. The
                    // Ch1_Selected setter then opens the live control, so each pending flag is
                    // used only once.
                    if (_chSelected[(int)RX.RX1])
                    {
                        _chSelected[(int)RX.RX1] = false;
                        Ch1_Selected = true;
                    }
                    if (_chSelected[(int)RX.RX2])
                    {
                        _chSelected[(int)RX.RX2] = false;
                        Ch2_Selected = true;
                    }

                    // Channels whose live control is already being monitored are also marked
                    // selected. This calls OpenCloseConnection again with true.
                    if (_liveMonitorControls[(int)RX.RX1].Monitored == true)
                    {
                        Ch1_Selected = true;
                    }

                    if (_liveMonitorControls[(int)RX.RX2].Monitored == true)
                    {
                        Ch2_Selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "InitCheckAllChild");
            }
        }

        /// <summary>
        /// When connected, only RX1 is selected. Any failure is logged and reported in a message
        /// box titled with the model name and serial.
        /// </summary>
        protected override void CheckAllChild()
        {
            try
            {
                if (Connected)
                {
                    Ch1_Selected = true; 
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "CheckAllChild");

                MessageBox.Show("Error enabling live controls",
                                String.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } 

        protected override void InitAllChild()
        {
            try
            {
                if (Connected)
                {
                    // Re-initialises each existing live control with the device and the receiver
                    // at the same index, skipping null entries.
                    for (int i = 0; i < _liveMonitorControls.Count; i++)
                    {
                        if (_liveMonitorControls[i] != null)
                        {
                            _liveMonitorControls[i].Init(_device, _proc.Receivers[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "InitAllChild");
            }
        }

        protected override void UpgradeItem()
        {
            try
            {
                if (Connected)
                {
                    // Assumes at least two receivers, indexed as RX1 and RX2. The values are
                    // written through the setters so that every binding gets notified.
                    for (int i = 0; i < 2; i++)
                    {
                        Rx rx = _proc.Receivers[i];
                        switch ((RX)i)
                        {
                            case RX.RX1:
                                Ch1_Name = rx.Name.Value;
                                Ch1_TunedFreq = Wpf_SelvaVio.Plugin.Formatter.FreqMHz(rx.TunedFreq.FreqHz, true, 3);
                                Ch1_GrCh = Wpf_SelvaVio.Plugin.Formatter.GrCh(rx.TunedChannel.Group, rx.TunedChannel.Channel, (_device.MainProcessor as TIProc).SyncGroup);

                                // A selected channel has its live control shown again with the
                                // refreshed receiver.
                                if (Ch1_Selected == true)
                                    OnShowLiveCtrl(_liveMonitorControls[i], rx, i);
                                break;

                            case RX.RX2:
                                Ch2_Name = rx.Name.Value;
                                Ch2_TunedFreq = Wpf_SelvaVio.Plugin.Formatter.FreqMHz(rx.TunedFreq.FreqHz, true, 3);
                                Ch2_GrCh = Wpf_SelvaVio.Plugin.Formatter.GrCh(rx.TunedChannel.Group, rx.TunedChannel.Channel, (_device.MainProcessor as TIProc).SyncGroup);

                                if (Ch2_Selected == true)
                                    OnShowLiveCtrl(_liveMonitorControls[i], rx, i);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "UpgradeItem");
    
                MessageBox.Show("Error refresh connection control",
                                String.Format("{0} {1}", WDevice.GetDeviceModelName(_device.DeviceModel), _device.Serial.Value),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Nothing to do when browsing completes.
        /// </summary>
        protected override void OnBrowseCompleted()
        {
        }

        public override int GetChannelsNumber()
        {
            // Returns 1 whenever a device is set, which the constructor always does. The base
            // count is used only if _device is null.
            if (_device != null)
                return 1;

            return base.GetChannelsNumber();
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // The values are read through the getters, so online they are fresh from the
            // receivers. The key names are fixed strings shared with consumers of this dictionary.
            Dictionary<string, object> d = new Dictionary<string, object>();

            d.Add("Serial", Serial);

            d.Add("Ch1_TunedFreq", Ch1_TunedFreq);
            d.Add("Ch1_Name", Ch1_Name);
            d.Add("Ch1_GrCh", Ch1_GrCh);
            d.Add("Ch1_Type", Ch1_Type);

            d.Add("Ch2_TunedFreq", Ch2_TunedFreq);
            d.Add("Ch2_Name", Ch2_Name);
            d.Add("Ch2_GrCh", Ch2_GrCh);
            d.Add("Ch2_Type", Ch2_Type);

            return d;
        }

        #region assets

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The settings window is built only once, with eight sections. RF and AUDIO cover both
            // channels with channel headers, and the rest cover a single channel. Later calls
            // restore the window if it is minimized or otherwise focus it.
            if (_settingsWnd == null)
            {
                _settingsWnd = new Wpf_SelvaVio.Plugin.DeviceSettingsWnd();
                _settingsWnd.Device = _device;
                _settingsWnd.MultipleColumnMinWidth = 120;
                _settingsWnd.HeaderTypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamName";
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "CONFIG",
                    Title = "General configuration",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamConfig",
                    Level = 0,
                    ChannelsNum = 1
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "RF",
                    Title = "Radio frequency settings",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamRf",
                    Level = 0,
                    ChannelsNum = 2,
                    HasChHeader = true
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "AUDIO",
                    Title = "Audio settings",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamAudio",
                    Level = 0,
                    ChannelsNum = 2,
                    HasChHeader = true
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "HEADPHONE",
                    Title = "Headphone settings",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamHp",
                    Level = 0,
                    ChannelsNum = 1,
                    HasChHeader = false
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "PRESETS",
                    Title = "Load / store presets",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamPreset",
                    Level = 0,
                    ChannelsNum = 1
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "PANEL",
                    Title = "Panel settings",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamPanel",
                    Level = 0,
                    ChannelsNum = 1
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "ACTIVATION CODE",
                    Title = "Expanders activation code",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ActCode",
                    Level = 0,
                    ChannelsNum = 1
                });
                _settingsWnd.Settings.Add(new Wpf_SelvaVio.Plugin.DeviceSettingsDescr()
                {
                    Header = "INFO",
                    Title = "Device information",
                    TypeName = "Wpf_SelvaVio.MPR52_ENG.Settings.ParamInfo",
                    Level = 0,
                    ChannelsNum = 1
                });
                // After the window opens at 680 by 690, both channels are marked as being edited
                // until one of the close handlers below clears them.
                _settingsWnd.ChannelsNum = 1;
                ShowParamWnd(680, 690);
                Ch1_Editing = true;
                Ch2_Editing = true;
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
            {
                _settingsWnd.WindowState = WindowState.Normal;
            }
            else
            {
                _settingsWnd.Focus();
            }
        }

        protected override void OnSettingsWnd_Closed(object sender, EventArgs e)
        {
            // The base close handling runs first, then the edit highlight is removed from both
            // channels.
            base.OnSettingsWnd_Closed(sender, e);
            Ch1_Editing = false;
            Ch2_Editing = false;
        }

        protected override void OnParamWndClosed(object sender, EventArgs e)
        {
            // Same cleanup as OnSettingsWnd_Closed, for the parameter window close path.
            base.OnParamWndClosed(sender, e);
            Ch1_Editing = false;
            Ch2_Editing = false;
        }
        #endregion
    }

    /// <summary>
    /// Registers the receiver plugin. By default it targets WMPR52, and the minimum firmware
    /// version comes from the plugin manager.
    /// </summary>
    class PluginDevice : Wpf_SelvaVio.Plugin.PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(WDevice.Device.WMPR52) { }
        public PluginDevice(WDevice.Device device) :
            base(device, Wpf_SelvaVio.Plugin.PluginMgr.GetMinimumFwVersion(device), "Receiver") { } 

        #region IPluginDevice Members
        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, 
                                                                      WDevice.Device model = WDevice.Device.NONE)
        {
            //verifico se il device è corretto
            if (Device != null && Device.DeviceModel != WDevice.Device.WMPR52 && Device.DeviceModel != WDevice.Device.MPR52Eng) return null;
            // A null Device is let through and gives an offline control. A device of another model
            // gives null. The `as` cast also gives null, and so an offline control, when the
            // device is not an MPR52Eng instance.
            return new MPR52Eng_ConnListCtrl(Device as MPR52Eng, _minVersion);
        }

        public System.Collections.Generic.Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            //verifico se l'interfaccia è corretta
            if (IsCtrlValid(IterfaceCtrl))
            {
                // Returns the control's property dictionary only if IsCtrlValid accepts the
                // control, and null otherwise.
                return (IterfaceCtrl as Wpf_SelvaVio.Plugin.ConnListCtrl).GetPropertyDict();
            }
            return null;
        }

        #endregion IPluginDevice Members
    }

    /// <summary>
    /// Scans for both the WMPR52 and the MPR52Eng model identifiers.
    /// </summary>
    public class PluginScanDevice : Wpf_SelvaVio.Plugin.PluginScanBase
    {
        public PluginScanDevice()
            : base(new List<WDevice.Device>() {WDevice.Device.WMPR52, WDevice.Device.MPR52Eng}) { }
    }
}
