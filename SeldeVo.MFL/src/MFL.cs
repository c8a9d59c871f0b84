/*
 * Models a fiber sender device by joining a DeviceConnectionMgr, which owns the local port and
 * transport, with an FSProc main processor that decodes messages and holds the optical channels.
 * Messages from the local port and from a remote slave link both reach FSProc.HandleRxMsg. Opening
 * a connection gives the processor a Sender, and closing one clears it, so commands can only go
 * out while a link is up. For Ember+, the class builds a parameter tree from the processor's
 * channels and turns writes into link commands. Each command restarts a 5 second timer, and when
 * it fires all parameters are saved.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using EmberPlusProviderClassLib;
using EmberPlusProviderClassLib.EmberHelpers;
using EmberPlusProviderClassLib.Model;
using EmberPlusProviderClassLib.Model.Parameters;
using Norberio.Common;
using Norberio.EmberPlusServer;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Tibbo;
using Norberio.Transport;

namespace SeldeVo.MFL
{
    using Log = Norberio.Common.Log;
    using Node = EmberPlusProviderClassLib.Model.Node;

    /// <summary>
    /// M'Fiber lite Device Framework Class
    /// </summary>
    public class MFL : WDevice, IDeviceConnection, INetIfSupported, IRemotableDevice, IEmberPlusDevice
    {
        // Members
        DeviceConnectionMgr _devConnMgr;

        #region Constructor & Destructor
        /// <summary>
        /// MFL class constructor 
        /// </summary>
        public MFL() : base()
        {
            // connection manager 
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            // These handlers are attached in the constructor, before any Connect call, so the very
            // first open already gives the processor its sender.
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            // processor
            _mainProc = new FSProc(this);
            // Browse completion from the processor is passed on through OnBrowseCompleted.
            // InitMainProcessor runs only after _mainProc is assigned and this handler is
            // attached.
            _mainProc.BrowseCompleted += OnMainProcBrowseCompleted;
            base.InitMainProcessor();

            // factory defined device family flags
            _family = Family.FiberSender;

            // The timer is created stopped. StartEmberSaveParamTimer starts it only after an
            // Ember+ write has sent a command, and the elapsed handler stops it again, so it fires
            // once per burst of changes.
            _tmrEmberSaveParameters = new System.Timers.Timer() { Interval = 5 * 1000 };  // 5 sec
            _tmrEmberSaveParameters.Elapsed += OnTmrEmberSaveParameters_Elapsed;
        }

        /// <summary>
        /// MFL class destructor
        /// </summary>
        ~MFL()
        {
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Every open builds a new Sender over the manager's current transport, so outgoing
        /// commands always use the live transport. The event is then forwarded with the manager's
        /// original sender argument.
        /// </summary>
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // set main processor sender
            _mainProc.Sender = new Norberio.Transport.Sender(_devConnMgr.Transport);

            if (ConnectionOpened != null)
                ConnectionOpened(sender, e);       // raise event
        }

        /// <summary>
        /// RemoteConnectionClosed also calls this handler, so closing a local or a remote link
        /// clears the sender and raises ConnectionClosed in the same way.
        /// </summary>
        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // clear main processor sender
            _mainProc.Sender = null;

            if (ConnectionClosed != null)
                ConnectionClosed(sender, e);       // raise event
        }

        /// <summary>
        /// called on device reception of a message from connected port
        /// </summary>
        /// <param name="sender">port manager class</param>
        /// <param name="e">message event arguments</param>
        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            // Data from a remote link is handled by the same call (see RemoteDataRecevied), so the
            // processor cannot tell where a message came from.
            _mainProc.HandleRxMsg(e.Message);
        }

        /// <summary>
        /// called on MainProcessor completing browsing
        /// </summary>
        /// <param name="sender">MainProcessor</param>
        /// <param name="e">event arguments</param>
        private void OnMainProcBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }
        #endregion Event Handlers

        #region Events
        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;
        /// <summary>
        /// Subscribing here attaches the handler straight to the manager's CommunicationTimeout
        /// event. Handlers therefore receive the manager's own sender and arguments, not this
        /// device.
        /// </summary>
        public event Msg.EventHandler Timeout
        {
            add
            {
                _devConnMgr.CommunicationTimeout += value;
            }
            remove
            {
                _devConnMgr.CommunicationTimeout -= value;

            }
        }
        #endregion

        #region IConnection Members

        /// <summary>
        /// gets IsPortOpened
        /// </summary>
        public override bool IsPortOpened
        {
            get
            {
                // A remote proxy reports the state of its slave-manager link, which
                // RemoteConnectionOpened and RemoteConnectionClosed set and clear, not the state
                // of the local port.
                if (IsRemoteDeviceProxy)
                {
                    return this.IsConnectedThroughSlaveManager;
                }
                else
                {
                    return _devConnMgr.IsPortOpened;
                }
            }
        }

        /// <summary>
        /// connects to port indicate in conn'n data 
        /// </summary>
        /// <param name="connData">connection data to indicate port settings</param>
        /// <returns>status of opening port</returns>
        public bool Connect(Norberio.Physical.ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }

        /// <summary>
        /// reconnects the port
        /// </summary>
        /// <returns></returns>
        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }

        /// <summary>
        /// disconnects the port
        /// </summary>
        public void Disconnect()
        {
            // While communication is open, CloseCommunication is used instead of calling the
            // manager's Disconnect directly.
            if (IsOpened)
            {
                CloseCommunication();
            }
            else
            {
                _devConnMgr.Disconnect();
            }
        }

        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        /// <summary>
        /// opens communication log at designated path
        /// </summary>
        /// <param name="path">path to open the communication log</param>
        public void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }
        /// <summary>
        /// closes communication log
        /// </summary>
        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }
        /// <summary>
        /// ConnectionData
        /// </summary>
        public Norberio.Physical.ConnectionData ConnectionData
        {
            get { return _devConnMgr.ConnectionData; }
            set { _devConnMgr.ConnectionData = value; }
        }

        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }

        /// <summary>
        /// CommunicationTimeout
        /// </summary>
        public int CommunicationTimeout
        {
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }

        /// <summary>
        /// Max Tries
        /// </summary>
        public int MaxTries
        {
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }

        /// <summary>
        /// Transport
        /// </summary>
        public ITransport Transport
        {
            get { return _devConnMgr.Transport; }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// gets link pointer
        /// </summary>
        /// <param name="index">index of link in LinkIndex</param>
        /// <returns>link pointer</returns>
        public OpticalCh GetLink(FSProc.Link index)
        {
            // Any value whose integer is 4 or more returns null. Other values index
            // OpticalChannels directly.
            if ((int)index < 4)
            {
                return ((FSProc)_mainProc).OpticalChannels[(int)index];
            }
            return null;
        }

        #endregion
        #region INetIfSupported Members

        public INetIfDevice GetNetIfDevice
        {
            get
            {
                // A new manager is created on every read; no further entries are marked editable.
                TibboMgr _netifDevice = new TibboMgr();
                if (_netifDevice != null)
                {
                    _netifDevice.EditableParmeters = EditableParmeters.NONE;
                }
                return _netifDevice;
            }
        }

        #endregion

        #region IRemotableDevice Members

        private MasterControlAllowedMode _masterControlMode;
        public MasterControlAllowedMode MasterControlMode
        {
            get
            {
                return _masterControlMode;
            }
            set
            {
                // The setter acts only on a real change. Any mode other than None registers this
                // device with the RemoteServer singleton under that mode. None unregisters it with
                // false as the second argument. PropertyChanged is raised after the server call.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;
                    if (_masterControlMode != MasterControlAllowedMode.None)
                    {
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
                    }
                    else
                    {
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);
                    }
                    OnPropertyChanged("MasterControlMode");
                }
            }
        }


        private SlaveControlMode _slaveControlMode;
        public SlaveControlMode SlaveControlMode
        {
            get
            {
                return _slaveControlMode;
            }
            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;
                    // The flag follows the mode: any value other than None makes this device
                    // controlled by the slave manager.
                    ControlledBySlaveManager = (_slaveControlMode != SlaveControlMode.None);
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }
        public bool ControlledBySlaveManager { get; private set; }

        public void RemoteDataRecevied(byte[] data)
        {
            // The whole array is wrapped as one NETv2 message and passed to the same processor
            // path that local port messages use.
            NETv2Msg msg = new NETv2Msg(data, data.Length);
            if (msg != null)
            {
                _mainProc.HandleRxMsg(msg);
            }
        }

        public void RemoteConnectionOpened(Norberio.Transport.Sender sender)
        {
            // The remote sender is set to NETv2 before the processor gets it. Setting the flag
            // makes IsPortOpened report true for a proxy, and the event is raised with this device
            // as sender.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
            _mainProc.Sender = sender;
            IsConnectedThroughSlaveManager = true;

            if (ConnectionOpened != null)
                ConnectionOpened(this, EventArgs.Empty);       // raise event
        }

        public void RemoteConnectionClosed()
        {
            // The flag is cleared first, so IsPortOpened already reads false when the shared close
            // handler clears the sender and raises ConnectionClosed.
            IsConnectedThroughSlaveManager = false;
            OnConnectionClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commands are wrapped as NETv2 packets and silently dropped while the local
        /// port is closed.
        /// </summary>
        public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
        {
            if (_devConnMgr.IsPortOpened)
            {
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv2), priority);
            }
        }

        public IPAddress MasterManagerIp { get; set; }

        private string _slaveInputPassword = "";
        public string SlaveInputPassword
        {
            get
            {
                return _slaveInputPassword;
            }
            set
            {
                _slaveInputPassword = value;
            }
        }
        #endregion

        #region IEmberPlusDevice Members
        public event EventHandler EmberPlusDetachRequired;




        /// <summary>
        /// This one timer is shared by every Ember+ write on every channel, so changes to several
        /// channels are saved with a single SaveAllParameters call.
        /// </summary>
        private System.Timers.Timer _tmrEmberSaveParameters;

        public IEmberPlusDeviceProvider EmberPlusDeviceProvider
        {
            // Every access returns the EmberPlusServer singleton, so attach, detach and updates
            // all go to the same provider.
            get { return EmberPlusServer.Instance; }
        }

        public bool AttchRequired { get; set; }

        public void AttachToProvider()
        {
            // Attaching is tried only when the device is not attached yet. Exceptions from
            // AttachDevice are swallowed, and AttchRequired becomes true even when the attach
            // fails, so the flag records the request, not its success.
            if (!EmberPlusDeviceProvider.IsDeviceAttached(this))
            {
                try
                {
                    EmberPlusDeviceProvider.AttachDevice(this);
                }
                catch (Exception)
                {
                }
                finally
                {
                    AttchRequired = true;
                }
            }

        }

        public void DetachFromProvider()
        {
            // AttchRequired ends up false on every path: attached or not, and whether DetachDevice
            // throws or not.
            if (EmberPlusDeviceProvider.IsDeviceAttached(this))
            {
                try
                {
                    EmberPlusDeviceProvider.DetachDevice(this);
                }
                catch (Exception)
                {
                }
                finally
                {
                    AttchRequired = false;
                }
            }
            else
                AttchRequired = false;
        }

        public DeviceSubscriptionData ExecuteAttachToProvider(EmberPlusProvider provider, int id, Func<string, int, string, int, string> funcCreateIdentifier)
        {
            try
            {
                DeviceSubscriptionData data = new DeviceSubscriptionData();

                FSProc proc = (FSProc)MainProcessor;

                id = ConnectionData.Eth.RemoteIP.GetAddressBytes()[3];
                Node root = new Node(id, provider.ProviderRoot, funcCreateIdentifier("MFL", id, "root", -1)) { Description = $"MFL - {Serial.Value} ({ConnectionData.Eth.RemoteIP})" };
                data.Root = root;
                // Parameters are stored first by node index, then by a fixed key string such as
                // "gain_level". The same key strings are handled in UpdateOnDevice.
                data.Children = new Dictionary<int, Dictionary<string, Element>>();

                int nodeIndex = 0;
                // Node 0 is the common node and holds only the device name, so channel nodes are
                // numbered from 1.
                Node cmnNode = new Node(nodeIndex, root, funcCreateIdentifier("MFL", id, "Common", -1)) { Description = "Common" };


                int idx = 0;
                // Stream identifiers start at 1 and are never reset between channels.
                int streamId = 1;

                data.Children.Add(nodeIndex, new Dictionary<string, Element>());

                data.Children[nodeIndex].Add("name", cmnNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "name", -1), provider, false, proc.Name.Value, "Device name"));
                nodeIndex++;

                // nodeIndex grows only for channels that are not null, so the nodes stay
                // contiguous. For example, channels [A, null, B] become Optical_Ch1 and
                // Optical_Ch2.
                foreach (OpticalCh ch in proc.OpticalChannels)
                {
                    if (ch != null)
                    {
                        data.Children.Add(nodeIndex, new Dictionary<string, Element>());
                        Node chNode = new Node(nodeIndex, root, funcCreateIdentifier("MFL", id, $"Optical_Ch{nodeIndex}", nodeIndex)) { Description = $"Optical_Ch{nodeIndex}" };
                        ParameterBase tmp;

                        // Parameter numbers restart at 0 inside each channel node.
                        idx = 0;

                        data.Children[nodeIndex].Add("type", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "type", nodeIndex), provider, false, ch.Type == ChType.TX ? "TX" : "RX", "Type"));
                        data.Children[nodeIndex].Add("alias", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "ch_id", nodeIndex), provider, false, ch.AliasName, "ID"));
                        data.Children[nodeIndex].Add("ch_name", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "ch_name", nodeIndex), provider, false, ch.Name.Value, "Name"));
                        data.Children[nodeIndex].Add("status", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "status", nodeIndex), provider, false, ch.Status.On, "Power on state"));
                        data.Children[nodeIndex].Add("mode", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "mode", nodeIndex), provider, false, ch.Mode.ToString(), "Mode"));

                        if (ch is OptChTx)
                        {
                            OptChTx tx = (OptChTx)ch;

                            int filterMin, filterMax;
                            // Filter range for TX. With a validated band-pass filter the maximum
                            // is FiltersNum - 1, and the minimum is 0 (BAND_PASS) only if the
                            // filter is tunable, in which case a writable bp_filter frequency
                            // parameter is also added. Example: FiltersNum 4, tunable, gives 0..3;
                            // not tunable gives 1..3. Without a validated band-pass filter the
                            // range is EXTERNAL..INT_2, which is 1..3.
                            if (tx.IsBPFilterPresent && tx.BandPassFilter.Info.Validated)
                            {
                                filterMax = tx.FiltersNum - 1;
                                if (tx.BandPassFilter.Info.IsTunableFilterAvailable)
                                {
                                    data.Children[nodeIndex].Add("bp_filter", chNode.AddIntegerParameter(idx++, funcCreateIdentifier("MFL", id, "bp_filter", nodeIndex), provider, true, tx.BandPassFilter.Param.FreqMHz, tx.BandPassFilter.Info.MinFreq, tx.BandPassFilter.Info.MaxFreq, "Tuning bandpass filter"));
                                    filterMin = 0;
                                }
                                else
                                {
                                    filterMin = 1;
                                }
                            }
                            else
                            {
                                filterMin = 1;
                                filterMax = (int)Filter.INT_2;
                            }

                            // Of the TX parameters added here, only filter is writable. Its
                            // description text comes from the processor and uses the channel's
                            // band-pass filter.
                            data.Children[nodeIndex].Add("filter", chNode.AddIntegerParameter(idx++, funcCreateIdentifier("MFL", id, "filter", nodeIndex), provider, true, (int)ch.Filter, filterMin, filterMax, "Filter"));
                            data.Children[nodeIndex].Add("filter_descr", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "filter_descr", nodeIndex), provider, false, proc.GetFilterDescription(ch.Filter, tx.BandPassFilter), "Filter description"));
                            data.Children[nodeIndex].Add("ext_filter_att", chNode.AddRealParameter(idx++, funcCreateIdentifier("MFL", id, "ext_filter_att", nodeIndex), provider, false, tx.ExtFilterAtt.Value, tx.ExtFilterAtt.Min, tx.ExtFilterAtt.Max, "External filter attenuation"));
                        }
                        else
                        {
                            // For non-TX channels the range is INT_1..INT_1 (2..2), so only one
                            // value is offered. UpdateOnDevice also ignores filter writes unless
                            // the channel is TX in ANT mode.
                            data.Children[nodeIndex].Add("filter", chNode.AddIntegerParameter(idx++, funcCreateIdentifier("MFL", id, "filter", nodeIndex), provider, true, (int)ch.Filter, (int)Filter.INT_1, (int)Filter.INT_1, "Filter"));
                            data.Children[nodeIndex].Add("filter_descr", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "filter_descr", nodeIndex), provider, false, proc.GetFilterDescription(ch.Filter, null), "Filter description"));
                        }

                        data.Children[nodeIndex].Add("gain_mode", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "gain_mode", nodeIndex), provider, false, ch.GainMode.ToString(), "Gain mode"));
                        // Gain is writable from -40 to 40 and is rounded to half steps when
                        // written back (see UpdateOnDevice).
                        data.Children[nodeIndex].Add("gain_level", chNode.AddRealParameter(idx++, funcCreateIdentifier("MFL", id, "gain_level", nodeIndex), provider, true, ch.Gain.Value, -40, 40, "Gain level"));
                        tmp = chNode.AddIntegerParameter(idx, funcCreateIdentifier("MFL", id, "rf_level", nodeIndex), provider, false, (int)ch.Status.RFLevel, -40, 10, "RF level [dB]");
                        // The parameter is added with idx, not idx++; idx is advanced afterwards.
                        // Stream identifiers come from one counter shared by all channels, so
                        // each streamed parameter of the device gets its own identifier.
                        tmp.StreamIdentifier = streamId++;
                        data.Children[nodeIndex].Add("rf_level", tmp);
                        idx++;
                        data.Children[nodeIndex].Add("fail_safe", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "fail_safe", nodeIndex), provider, false, ch.IsFailsafeActive, "Fail safe activation"));
                        data.Children[nodeIndex].Add("booster", chNode.AddStringParameter(idx++, funcCreateIdentifier("MFL", id, "booster", nodeIndex), provider, false, proc.GetBoosterDescription(ch.IsBoostActive), "Booster activation"));
                        // Worked example of streamed identifiers: a TX channel followed by an RX
                        // channel gives rf_level 1, booster_v 2 and booster_i 3 for the TX
                        // channel, then rf_level 4, booster_v 5, booster_i 6 and opt_level 7 for
                        // the RX channel.
                        tmp = chNode.AddRealParameter(idx, funcCreateIdentifier("MFL", id, "booster_v", nodeIndex), provider, false, proc.GetBoosterVoltage(ch), 0, 20, "Booster voltage [V]");
                        tmp.StreamIdentifier = streamId++;
                        data.Children[nodeIndex].Add("booster_v", tmp);
                        idx++;
                        tmp = chNode.AddRealParameter(idx, funcCreateIdentifier("MFL", id, "booster_i", nodeIndex), provider, false, proc.GetBoosterCurrent(ch), 0, 2000, "Booster current [mA]");
                        tmp.StreamIdentifier = streamId++;
                        data.Children[nodeIndex].Add("booster_i", tmp);
                        idx++;

                        // RX-only values are read by casting Status to OptChRx.RxStatus. opt_level
                        // is streamed, and the alarms are read-only booleans.
                        if (ch is OptChRx)
                        {
                            OptChRx rx = (OptChRx)ch;

                            tmp = chNode.AddRealParameter(idx, funcCreateIdentifier("MFL", id, "opt_level", nodeIndex), provider, false, ((OptChRx.RxStatus)rx.Status).OpticalRxPower, 0, 10, "Optical power level [mW]");
                            tmp.StreamIdentifier = streamId++;
                            data.Children[nodeIndex].Add("opt_level", tmp);
                            idx++;

                            data.Children[nodeIndex].Add("opt_pwr_corr", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "opt_pwr_corr", nodeIndex), provider, false, rx.IsOptPwrCorrActive, "Optical power correction"));

                            data.Children[nodeIndex].Add("booster_alarm", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "booster_alarm", nodeIndex), provider, false, ((OptChRx.RxStatus)rx.Status).BoosterAlarm, "Booster alarm"));
                            data.Children[nodeIndex].Add("opt_pwr_lost_alarm", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "opt_pwr_lost_alarm", nodeIndex), provider, false, ((OptChRx.RxStatus)rx.Status).OpticalPwrLostAlarm, "Optical power lost alarm"));
                            data.Children[nodeIndex].Add("opt_pwr_low_alarm", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "opt_pwr_low_alarm", nodeIndex), provider, false, ((OptChRx.RxStatus)rx.Status).OpticalPwrLowAlarm, "Optical power low alarm"));
                            data.Children[nodeIndex].Add("opt_pwr_high_alarm", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "opt_pwr_high_alarm", nodeIndex), provider, false, ((OptChRx.RxStatus)rx.Status).OpticalPwrHighAlarm, "Optical power high alarm"));
                        }
                        else if (ch is OptChTx)
                        {
                            OptChTx tx = (OptChTx)ch;

                            // TX alarm values are read by casting Status to OptChTx.TxStatus.
                            data.Children[nodeIndex].Add("booster_alarm", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "booster_alarm", nodeIndex), provider, false, ((OptChTx.TxStatus)tx.Status).BoosterAlarm, "Booster alarm"));
                            data.Children[nodeIndex].Add("gain_out_of_nominal_range", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "gain_out_of_nominal_range", nodeIndex), provider, false, ((OptChTx.TxStatus)tx.Status).GainOutOfNominalRange, "Gain out of nominal range alarm"));
                            data.Children[nodeIndex].Add("gain_out_of_real_range", chNode.AddBooleanParameter(idx++, funcCreateIdentifier("MFL", id, "gain_out_of_real_range", nodeIndex), provider, false, ((OptChTx.TxStatus)tx.Status).GainOutOfRealRange, "Gain out of real range alarm"));
                        }
                        nodeIndex++;
                    }
                }
                return data;
            }
            catch (Exception e)
            {
                // Any exception drops the partly built tree. It is logged, and the caller gets
                // null.
                Log.TraceException(e, "Error occurred creating MFL Ember+ node.");
            }

            return null;
        }

        public void UpdateParameter<T>(int channel, string name, T value)
        {
            // The value is pushed only while the provider reports this device as attached.
            if ((bool)(EmberPlusDeviceProvider?.IsDeviceAttached(this)))
                EmberPlusDeviceProvider.UpdateParameter(this, channel, name, value);
        }

        #endregion

        #region Private & Internal Methods
        /// <summary>
        /// Applies a value written over Ember+ to the hardware. channel is the node index, which
        /// starts at 1 because node 0 is the common node, so each case first subtracts one before
        /// indexing OpticalChannels. Values outside range, for missing channels or for channels in
        /// the wrong state are dropped without notice. The save timer is restarted only when at
        /// least one command was sent.
        /// </summary>
        public void UpdateOnDevice<T>(int channel, string name, T value)
        {
            FSProc proc = (FSProc)MainProcessor;
            bool saveParamRequired = false;

            switch (name)
            {
                // Gain is the only case that also changes another setting: a channel not in Manual
                // gain mode is switched to Manual first, since the value written is a manual gain
                // level.
                case "gain_level":
                    {
                        channel--;
                        if (channel >= 0 && channel < proc.OpticalChannels.Count && proc.OpticalChannels[channel] != null)
                        {
                            double value_ = Convert.ToDouble(value);
                            // Rounds to the nearest 0.5, with halves away from zero. For example,
                            // 3.3 becomes 6.6, then 7, then 3.5; -3.25 becomes -6.5, then -7, then
                            // -3.5.
                            value_ = Math.Round(value_ * 2, MidpointRounding.AwayFromZero) / 2;

                            if (proc.OpticalChannels[channel].GainMode != GainMode.Manual)
                            {
                                proc.OpticalChannels[channel].SendCmd_LinkWriteGainMode(GainMode.Manual);
                                saveParamRequired = true;
                            }

                            // The gain command is sent only if the rounded value differs from the
                            // current gain, so writing the same value again sends nothing and does
                            // not restart the save timer.
                            if (proc.OpticalChannels[channel].Gain.Value != value_)
                            {
                                proc.OpticalChannels[channel].SendCmd_LinkWriteGain(value_);
                                saveParamRequired = true;
                            }

                        }

                        break;
                    }
                case "filter":
                    {
                        channel--;
                        // The filter is changed only on an existing TX channel in ANT mode. The
                        // raw value is converted to Filter with no range check here.
                        if (channel >= 0 && channel < proc.OpticalChannels.Count && proc.OpticalChannels[channel] != null && proc.OpticalChannels[channel].Type == ChType.TX && proc.OpticalChannels[channel].Mode == Mode.ANT)
                        {
                            Filter f = (Filter)Convert.ToInt64(value);
                            if (((OptChTx)proc.OpticalChannels[channel]).Filter != f)
                            {
                                ((OptChTx)proc.OpticalChannels[channel]).SendCmd_LinkWriteFilter(f);
                                saveParamRequired = true;
                            }
                        }

                        break;
                    }
                case "bp_filter":
                    {
                        channel--;
                        if (channel >= 0 && channel < proc.OpticalChannels.Count && proc.OpticalChannels[channel] != null)
                        {
                            OptChTx tx = proc.OpticalChannels[channel] as OptChTx;
                            // A frequency is accepted only when the channel is TX, in ANT mode,
                            // and has a validated, tunable band-pass filter, which are the same
                            // conditions under which bp_filter was published.
                            if (tx != null && tx.Mode == Mode.ANT && tx.IsBPFilterPresent && tx.BandPassFilter.Info.Validated && tx.BandPassFilter.Info.IsTunableFilterAvailable)
                            {
                                // Writing a frequency selects the band-pass filter first if it is
                                // not selected. The 100 ms pause separates that switch from the
                                // frequency command that follows.
                                if (tx.Filter != Filter.BAND_PASS)
                                {
                                    ((OptChTx)proc.OpticalChannels[channel]).SendCmd_LinkWriteFilter(Filter.BAND_PASS);
                                    saveParamRequired = true;
                                    Thread.Sleep(100);
                                }

                                int value_ = (int)Convert.ToInt64(value);
                                // The frequency is clamped to the filter's range. For example,
                                // with MinFreq 400 and MaxFreq 900, a write of 1000 is sent as 900
                                // and a write of 300 as 400.
                                if (value_ < tx.BandPassFilter.Info.MinFreq)
                                {
                                    value_ = tx.BandPassFilter.Info.MinFreq;

                                }
                                else if (value_ > tx.BandPassFilter.Info.MaxFreq)
                                {
                                    value_ = tx.BandPassFilter.Info.MaxFreq;
                                }
                                if (tx.BandPassFilter.Param.FreqMHz != value_)
                                {
                                    tx.SendCmd_LinkWriteBandPassFreq(value_);
                                    saveParamRequired = true;
                                }
                            }
                        }

                        break;
                    }
                // Any other parameter name sends no command. It only breaks into an attached
                // debugger.
                default:
                    System.Diagnostics.Debugger.Break();
                    break;
            }

            if (saveParamRequired)
            {
                StartEmberSaveParamTimer();
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the full 5 second countdown, so every new change
        /// postpones the save. Writes at 0 s and 3 s lead to one save at 8 s.
        /// </summary>
        private void StartEmberSaveParamTimer()
        {
            _tmrEmberSaveParameters.Stop();
            _tmrEmberSaveParameters.Start();
        }

        private void OnTmrEmberSaveParameters_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps the auto-resetting timer from repeating the save every 5
            // seconds. This handler runs on a thread-pool thread, not on the caller's thread.
            _tmrEmberSaveParameters.Stop();
            ((FSProc)MainProcessor).SaveAllParameters();
        }

        #endregion
    }
}
