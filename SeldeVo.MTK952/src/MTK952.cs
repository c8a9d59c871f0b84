/*
 * Represents an MTK952-family device by pairing a DeviceConnectionMgr, which owns the link, with
 * an FSProc main processor, which decodes messages and issues commands. Connection events give the
 * processor a Sender or take it away, and every received message is passed to the processor. The
 * slave-manager remote-control path feeds the same processor through RemoteConnectionOpened and
 * RemoteDataRecevied. The Ember+ members build a node per transmitter and turn client writes back
 * into transmitter commands. Those writes restart a five-second timer, and when it runs out all
 * parameters are saved once.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using SeldeVo;
using Norberio.Transport;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common;
using EmberPlusProviderClassLib.EmberHelpers;


namespace SeldeVo.MTK952
{
	/// <summary>
	/// MTK952 Device Definition and extensions.
	/// </summary>
	public class MTK952 : WDevice, IDeviceConnection, INetIfSupported, Norberio.RemoteControl.IRemotableDevice, IPowerProfileRemoteChangeableDevice, IEthIfReaderDevice, IStaPowerProfileDevice, Norberio.EmberPlusServer.IEmberPlusDevice
	{
		/// <summary>
		/// Owns the transport; the constructor subscribes to its opened, closed and received
		/// events, and those handlers drive the processor's Sender and message handling.
		/// </summary>
		private DeviceConnectionMgr _devConnMgr;
        /// <summary>
        /// Debounces saves after Ember+ writes: each change restarts it, so SaveAllParameters runs
        /// once, five seconds after the last change.
        /// </summary>
        private System.Timers.Timer _tmrEmberSaveParameters;
		/// <summary>
		/// Backing fields for the remote-control modes; their setters act only when the value
		/// actually changes.
		/// </summary>
		private Norberio.RemoteControl.MasterControlAllowedMode _masterControlMode;
		private Norberio.RemoteControl.SlaveControlMode _slaveControlMode;

        public bool IsLegacy { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public MTK952()
		{
			_devConnMgr = new DeviceConnectionMgr(this, 30);
			_devConnMgr.ConnectionOpened += new EventHandler(OnConnectionOpened);
			_devConnMgr.ConnectionClosed += new EventHandler(OnConnectionClosed);
			_devConnMgr.RxMsg += new Norberio.Protocol.Msg.EventHandler(OnRxMsg);

			// Many members below cast _mainProc to FSProc, so the main processor must stay an
			// FSProc for them to work.
			_mainProc = new FSProc(this);
			_mainProc.BrowseCompleted += new EventHandler(OnMainProcBrowseCompleted);

			base.InitMainProcessor();

			this.ListChMemProc.Add(_mainProc);

            // Elapsed is raised on a thread-pool thread, so the save runs away from the thread
            // that made the change.
            _tmrEmberSaveParameters = new System.Timers.Timer
            {
                Interval = 5000
            };
            _tmrEmberSaveParameters.Elapsed += OnTmrEmberSaveParameters_Elapsed;

            _family = SeldeVo.WDevice.Family.MTKT;
        }


		#region ! Connection management !
		#region ** Events **

		private void OnConnectionOpened(object sender, EventArgs e)
		{
			// Each opened connection gets a fresh Sender on the manager's current transport;
			// OnConnectionClosed sets it to null so the processor has no sender while the link is
			// down.
			_mainProc.Sender = new Sender(_devConnMgr.Transport);
			// Re-raises the event with the original sender, not this device.
			if (ConnectionOpened != null) ConnectionOpened(sender, e);
		}

		private void OnConnectionClosed(object sender, EventArgs e)
		{
			_mainProc.Sender = null;
			if (ConnectionClosed != null) ConnectionClosed(sender, e);
		}

		protected void OnRxMsg(object sender, Norberio.Protocol.Msg.MsgEventArgs e)
		{
			_mainProc.HandleRxMsg(e.Message);
		}

		private void OnMainProcBrowseCompleted(object sender, EventArgs e)
		{
			OnBrowseCompleted();
		}

		#endregion // Events

        public event EventHandler ConnectionOpened;
		public event EventHandler ConnectionClosed;
		public event Norberio.Protocol.Msg.EventHandler Timeout
		{
			add { _devConnMgr.CommunicationTimeout += value; }
			remove { _devConnMgr.CommunicationTimeout -= value; }
		}
		/// <summary>
		/// A remote proxy counts as open while the slave-manager link is up, regardless of the
		/// local port.
		/// </summary>
		public override bool IsPortOpened
		{
			get
			{
				if (IsRemoteDeviceProxy)
					return IsConnectedThroughSlaveManager;
				return _devConnMgr.IsPortOpened;
			}
		}
		public bool Connect(ConnectionData connData) 
		{ 
			return _devConnMgr.Connect(connData); 
		}
		public bool Reconnect() 
		{ 
			return _devConnMgr.Reconnect(); 
		}
		/// <summary>
		/// When the base reports the device as opened, CloseCommunication is used; otherwise the
		/// manager is disconnected directly.
		/// </summary>
		public void Disconnect() 
        {
            if(IsOpened)
            {
                CloseCommunication();
            }
            else
            {
                _devConnMgr.Disconnect(); 
            }
        }
		public void FlushConnection() { _devConnMgr.FlushConnection(); }

		public void OpenCommunicationLog(string path)
		{
			_devConnMgr.OpenCommunicationLog(path);
		}

		public void CloseCommunicationLog()
		{
			_devConnMgr.CloseCommunicationLog();
		}
		
		#endregion // ! Connection management !

		public ConnectionData ConnectionData
		{
			get { return _devConnMgr.ConnectionData; }
			set { _devConnMgr.ConnectionData = value; }
		}
		
		public DeviceConnectionMgr DevConnMgr
		{
			get { return _devConnMgr; }
		}

		/// <summary>
		/// Reads and writes pass straight through to the manager's transport, so a transport must
		/// exist when they are used.
		/// </summary>
		public int CommunicationTimeout
		{
			get { return _devConnMgr.Transport.RespTimeout; }
			set {  _devConnMgr.Transport.RespTimeout = value; }
		}
		public int MaxTries
		{
			get { return _devConnMgr.Transport.MaxTries; }
			set { _devConnMgr.Transport.MaxTries = value; }
		}

		public ITransport Transport
		{
			get { return _devConnMgr.Transport; }
		}

		/// <summary>
		/// Any index below FSProc.TX.Count returns that transmitter slot, which can itself be null;
		/// FSProc.TX.Count or higher returns null.
		/// </summary>
		public RfTx GetTransmitter(FSProc.TX index)
		{
			if (index < FSProc.TX.Count)
				return ((FSProc)_mainProc).Transmitters[(int)index];
			else
				return null;
			
		}
		
		#region ---------- INetIfSupported Members ----------

        /// <summary>
        /// Returns the interface implementation.
        /// </summary>
        public INetIfDevice GetNetIfDevice 
        {
            // Each read builds a new TibboMgr with no editable parameters, so callers do not share
            // one instance.
            get { return new Norberio.Tibbo.TibboMgr() { EditableParmeters = Norberio.Tibbo.EditableParmeters.NONE }; }
        }

        #endregion

		#region ---------- IRemotableDevice Members ----------

		public Norberio.RemoteControl.MasterControlAllowedMode MasterControlMode
		{
			get { return _masterControlMode; }
			set 
			{ 
				if (_masterControlMode != value)
				{
					_masterControlMode = value;
					// Any mode other than None registers the device with the remote server in
					// that mode. None unregisters it. Setting the same value again does
					// nothing.
					if (_masterControlMode != Norberio.RemoteControl.MasterControlAllowedMode.None)						
						Norberio.RemoteControl.RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
					else
						Norberio.RemoteControl.RemoteServer.Instance.LocalDeviceDisconnected(this, false);

					OnPropertyChanged("MasterControlMode");
				}
			}
		}
		public Norberio.RemoteControl.SlaveControlMode SlaveControlMode
		{
			get { return _slaveControlMode; }
			set 
			{
				if (_slaveControlMode != value)
				{
					_slaveControlMode = value;
                    // Any slave mode other than None marks the device as controlled by the slave
                    // manager.
                    ControlledBySlaveManager = _slaveControlMode != Norberio.RemoteControl.SlaveControlMode.None;				
					OnPropertyChanged("SlaveControlMode");
				}
			}
		}
        public bool RemoteControlled { get; set; }
        public bool ControlledBySlaveManager { get; private set; }

        private string _slaveInputPassword = "";

		/// <summary>
		/// Raw bytes from the slave manager are parsed as NETv21 for a KT952 model and as NETv2 for
		/// any other model, then handled exactly like a locally received message.
		/// </summary>
		public void RemoteDataRecevied(byte[] data)
		{
			Norberio.Protocol.Msg msg = null;
			if (DeviceModel == WDevice.Device.KT952)
                msg = new NETv21Msg(data, data.Length);
			else
				msg = new NETv2Msg(data, data.Length);

			if (msg != null)
			{
				_mainProc.HandleRxMsg(msg);
			}
		}

		/// <summary>
		/// Forces the NETv2 application protocol on the supplied sender, hands it to the processor,
		/// and sets the flag that IsPortOpened reads for proxies, then raises ConnectionOpened with
		/// this device as sender.
		/// </summary>
		public void RemoteConnectionOpened(Sender sender)
		{
			sender.AppProtocol = Norberio.Physical.ConnectionData.ApplicationProtocol.NETv2;
			_mainProc.Sender = sender;
			IsConnectedThroughSlaveManager = true;
			if (ConnectionOpened != null) ConnectionOpened(this, EventArgs.Empty);
		}

		public void RemoteConnectionClosed()
		{
			// Clears the proxy flag first, then reuses OnConnectionClosed, which sets the
			// processor's Sender to null and raises ConnectionClosed.
			IsConnectedThroughSlaveManager = false; 
			OnConnectionClosed(this, EventArgs.Empty);
		}

		public void SendCommand(byte[] data, Norberio.Physical.CommMgr.TxPriorityLevel priority)
		{
			// Data is wrapped as a NETv2 packet and queued only while the local port is open;
			// otherwise nothing is sent.
			if (_devConnMgr.IsPortOpened)
				_devConnMgr.CommMgr.SendMsg(Norberio.Protocol.NETv2Pkt.Encode(data,ProtocolType.NETv2),
												priority);
		}

		public IPAddress MasterManagerIp { get; set; }
		public string SlaveInputPassword
		{
			get { return _slaveInputPassword; }
			set { _slaveInputPassword = value; }
		}

		#endregion --------- IRemotableDevice Members ---------

		#region ---------- IPowerProfileRemoteChangeableDevice Members ----------
        public Version RemoteProfileChangeMinimumSupportedFw { get; internal set; }
        public bool RemoteProfileChangeIsSupported { get; internal set; }
		#endregion

        #region ---------- IStaPowerProfileDevice Members ----------

        public PowerProfileInfo PowerProfileInfo { get { return ((FSProc)_mainProc).PowerProfileInfo; } }        
        public bool IsBigEndian { get { return true; } }
        /// <summary>
        /// Reads the value currently held by the processor; SendCmd_GetTemporaryToken only sends
        /// the request for it.
        /// </summary>
        public uint TemporaryToken { get { return ((FSProc)_mainProc).TemporaryToken.Value; } }

        public void SendCmd_GetTemporaryToken()
        {
            ((FSProc)_mainProc).SendCmd_WriteGetActCodeToken();
        }

        public void SendCmd_WriteActivationCode(byte[] code)
        {
            ((FSProc)_mainProc).SendCmd_WriteActCodeSet(code);
        }

        public Version StaProfileMinimumSupportedFw { get; internal set; }
        public bool StaProfileIsSupported { get; internal set; }
        /// <summary>
        /// When the STA profile is unsupported, these report false and an empty string without
        /// reading PowerLimit.
        /// </summary>
        public bool IsStaActive { get { return StaProfileIsSupported && ((FSProc)_mainProc).PowerLimit.IsStaActive; } }
        public string StaId { get { return StaProfileIsSupported ? ((FSProc)_mainProc).PowerLimit.StaId : ""; } }        
        #endregion

        #region  Membri di IEthIfReaderDevice
        /// <summary>
        /// Only KT909 and KT952 with an FSProc that is not running the bootloader do any work;
        /// every other case returns true without sending anything.
        /// </summary>
        public bool ControlEthIfReading(bool enable)
        {
            switch (DeviceModel)
            {
                case WDevice.Device.KT909:
                case WDevice.Device.KT952:
                    FSProc fsProc = MainProcessor as FSProc;

                    if (fsProc != null && !fsProc.DeviceData.Who.IsBLRunning)
                    {
                        // Connects with the stored ConnectionData and returns false only if that
                        // fails.
                        if (Connect(this.ConnectionData))
                        {
                            // Apro la sessione di debug
                            fsProc.SendCmd_Open("WISDEBUG", "");
                            // A fixed 100 ms pause follows each step: open the debug session,
                            // write the enable flag, close, reopen a public session with empty
                            // credentials, then disconnect.
                            System.Threading.Thread.Sleep(100);

                            fsProc.SendCmd_DebugWriteEnableGetEthSettings(enable);
                            System.Threading.Thread.Sleep(100);

                            fsProc.SendCmd_Close();
                            System.Threading.Thread.Sleep(100);

                            // Apro la sessione di pubblica
                            fsProc.SendCmd_Open("", "");
                            System.Threading.Thread.Sleep(100);

                            Disconnect();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
            }
            return true;
        }
        #endregion

        #region ---------- IEmberPlusDevice Members ----------

        public event EventHandler EmberPlusDetachRequired;

        public Norberio.EmberPlusServer.IEmberPlusDeviceProvider EmberPlusDeviceProvider { get { return Norberio.EmberPlusServer.EmberPlusServer.Instance; } }

        public bool AttchRequired { get; set; }

        /// <summary>
        /// AttchRequired becomes true even when AttachDevice throws, because the exception is
        /// swallowed and the flag is set in finally; if the device is already attached the flag is
        /// left unchanged.
        /// </summary>
        public void AttachToProvider()
        {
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

        /// <summary>
        /// Every path leaves AttchRequired false, whether or not the device was attached or
        /// DetachDevice threw.
        /// </summary>
        public void DetachFromProvider()
        {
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

        /// <summary>
        /// Builds a root node for the device and one child node per non-null transmitter, then
        /// returns them with a dictionary of each channel's parameter elements keyed by name.
        /// </summary>
        public Norberio.EmberPlusServer.DeviceSubscriptionData ExecuteAttachToProvider(EmberPlusProviderClassLib.EmberPlusProvider provider, int id, Func<string, int, string, int, string> funcCreateIdentifier)
        {
            try
            {
                var res = new Norberio.EmberPlusServer.DeviceSubscriptionData();

                var fsProc = MainProcessor as FSProc;

                var dn = string.Format("{0}", DeviceModel);

                // Id dentro la rete 
                id = DevConnMgr.ConnectionData.Eth.RemoteIP.GetAddressBytes()[3];

                var root = new EmberPlusProviderClassLib.Model.Node(id, provider.ProviderRoot, funcCreateIdentifier(dn, id, "root", -1))
                {
                    Description = string.Format("{0} - {1} ({2})", dn, Serial.Value,  ConnectionData.Eth.RemoteIP),
                };
                res.Root = root;

                // Keyed first by channel, then by parameter key; UpdateOnDevice acts on writes to
                // "name", "freq_hz" and "tx_power".
                res.Children = new Dictionary<int, Dictionary<string, EmberPlusProviderClassLib.Model.Element>>();

                int channel = 0;
                int idx = 0;

                foreach (RfTx item in fsProc.Transmitters)
                {
                    if (item != null)
                    {
                        Dictionary<string, EmberPlusProviderClassLib.Model.Element> x = new Dictionary<string, EmberPlusProviderClassLib.Model.Element>();
                        res.Children.Add(channel, x);
                        // channel counts only non-null transmitters, so channel numbers match
                        // Transmitters indexes only while no earlier slot is null. UpdateOnDevice
                        // indexes Transmitters directly with the channel.
                        EmberPlusProviderClassLib.Model.Node n = new EmberPlusProviderClassLib.Model.Node(channel, root, funcCreateIdentifier(dn, id, $"TX_{channel}", channel)) 
                        { 
                            Description = $"TRANSMITTER_{channel}"
                        };

                        idx = 0;

                        x.Add("name", n.AddStringParameter(idx++, funcCreateIdentifier(dn, id, "tx_name", channel), provider, true, item.Name.Value, "Name"));
                        // The frequency limits run from the first range's Min to the last range's
                        // Max; an empty Ranges list throws here, and the catch below returns null.
                        x.Add("freq_hz", n.AddIntegerParameter(idx++, funcCreateIdentifier(dn, id, "freq_hz", channel), provider, true, item.TunedFreq.FreqHz,
                            fsProc.DeviceConfig.Ranges[0].Min,
                            fsProc.DeviceConfig.Ranges[fsProc.DeviceConfig.Ranges.Count - 1].Max,
                            "Transmitter tuned frequency [Hz]"));
                        // Power is limited to 0 through the transmitter's MaxSettablePower.
                        x.Add("tx_power", n.AddIntegerParameter(idx++, funcCreateIdentifier(dn, id, "tx_power", channel), provider, true, item.RfTxPwr.Value,
                            0, item.MaxSettablePower, "TX RF power"));

                        // Each channel has its own block of stream ids: channel 2 gives 20 to the
                        // RMS meter and 21 to the peak meter.
                        var streamId = channel * 10;
                        // The meters are created with false where the writable parameters above
                        // pass true, and start at 0 within 0 to 100.
                        var vu = n.AddIntegerParameter(idx++, funcCreateIdentifier(dn, id, "vu_audio_rms", channel), provider, false, 0, 0, 100, "Audio RMS VU meter");
                        vu.StreamIdentifier = streamId++;
                        x.Add("vu_audio", vu);

                        vu = n.AddIntegerParameter(idx++, funcCreateIdentifier(dn, id, "vu_audio_peak", channel), provider, false, 0, 0, 100, "Audio RMS VU peak");
                        vu.StreamIdentifier = streamId++;
                        x.Add("vu_audio_peak", vu);


                        channel++;
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                // Any failure is logged and null is returned, so callers never get a partial tree.
                Norberio.Common.Log.TraceException(ex, "Error occurred creating MFL Ember+ node.");
            }
            return null;
        }

        public void UpdateParameter<T>(int channel, string name, T value)
        {
            // dn is a nullable bool from the provider's attach check; the value is forwarded only
            // when the device is attached.
            var dn = EmberPlusDeviceProvider?.IsDeviceAttached(this);
            if (this != null && dn.Value)
                EmberPlusDeviceProvider.UpdateParameter<T>(this, channel, name, value);
        }

        /// <summary>
        /// Turns an Ember+ write into a transmitter command; a channel outside the Transmitters
        /// list is ignored, and only a command actually sent restarts the save timer.
        /// </summary>
        public void UpdateOnDevice<T>(int channel, string name, T value)
        {
            var mp = MainProcessor as FSProc;

            bool paramChanged = false;

            try
            {
                switch (name)
                {
                    case "name":
                        {
                            // Check input parameter value
                            if (channel < 0 || channel >= mp.Transmitters.Count) break;
                            var tx = mp.Transmitters[channel];

                            string s_value = Convert.ToString(value);

                            // Writing the name the transmitter already has sends nothing and
                            // schedules no save.
                            if (s_value == tx.Name.Value) break;

                            tx.SendCmd_WriteName(s_value);
                            paramChanged = true;
                            break;

                        }
                    case "freq_hz":
                        {
                            // Check input parameter value
                            if (channel < 0 || channel >= mp.Transmitters.Count) break;
                            var tx = mp.Transmitters[channel];

                            int hz_value = Convert.ToInt32(value);

                            // Hertz are converted to MHz rounded to three decimals, so 470125400
                            // Hz is sent as 470.125 and anything below 1 kHz is dropped.
                            tx.SendCmd_WriteTuneFreq(Math.Round(hz_value / 1e+6, 3));

                            paramChanged = true;

                            break;

                        }
                    case "tx_power":
                        {
                            // Check input parameter value
                            if (channel < 0 || channel >= mp.Transmitters.Count) break;
                            var tx = mp.Transmitters[channel];

                            int hz_value = Convert.ToInt32(value);

                            // The second argument is true only for a power above zero, so writing
                            // 0 sends it with false.
                            tx.SendCmd_WriteRfPwr(hz_value, hz_value > 0);

                            paramChanged = true;

                            break;
                        }
                    default:
                        // An unknown parameter name breaks into an attached debugger and changes
                        // nothing.
                        System.Diagnostics.Debugger.Break();
                        break;
                }

                if (paramChanged)
                {
                    StartEmberSaveParamTimer();
                }

            }
            catch (Exception ex)
            {
                // Conversion or command failures are printed to the console and break into the
                // debugger; nothing is rethrown to the Ember+ provider.
                Console.WriteLine(ex.ToString());
                System.Diagnostics.Debugger.Break();
            }

        }

        #endregion

        private void StartEmberSaveParamTimer()
        {
            // Stop followed by Start restarts the countdown: changes at 0 s and 3 s lead to a
            // single save at 8 s.
            _tmrEmberSaveParameters.Stop();
            _tmrEmberSaveParameters.Start();
        }

        private void OnTmrEmberSaveParameters_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first means one expiry gives one save, until the next change starts the
            // timer again.
            _tmrEmberSaveParameters.Stop();
            (MainProcessor as FSProc).SaveAllParameters();
        }
    }

    
}
