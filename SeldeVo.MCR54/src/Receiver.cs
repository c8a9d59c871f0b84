/*
 * Models one receiver channel of a device: it decodes the NETv21 messages whose source matches its
 * address, keeps status, error, event and tuning state up to date, and sends data-list read and
 * write requests through the shared sender. SetParameters must run before anything that reads
 * Parameters, because every parameter lookup and change subscription goes through that table.
 * Status updates come either from HandleRxMsg or from SetStatus, and UpdateStatus then passes the
 * new values to scan listeners, the walk test manager and the device status logger. Tuning changes
 * arrive both as data-list parameter changes and as tuned-channel messages, and both paths raise
 * TunedChannelParameterChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.DataList;
using Norberio.Protocol;
using Parameter = SeldeVo.DataList.Parameter;

namespace SeldeVo.MCR54
{
	using Log = Norberio.Common.Log;

	/// <summary>
	/// Zero-based receiver index; RX_NUM is the receiver count (4), not a receiver.
	/// </summary>
	public enum Rx
	{
		RX1 = 0,
		RX2 = 1,
		RX3 = 2,
		RX4 = 3,
		RX_NUM = 4,
	}
	public enum SquelchMode
    {
		OFF = 0,
		LongRange = 1,
		Normal = 2,
		User = 3
	}
	/// <summary>
	/// Data-list parameter IDs, used as keys into the Parameters table; the numbers are those the
	/// device uses for each setting.
	/// </summary>
	enum DataListId
	{
		DL_RX_NAME = 1024,
		DL_RX_POWER_ON = 1025,
		DL_RX_GROUP = 1026,
		DL_RX_CHANNEL = 1027,
		DL_RX_FREQ = 1028,
		DL_RX_SQUELCH = 1029,
        DL_RX_SQUELCH_MODE = 1030,
        DL_RX_USER_NOISE_SQUELCH = 1031,
        DL_RX_SQUELCH_NOISE_HOLD = 1032,
        DL_RX_BANDWIDTH = 10,
		DL_RX_DIVERSITY = 11,
		DL_RX_AUDIO_COUPLING = 12,
		DL_RX_PRE_EMPHASIS = 13,
		DL_RX_AUDIO_DEVIATION = 14,
		DL_RX_PLL_REFERENCE = 17,
		DL_RX_CAL_TONE_ACTIVATION = 18,
		DL_RX_CAL_TONE_FREQ = 19,
		DL_RX_CAL_TONE_LEVEL = 20,
		DL_RX_MUTE_SINALARM = 22,
		DL_RX_CAL_TONE_IS_ON = 23,
		DL_RX_AES3_MODE = 24,
		DL_RX_AES3_LOSS = 25,
        DL_DIGITAL_REF_30HZ = 1202,
        DL_ANALOGUE_REF_30HZ = 1203,
        DL_TX_INSTALLED = 1,
        DL_RSSI_DETECTOR = 1041,
        DL_TRSSI = 1042
    }

	/// <summary>
	/// Antenna diversity branch; NUM is the branch count (2) and matches the two-entry Rssi and
	/// ChQuality arrays indexed below.
	/// </summary>
	public enum Diversity
    {
		A = 0,
		B = 1,
		NUM = 2
	}

	public enum RxBandwidth
	{
		Narrow = 0,
		Wide = 1,
	}

	public enum RemoteScanMode
    {
		None = 0,
		Frequency = 1,
		Group = 2
	}

	/// <summary>
	/// Cal tone target, where 0 means off and 1 to 4 name receivers one-based, so each value is the
	/// Rx value plus one.
	/// </summary>
	public enum CalToneActivation
    {
		OFF = 0,
		RX1 = 1,
		RX2 = 2,
		RX3 = 3,
		RX4 = 4
	}

	public enum LedColor
	{
		Off = 0,
		Red = 1,
		Green = 2,
		Blue = 3
	}

	public enum Aes3Mode
	{
		None = 0,
		Main = 1,
		Aux = 2,
	}

	public enum SupplySource
	{
		USB = 0,
		External = 1
	}

	public enum BaseId
	{
		None = 0,
		IKSS = 1,
		SX = 2,
		BPA54 = 3,
		BCA54 = 4,
		IKSS2 = 5,
		SX2 = 6
	}

	/// <summary>
	/// Bound to one bus address and to its parent Proc, which supplies device data, product version
	/// and shared parameter reads.
	/// </summary>
	public class Receiver : Channel, ITunableChannel, INamedChannel, IRemoteScanChannel, IWalkTestChannel, IStatusLoggerChannel
	{
		#region Fileds
		/// <summary>
		/// Parent processor, used for extended status reads, some data-list writes and device
		/// identity in logs.
		/// </summary>
		Proc _proc;
		/// <summary>
		/// Built with the walk test mode on; UpdateStatus feeds it samples only while it runs and
		/// no remote scan is active.
		/// </summary>
		public WalkTestMgr _walkTestMgr;
		#endregion

		#region Public Properties
		public Parameters Parameters { get; private set; }
		public Rx RxIndex { get; private set; }
		public RxStatus Status { get; private set; }
		public EvalScanData EvalScanData { get; private set; }
		public Errors Errors { get; private set; }
		public Events Events { get; private set; }
		public RemoteScanData RemoteScanData { get; private set; }
		public RssiDetector RssiDetector { get; private set; }
        public Int32 SquelchLevel
        {
            get
            {
				// Squelch step index from the data list; it is turned into a dBµV value by table
				// lookup.
				var lv = (int)((IntParameter)Parameters[(int) DataListId.DL_RX_SQUELCH]).Value;
				// An index at or past the table length falls back to the first entry rather than
				// failing.
				if (lv < Proc.SQUELCH_DBUV_TAB.Length)
					return Proc.SQUELCH_DBUV_TAB[lv];
				else
					return Proc.SQUELCH_DBUV_TAB[0];
            }
        }
		public TunedChannel TunedChannel { get; private set; }
		public Name Name { get; private set; }
		public TunedFreq TunedFreq { get; private set; }
        #endregion
        #region Constructor/Init
        public Receiver(Proc proc, Rx index, Byte ad, WDevice.Endianness endianness) : base(ad, endianness)
		{
			// The index and owner are fixed here; Parameters stays unset until SetParameters is
			// called.
			_proc = proc;
			RxIndex = index;

			Status = new RxStatus(_endianness);
			EvalScanData = new EvalScanData();
			Errors = new Errors();
			Events = new Events();
			RemoteScanData = new RemoteScanData(_endianness, false);
			RssiDetector = new RssiDetector();
	        _walkTestMgr = new WalkTestMgr(true, null, null);

			TunedChannel = new TunedChannel(_endianness);
			// 12 is passed as the Name size.
			Name = new Name(12);
			TunedFreq = new TunedFreq(_endianness);
		}

		internal void SetParameters(Parameters parameters)
		{
			// Only the name, group, channel and frequency parameters are watched, because those
			// are the ones mirrored into Name, TunedChannel and TunedFreq.
			Parameters = parameters;
			// Register global parameters events
			Parameters[(int)DataListId.DL_RX_NAME].PropertyChanged += Receiver_PropertyChanged;
			Parameters[(int)DataListId.DL_RX_GROUP].PropertyChanged += Receiver_PropertyChanged;
			Parameters[(int)DataListId.DL_RX_CHANNEL].PropertyChanged += Receiver_PropertyChanged;
			Parameters[(int)DataListId.DL_RX_FREQ].PropertyChanged += Receiver_PropertyChanged;
		}

		private void Receiver_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			// Raised for every watched parameter change, before the domain check, so listeners
			// hear about it even when the fields below are not updated.
			OnTunedChannelParameterChanged();

			// Handle Datalist parameter changed events
			if (sender is Parameter parameter && parameter.DomainId == 0)
			{
				switch (parameter.ID)
				{
					// The log name swaps commas for underscores, for example "Stage,L" becomes
					// "Stage_L".
					case (int)DataListId.DL_RX_NAME:
						Name.Value = ((StringParameter)parameter).Value;
						_logName = Name.Value.Replace(',', '_');
						break;
					case (int)DataListId.DL_RX_GROUP:
						TunedChannel.Group = parameter.GetIntValue();
						break;
					case (int)DataListId.DL_RX_CHANNEL:
						TunedChannel.Channel = parameter.GetIntValue();
						break;
					case (int)DataListId.DL_RX_FREQ:
						TunedFreq.FreqHz = parameter.GetIntValue();
						break;
				}
			}
		}

        #endregion
        #region Sender
        #endregion
        #region Receiver
        /// <summary>
        /// Returns false only for a group or command this receiver does not recognise, so the
        /// caller can offer such messages elsewhere.
        /// </summary>
        public override Boolean HandleRxMsg(Msg msg)
		{
			var handled = true;

			if (msg is NETv21Msg netMsg)
			{
				// Messages from other addresses are left for the receiver they came from.
				if (netMsg.Header.Source == Address)
				{
					try
					{
						switch ((NETv21Msg.Group)netMsg.Header.Group)
						{
							case NETv21Msg.Group.System:
								switch (netMsg.Header.Command)
								{
									case (int)NETv21Msg.Command.System_Status:
										// Status starts at offset 0 of the payload here, whereas
										// SetStatus takes an offset from its caller.
										UpdateStatus(netMsg.Payload, 0);
										break;
									case (int)NETv21Msg.Command.System_Error:
										// An empty error payload is ignored, leaving the previous
										// error list in place.
										if (netMsg.PayloadSize >= 1)
                                        {
                                            Errors.SetFromPayload(netMsg.Payload, 0);
											// UNKWNOWN is dropped from the error list, so
											// it is never reported to listeners through this
											// channel.
											if (Errors.Codes.Contains(Errors.Code.UNKWNOWN))
											{
												Errors.Codes.Remove(Errors.Code.UNKWNOWN);
											}
                                        }
										break;
									case (int)NETv21Msg.Command.System_Event:
										Events.SetFromPayload(netMsg.Payload, 0);
										// A parameters-modified event means the settings changed on
										// the device, so the whole parameter list is read again.
										if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
										{
											Browse();
										}
										break;
									default:
										handled = false;
										break;
								}
								break;
							case NETv21Msg.Group.Control:
								switch (netMsg.Header.Command)
								{
									case (int)NETv21Msg.Command.Control_ScanStart:
									case (int)NETv21Msg.Command.Control_ScanGrStart:
										// The scan setup from the reply is stored, then extended
										// status is requested so the scan state shown is current.
										RemoteScanData.SetFromPayload(netMsg.Payload, 0);
										_proc.SendCmd_ReadStatusExt();
										break;
									case (int)NETv21Msg.Command.Control_ScanStop:
										_proc.SendCmd_ReadStatusExt();
										break;
									case (int)NETv21Msg.Command.Control_TunedCh:
                                        // The message updates TunedChannel directly, so listeners
                                        // are told at once, before the delayed reads below arrive.
                                        TunedChannel.SetFromPayload(netMsg.Payload, 0);
										OnTunedChannelParameterChanged();

                                        //read F,N,GR with a delay, so other parameter get updated, and TuneCh is handled like other parameters
                                        Task.Delay(500).ContinueWith(_ =>
                                        {
                                            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_GROUP]);
                                            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_CHANNEL]);
                                            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_FREQ]);
                                        });
                                        break;
									default:
										handled = false;
										break;
								}
								break;
							default:
								handled = false;
								break;
						}
						if (handled)
						{
							// Listeners are told only about recognised messages that decoded
							// without an exception.
							OnDataChanged((NETv21Msg.Group)netMsg.Header.Group, (NETv21Msg.Command)netMsg.Header.Command);
						}
					}
					catch (MsgPayloadSizeException ex)
					{
						// A payload size mismatch is reported as WRONG_PAYLOAD_SIZE; any other
						// exception is reported as RAISED_EX.
						Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
						OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
					}
					catch (Exception ex)
					{
						Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
						OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, ex);
					}
				}
			}

			return handled;
		}
		#endregion
		#region Browser
		/// <summary>
		/// Reads just the power state and the identifying parameters (name, group, channel,
		/// frequency) rather than the whole list.
		/// </summary>
		internal void BrowseIdentify()
        {
            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_POWER_ON]);
            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_NAME]);
            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_GROUP]);
            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_CHANNEL]);
            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_FREQ]);
        }
		
		internal void Browse()
		{
            // The tuned channel is requested first, then every parameter the device's product
            // version supports; unsupported ones are skipped so the device receives no reads it
            // cannot answer.
            SendCmd_ReadTuneCh();
            foreach (var param in Parameters.Values)
			{
				if (param.IsSupportedByTarget(_proc.Parent.ProductVer))
				{
						_sender.SendCmd_DataListReadData(param);
				}
			}
		}
		#endregion

		private void UpdateStatus(Byte[] data, Int32 index)
        {
			// The old cal tone state is sampled only if no scan was running before this update;
			// otherwise both locals stay false.
			var oldCalToneOn = false;
			var scanStateChanged = false;
			if (!Status.Common.IsScanRunning)
			{
				oldCalToneOn = Status.NoScan.CalToneOn;
				scanStateChanged = true;
			}
	        Status.SetFromPayload(data, index);

	        // In frequency scan mode each status carries a scan point: RSSI of branches A and B
	        // plus the scanned frequency.
	        if (Status.Common.RemoteScanMode == RemoteScanMode.Frequency)
			{
				OnNewScanData(Status.Common.Rssi[0], Status.Common.Rssi[1], Status.Scan.Freq);
			}
	        // Refresh cal tone info on run-time task computer UI interface
	        if (scanStateChanged && !Status.Common.IsScanRunning && oldCalToneOn != Status.NoScan.CalToneOn)
			{
		        // The read goes through the processor's own parameter table, not this receiver's.
		        _proc.SendCmd_DataListReadData(_proc.Parameters[(int)DataListId.DL_RX_CAL_TONE_IS_ON]);
	        }

            // Add data to the walk test manager if the walk test is enabled and no remote scan is running
            if (_walkTestMgr.IsRunning && Status.Common.RemoteScanMode == RemoteScanMode.None)
			{
				var dataItem = new WalkTestDataItem
				{
					RssiA = Status.Common.Rssi[0],
					RssiB = Status.Common.Rssi[1],
					ChannelMarginA = Status.Common.ChQuality[0],
					ChannelMarginB = Status.Common.ChQuality[1],
					BatteryLevel = Status.NoScan.BatteryValid ? Status.NoScan.TrasmitterBatteryPercentage : 0,
					AudioDevRms = Status.NoScan.AudioDevLevel,
					AudioDevPeak = Status.NoScan.AudioDevPeak,
					SubCarrier = Status.NoScan.TsqDetected,
				};

				_walkTestMgr.AddData(dataItem);
			}
        }

		internal void FireDataChangedEvent(NETv21Msg.Group group, NETv21Msg.Command command)
        {
            OnDataChanged(group, command);
        }

        /// <summary>
        /// Applies a status block starting at index, optionally notifies listeners, asks for
        /// pending events and errors, logs a record when enabled, and returns the block length.
        /// </summary>
        internal Int32 SetStatus(Byte[] data, Int32 index, Boolean raiseEvt)
        {
	        UpdateStatus(data, index);
	        if (raiseEvt)
	        {
		        OnDataChanged(NETv21Msg.Group.System, NETv21Msg.Command.System_Status);
	        }

            if (Status.Common.EventsPending)
            {
                SendCmd_ReadEvents();
            }

            if (Status.Common.ErrorsPending)
            {
                SendCmd_ReadErrors();
            }

            // The length is 6 plus a part that depends on the scan mode after the update: 14 with
            // no scan, 10 for a frequency scan, 13 for a group scan, and 6 for any other mode.
            var msgLength = 6;
            switch (Status.Common.RemoteScanMode)
            {
                case RemoteScanMode.None: msgLength += 8; break;
                case RemoteScanMode.Frequency: msgLength += 4; break;
                case RemoteScanMode.Group: msgLength += 7; break;
                default:
                    break;
            }

			// Records are added only while this channel's logging is on, the shared logger is
			// running and no remote scan is active.
			if (IsLoggerStatusActive && DeviceStatusLogger.Instance.IsRunning && Status.Common.RemoteScanMode == RemoteScanMode.None)
			// Add status log to devices status logger if the device has logger activated and is running and no remote scan is running
			{
				// The Diversity byte sets bit 0 for branch A and bit 1 for branch B, so both
				// active gives 3; noise, margin, subcarrier and Aux are always written as zero or
				// false.
				var logData = new DeviceStatusLogData
				{
					Model = "MCR54",
					Serial = _proc.DeviceData.Serial.Value,
					Index = (int)RxIndex,
					Name = _logName,
					PllLocked = Status.Common.PllLocked,
					Diversity = (byte)((Status.NoScan.RxA ? 1 : 0) | (Status.NoScan.RxB ? 2 : 0)),
					RssiA = (sbyte)Status.Common.Rssi[0],
					RssiB = (sbyte)Status.Common.Rssi[1],
					ChannelNoiseA = 0,
					ChannelNoiseB = 0,
					MarginA = 0,
					MarginB = 0,
					AudioDevRms = (byte)Status.NoScan.AudioDevLevel,
					AudioDevPeak = (byte)Status.NoScan.AudioDevPeak,
					SubCarrier = 0,
					MainOn = Status.NoScan.MainOutActive,
					AuxOn = false,
					Busy = Status.Common.IsBusy,
					ScanRunning = Status.Common.IsScanRunning,
					CalToneOn = Status.NoScan.CalToneOn,
					BattValid = Status.NoScan.BatteryValid,
					BattLevel = Status.NoScan.BatteryValid ? (byte)Status.NoScan.TrasmitterBatteryLevel : (byte)0,
					BattPerc = Status.NoScan.BatteryValid ? (byte)Status.NoScan.TrasmitterBatteryPercentage : (byte)0
				};

				DeviceStatusLogger.Instance.AddRecord(logData);
			}

			return msgLength;
		}
        #region NET V2 Public Command Methods
       
        /// <summary>
        /// These NET command methods cast the sender to NetV21CmdSender, so the sender must be of
        /// that type or the call throws.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadEvents();
        }
       
        /// <summary>
        /// Only start, stop, step and timeout are passed to the sender.
        /// </summary>
        public void SendCmd_StartRemoteScan(Int32 start, Int32 stop, Int32 step, Int32 timeout, ScanFilterBw bw = ScanFilterBw.None)
        { 
            ((NetV21CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
        }

        public void SendCmd_StopRemoteScan()
        {
            ((NetV21CmdSender)_sender).SendCmd_StopRemoteScan();
        }

        #endregion
        #region NET V21 Public Command Methods

        public void SendCmd_StartRemoteGroupScan(Int32 gr, Int32 timeout)
        {
            ((NetV21CmdSender)_sender).SendCmd_StartRemoteGroupScan(gr, timeout);
        }
        
        public void SendCmd_ReadRssiDetector()
        {
	        _sender.SendCmd_DataListReadData(Parameters[(int) DataListId.DL_RSSI_DETECTOR]);
        }

        /// <summary>
        /// The detector is written through the processor and also set on the walk test manager so
        /// its samples match the detector sent.
        /// </summary>
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
	        _proc.SendCmd_DataListWriteData(Parameters[(int) DataListId.DL_RSSI_DETECTOR], (double)(int)detector);
	        _walkTestMgr.RssiDetector = detector;
        }

        public void SendCmd_ReadTuneFreq()
        {
            _sender.SendCmd_DataListReadData(Parameters[(int)DataListId.DL_RX_FREQ]);
        }

        /// <summary>
        /// freq is in MHz and is sent in whole Hz, for example 470.125 becomes 470125000.
        /// </summary>
        public void SendCmd_WriteTuneFreq(Double freq)
        {
            _sender.SendCmd_DataListWriteData(Parameters[(int)DataListId.DL_RX_FREQ], Math.Round((freq*1e6),0));
        }

        // Generic method, any parameter can be passed
        public void SendCmd_DataListReadData(Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_WriteName(String name)
        {
            _sender.SendCmd_DataListWriteData(Parameters[(int)DataListId.DL_RX_NAME], name);
        }

        /// <summary>
        /// Asks for the tuned group and channel; the reply arrives as Control_TunedCh in
        /// HandleRxMsg.
        /// </summary>
        public void SendCmd_ReadTuneCh()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        public void SendCmd_WriteTuneCh(Int32 gr, Int32 ch)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }
        #endregion
        #region Events
        public event EventHandler TunedChannelParameterChanged;
        private void OnTunedChannelParameterChanged()
        {
            TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region IRemoteScanChannel
        public event EventHandler ScanData;

	    public Boolean IsScanRunning => Status.Common.IsScanRunning;

        /// <summary>
        /// Fills EvalScanData before raising ScanData so handlers can read the new point from it.
        /// </summary>
        internal void OnNewScanData(Int32 rssiA, Int32 rssiB, Int32 freq)
		{
			EvalScanData.FreqHz = freq;
			EvalScanData.RssiA = rssiA;
			EvalScanData.RssiB = rssiB;
			ScanData?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region IWalkTestChannel
		/// <summary>
		/// Subscriptions go straight to the walk test manager, which raises the event itself.
		/// </summary>
		public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
        {
            add { _walkTestMgr.SampleDataReceived += value; }
            remove { _walkTestMgr.SampleDataReceived -= value; }
        }

        /// <summary>
        /// The detector is written to the device before the manager starts, so the first samples
        /// use it.
        /// </summary>
        public void StartWalkTest(RssiDetector.Detector detector)
        {
	        SendCmd_WriteRssiDetector(detector);
	        _walkTestMgr.Start(detector);
        }

        public void StopWalkTest()
        {
            _walkTestMgr.Stop();
        }

		public Boolean IsWalkTestRunning => _walkTestMgr.IsRunning;

        public Boolean IsLinkQSupported => _walkTestMgr.IsLinkQualitySupported;

        public Boolean IsTxBatterySupported => true;

		public Boolean IsPttSupported => true;

		public Boolean IsModPeakSupported => true;

		public WalkTestDataItem GetData()
        {
			return _walkTestMgr.GetData();
        }

        /// <summary>
        /// Reads the stored detector parameter value, not the one last passed to StartWalkTest.
        /// </summary>
        public RssiDetector.Detector WalkTestDetector => (RssiDetector.Detector)(int)((IntParameter)Parameters[(int)DataListId.DL_RSSI_DETECTOR]).Value;

		public Double GetRfSquelchLevel()
		{
			// Only indexes 0 to 14 map to a table value; anything else gives 0, unlike
			// SquelchLevel, which falls back to the first entry.
			var lv = (int)((IntParameter)Parameters[(int)DataListId.DL_RX_SQUELCH]).Value;
			if (lv >= 0 && lv < 15)
				return Proc.SQUELCH_DBUV_TAB[lv];
			return 0;
		}

		public Double GetNoiseSquelchLevel()
		{
			// Only indexes 0 to 4 map to a noise squelch value; anything else gives 0.
			var lv = (int)((IntParameter)Parameters[(int)DataListId.DL_RX_USER_NOISE_SQUELCH]).Value;
			if (lv >= 0 && lv < 5)
				return Proc.NOISE_SQUELCH_DB_TAB[lv];
			return 0;
		}
		#endregion

		#region IIviChannel
		/// <summary>
		/// The channel counts as powered only when the power-on parameter equals exactly 1.
		/// </summary>
		public override Boolean IsPowered => ((IntParameter)Parameters[(int)DataListId.DL_RX_POWER_ON]).Value == 1;
		#endregion

		#region IStatusLoggerChannel
		Boolean _isStatusLogActivated;
		/// <summary>
		/// Set from the receiver name with commas replaced; stays null until a name change arrives.
		/// </summary>
		String _logName;
		public Boolean IsLoggerStatusActive
		{ 
			get => _isStatusLogActivated;
			set
			{
				// PropertyChanged is raised only when the value actually changes, so setting the
				// same value again stays silent.
				if (_isStatusLogActivated != value)
				{
					_isStatusLogActivated = value;
					OnPropertyChanged("IsLoggerStatusActive");
				}
			}
		}
		#endregion
	}
}
