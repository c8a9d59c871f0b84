/*
 * Models one receiver channel of a dual-receiver device: the enums describe device settings, and
 * Receiver turns incoming NETv21 messages into local state and sends read and write commands for
 * its own parameters. A Receiver is built with its Proc, and SetParameters must then be called
 * before any message handling, browsing or property access, since those index Parameters, which
 * stays null until then. Status data flows through HandleRxMsg or SetStatus into UpdateStatus,
 * which fills RxStatus, forwards frequency-scan samples through ScanData and feeds walk-test
 * samples to the walk-test manager. Changes to the name, group, channel and frequency parameters
 * are mirrored into Name, TunedChannel and TunedFreq, and raise TunedChannelParameterChanged.
 */
using System;
using System.Linq;
using Norberio.Protocol;
using SeldeVo.DataList;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR54_Dual
{
	using Log = Norberio.Common.Log;

	public enum RxBandwidth
	{
		Narrow = 0,
		Wide = 1
	};

	public enum SupplySource
	{
		USB = 0,
		External = 1
	};

	public enum LedColor
	{
		Off = 0,
		Red,
		Green,
		Blue
	};

	public enum Diversity
	{
		A = 0,
		B,
		/// <summary>
		/// NUM follows the last branch, so its value, 2, is the number of diversity branches.
		/// </summary>
		NUM
	};

	public enum BaseId
	{
		None = 0,
		IKSS,
		SX,
		BPA54,
		BCA54,
		IKSS2,
		SX2
	};

	public enum Aes3Mode
	{
		None = 0,
		Main,
		Aux
	};

	public enum Rx : int
	{
		RX1 = 0,
		RX2,
		/// <summary>
		/// RX_NUM follows the last receiver, so its value, 2, is the number of receivers.
		/// </summary>
		RX_NUM
	};

	/// <summary>
	/// The mode read from status decides how many payload bytes SetStatus reports as consumed.
	/// </summary>
	public enum RemoteScanMode : int
	{
		None = 0,
		Frequency = 0x01,
		Group = 0x02
	};

	public enum SquelchMode
	{
		OFF = 0,
		LongRange,
		Normal,
		User
	};

	public enum CalToneActivation
	{
		OFF,
		RX1,
		RX2,
		RX3,
		RX4,
	};

	public class Receiver : Channel, ITunableChannel, INamedChannel, IRemoteScanChannel, IWalkTestChannel
	{		
		/// <summary>
		/// The owning Proc, used to request extended status, to read shared parameters such as the
		/// cal-tone activation, and to get the device model for log entries.
		/// </summary>
		private Proc _proc;

		public Parameters Parameters { get; private set; }
		public Rx RxIndex { get; private set; }
		public RxStatus Status { get; private set; }		
		public WalkTestMgr _walkTestMgr;
		public EvalScanData EvalScanData { get; private set; }
		public Errors Errors { get; private set; }
		public Events Events { get; private set; }
		public RemoteScanData RemoteScanData { get; private set; }
		public RssiDetector RssiDetector { get; private set; }

		public int SquelchLevel
		{
			get
			{
				// An index at or past the end of the table falls back to entry 0 rather than
				// throwing.
				int index = (int)((IntParameter)(Parameters[DataId.UserBasic.Channeled.SQ_INDEX])).Value;
				return index < Proc.SQUELCH_DBUV_TAB.Length ? Proc.SQUELCH_DBUV_TAB[index] : Proc.SQUELCH_DBUV_TAB[0];
			}
		}

		public TunedChannel TunedChannel { get; private set; }
		public Name Name { get; private set; }
		public TunedFreq TunedFreq { get; private set; }

		public event EventHandler TunedChannelParameterChanged;

		/// <summary>
		/// Sub-objects that parse payloads get the endianness stored by the base class; Parameters
		/// is left unset here.
		/// </summary>
		public Receiver(Proc proc, Rx index, byte ad, WDevice.Endianness endianness)
			: base( ad, endianness)
		{
			_proc = proc;
			this.RxIndex = index;
			this.Status = new RxStatus(this._endianness);

            this.EvalScanData = new EvalScanData();
			this.Errors = new Errors();
			this.Events = new Events();
			this.RemoteScanData = new RemoteScanData(this._endianness);
			this.RssiDetector = new RssiDetector();
			_walkTestMgr = new WalkTestMgr(true);

			this.TunedChannel = new TunedChannel(this._endianness);
			this.Name = new Name(12);
			this.TunedFreq = new TunedFreq(this._endianness);			
		}	

		/// <summary>
		/// Each call adds another subscription, so calling it again with the same parameter objects
		/// makes the handler run once per call for every change.
		/// </summary>
		internal void SetParameters(Parameters parameters)
		{
			this.Parameters = parameters;
			// Parameters that correspond to methods below

			this.Parameters[DataId.UserBasic.Channeled.RX_NAME].PropertyChanged += Receiver_PropertyChanged;
			this.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ].PropertyChanged += Receiver_PropertyChanged;			
			this.Parameters[DataId.UserBasic.Channeled.GROUP].PropertyChanged += Receiver_PropertyChanged;
			this.Parameters[DataId.UserBasic.Channeled.CHANNEL].PropertyChanged += Receiver_PropertyChanged;
		}

		/// <summary>
		/// Listeners are notified before the matching field is updated, so a handler that reads
		/// Name, TunedChannel or TunedFreq at that moment still sees the previous value.
		/// </summary>
		void Receiver_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			this.OnTunedChannelParameterChanged();

			Parameter parameter = sender as Parameter;
			if (parameter == null) return;

			if (parameter.DomainId == DataId.UserBasic.DOMAIN_ID)
			{
				switch (parameter.ID)
				{
					case DataId.UserBasic.Channeled.RX_NAME:
						this.Name.Value = ((StringParameter)parameter).Value;
						break;
					case DataId.UserBasic.Channeled.GROUP:
						TunedChannel.Group = parameter.GetIntValue();
						break;
					case DataId.UserBasic.Channeled.CHANNEL:
						TunedChannel.Channel = parameter.GetIntValue();
						break;
					case DataId.UserBasic.Channeled.TUNED_FREQ:
						TunedFreq.FreqHz = parameter.GetIntValue();
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Messages whose source is another address return false so another channel can take them.
		/// Recognised group and command pairs update state and raise DataChanged; unrecognised ones
		/// return false. If a handler throws, the error is logged and reported through
		/// OnErrorResponse, DataChanged is not raised, and the return value is whatever msgHandled
		/// held at that point, which is true for a recognised command.
		/// </summary>
		public override bool HandleRxMsg(Msg msg)
		{
			bool msgHandled = true;

			NETv21Msg message = msg as NETv21Msg;

			// Only messages from this receiver's address are handled here
			if (message.Header.Source != this.Address) return false;

			try
			{
				switch ((NETv21Msg.Group)message.Header.Group)
				{
					case NETv21Msg.Group.System:
						switch ((NETv21Msg.Command)message.Header.Command)
						{
							case NETv21Msg.Command.System_Status:
								this.UpdateStatus(message.Payload, 0); // msgHandled set in method parameter
								break;
							case NETv21Msg.Command.System_Error:
								// An empty error payload is not parsed but still counts as handled
								// and raises DataChanged.
								if (message.PayloadSize >= 1) this.Errors.SetFromPayload(((NetMsg)message).Payload, 0);
								break;
							case NETv21Msg.Command.System_Event:
								this.Events.SetFromPayload(((NetMsg)message).Payload, 0);
								// A PAR_MODIFIED event makes the whole parameter list be read again.
								if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
								{
									this.Browse();
								}
								break;
							default:
								msgHandled = false;
								break;
						}
						break;
					case NETv21Msg.Group.Control:
						switch ((NETv21Msg.Command)message.Header.Command)
						{
							// Start and stop responses both store the echoed scan settings, then
							// ask Proc for fresh extended status to learn the actual scan state.
							case NETv21Msg.Command.Control_ScanStart:
							case NETv21Msg.Command.Control_ScanStop:
							  // response contains only scan settings, which we already know
							  this.RemoteScanData.SetFromPayload(((NetMsg)message).Payload);
							  // status = more up-to-date scan state
							  _proc.SendCmd_ReadStatusExt();
							  break;
							// Group-scan start only asks for extended status; no payload is
							// parsed.
							case NETv21Msg.Command.Control_ScanGrStart:
							  _proc.SendCmd_ReadStatusExt();
							  break;
							// Listeners are told first, then group, channel and frequency are
							// re-read 500 ms later on a continuation that runs after this method
							// has returned, so those reads may arrive after DataChanged has
							// already been raised.
							case NETv21Msg.Command.Control_TunedCh:
								this.TunedChannel.SetFromPayload(((NetMsg)message).Payload, 0);
								OnTunedChannelParameterChanged();                                
								//	Add a delay as the parameters can be queried to quickly following this message
								System.Threading.Tasks.Task.Delay(500)
										.ContinueWith(_ =>
										{
											this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.GROUP]); // query param
											this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.CHANNEL]); // query param
											this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ]); // query param
										});
								break;
							default:
								msgHandled = false;
								break;
						}
						break;
					default:
						msgHandled = false;
						break;
				}

				// Raise event if the message was handled
				if (msgHandled) OnDataChanged((NETv21Msg.Group)message.Header.Group, (NETv21Msg.Command)message.Header.Command);
			}
			catch (MsgPayloadSizeException ex)
			{
				Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
				OnErrorResponse(message, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
			}
			catch (Exception ex)
			{
				Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
				OnErrorResponse(message, Msg.ParseError.RAISED_EX, ex);
			}

			return msgHandled;
		}

		/// <summary>
		/// Request only identification properties
		/// </summary>
		internal void BrowseIdentify()
		{
			this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.PWR_ON]);  // Read power/no power state before the rest
			// Reads only the name and tuning parameters, without the tuned-channel command that
			// Browse sends.
			this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.RX_NAME]);
			this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.GROUP]);
			this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.CHANNEL]);
			this._sender.SendCmd_DataListReadData(this.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ]);
		}

		/// <summary>
		/// The tuned channel is requested first, then every parameter in the collection is read,
		/// one request each; this is what a PAR_MODIFIED event triggers.
		/// </summary>
		internal void Browse()
		{
			this.SendCmd_ReadTuneCh();
			foreach (var parameter in Parameters.Values)
			{
				this._sender.SendCmd_DataListReadData(parameter);
			}
		}

		/// <summary>
		/// Updates the status from the payload
		/// </summary>
		/// <param name="data"></param>
		/// <param name="index"></param>
		private void UpdateStatus(byte[] data, int index)
		{

			// The old cal-tone state is kept only when no scan was running before the payload was
			// parsed.
			bool oldCalToneOn = false;
			bool findChange = false;

			if (!this.Status.Common.IsScanRunning)
			{
				oldCalToneOn = this.Status.NoScan.CalToneOn;
				findChange = true;
			}

			// Fill up scan results and RF parameters (pilot state)
			this.Status.SetFromPayload(data, index);

			if (Status.Common.RemoteScanMode == RemoteScanMode.Frequency)
			{
				this.OnNewScanData(this.Status.Common.Rssi[(int)Diversity.A], this.Status.Common.Rssi[(int)Diversity.B], this.Status.Scan.Freq);
			}

			// The cal-tone comparison runs only when neither the previous nor the new status was a
			// scan. For example, off before and on after with no scan on either side triggers a
			// read of the cal-tone activation parameter held by Proc; a scan on either side skips
			// it.
			if (findChange && !this.Status.Common.IsScanRunning)
			{
				if (oldCalToneOn != this.Status.NoScan.CalToneOn)
				{
					_proc.SendCmd_DataListReadData(_proc.Parameters[DataId.UserBasic.Common.CAL_TONE_ACTIVATION]);
				}
			}
			// Walk-test samples are taken only outside a remote scan; noise and margin are always
			// stored as 0, and battery is 0 when the status marks it invalid.
			if (_walkTestMgr.IsRunning && Status.Common.RemoteScanMode == RemoteScanMode.None)
			{
				WalkTestDataItem data_item = new WalkTestDataItem();
				data_item.RssiA = Status.Common.Rssi[0];
				data_item.RssiB = Status.Common.Rssi[1];
				data_item.ChannelNoiseA = 0;
				data_item.ChannelNoiseB = 0;
				data_item.ChannelMarginA = 0;
				data_item.ChannelMarginB = 0;
				data_item.BatteryLevel = Status.NoScan.BatteryValid ? Status.NoScan.TrasmitterBatteryPercentage : 0;
				data_item.AudioDevRms = Status.NoScan.AudioDevLevel;
				data_item.AudioDevPeak = Status.NoScan.AudioDevPeak;
				data_item.SubCarrier = Status.NoScan.TsqDetected;
				_walkTestMgr.AddData(data_item);
			}
		}

		/// <summary>
		/// Fires the data changed event with the specified group and command
		/// </summary>
		/// <param name="group"></param>
		/// <param name="command"></param>
		internal void FireDataChangedEvent(NETv21Msg.Group group, NETv21Msg.Command command)
		{
			this.OnDataChanged(group, command);
		}

		/// <summary>
		/// Parses one receiver's status from a shared payload starting at index, optionally raises
		/// DataChanged, requests events or errors when the status flags them, and returns the bytes
		/// it used. The size comes from the scan mode just parsed: 6 + 8 = 14 for None, 6 + 4 = 10
		/// for Frequency, 6 + 7 = 13 for Group, and 6 for any other value.
		/// </summary>
		internal int SetStatus(byte[] data, int index, bool raiseEvt)
		{
			this.UpdateStatus(data, index);

			if (raiseEvt)
			{
				this.OnDataChanged(NETv21Msg.Group.System, NETv21Msg.Command.System_Status);
			}

			if (this.Status.Common.EventsPending)
			{
				this.SendCmd_ReadEvents();
			}

			if (this.Status.Common.ErrorsPending)
			{
				this.SendCmd_ReadErrors();
			}

			// returns status length so that it can be skipped for the next part of the payload
			var payloadSize = 6;
			switch (Status.Common.RemoteScanMode)
			{
				case RemoteScanMode.None: payloadSize += 8; break;
				case RemoteScanMode.Frequency: payloadSize += 4; break;
				case RemoteScanMode.Group: payloadSize += 7; break;
			}
			return payloadSize;
		}

		/// <summary>
		/// The remote command codes
		/// </summary>
		#region RemoteCommands

		public void SendCmd_ReadErrors()
		{
			((NetV21CmdSender)this._sender).SendCmd_ReadErrors();
		}

		public void SendCmd_ReadEvents()
		{
			((NetV21CmdSender)this._sender).SendCmd_ReadEvents();
		}

		public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None)
		{
			((NetV21CmdSender)this._sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
		}

		public void SendCmd_StopRemoteScan()
		{
			((NetV21CmdSender)this._sender).SendCmd_StopRemoteScan();
		}

		public void SendCmd_StartRemoteGroupScan(int gr, int timeout)
		{
			((NetV21CmdSender)this._sender).SendCmd_StartRemoteGroupScan(gr, timeout);
		}

		#endregion

		public void SendCmd_ReadRssiDetector()
		{
			this._sender.SendCmd_DataListReadData(Parameters[DataId.UserBasic.Channeled.RSSI_DETECTOR]);
		}

		/// <summary>
		/// The walk-test manager gets the new detector as soon as the write is sent, without
		/// waiting for the device to confirm it.
		/// </summary>
		public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
		{
			this._sender.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.Channeled.RSSI_DETECTOR], (double)detector);
			_walkTestMgr.RssiDetector = detector;
		}

		public void SendCmd_ReadTuneFreq()
		{
			this._sender.SendCmd_DataListReadData(Parameters[DataId.UserBasic.Channeled.TUNED_FREQ]);
		}

		/// <param name="freq">In MHz</param>
		public void SendCmd_WriteTuneFreq(double freq)
		{
			// Converts MHz to whole Hz before writing, e.g. 433.125 becomes 433125000.
			this._sender.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.Channeled.TUNED_FREQ], Math.Round(freq * 1e6, 0));
		}

		public void SendCmd_DataListReadData(SeldeVo.DataList.Parameter parameter)
		{
			this._sender.SendCmd_DataListReadData(parameter);
		}

		public void SendCmd_WriteName(string name)
		{
			this._sender.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.Channeled.RX_NAME], name);
		}

		public void SendCmd_ReadTuneCh()
		{
			((NetV21CmdSender)this._sender).SendCmd_ReadTuneCh();
		}

		/// <summary>
		/// Group and channel are sent as given; the device's answer comes back as Control_TunedCh
		/// and is handled in HandleRxMsg.
		/// </summary>
		public void SendCmd_WriteTuneCh(int gr, int ch)
		{
			((NetV21CmdSender)this._sender).SendCmd_WriteTuneCh(gr, ch);
		}

		private void OnTunedChannelParameterChanged()
		{
			if (TunedChannelParameterChanged != null)
				TunedChannelParameterChanged(this, EventArgs.Empty);
		}

		#region IRemoteScanChannel Members

		public event EventHandler ScanData;

		public bool IsScanRunning
		{
			get { return this.Status.Common.IsScanRunning; }
		}

		/// <summary>
		/// EvalScanData is overwritten before ScanData fires, so handlers read the latest sample
		/// from it; a later sample replaces it.
		/// </summary>
		internal void OnNewScanData(int rssiA, int rssiB, int freq)
		{
			this.EvalScanData.FreqHz = freq;
			this.EvalScanData.RssiA = rssiA;
			this.EvalScanData.RssiB = rssiB;

			if (ScanData != null)
				ScanData(this, EventArgs.Empty);
		}

		#endregion

		#region IWalkTestChannel Members

		/// <summary>
		/// Subscriptions go straight to the walk-test manager, which raises the event itself.
		/// </summary>
		public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
		{
			add { _walkTestMgr.SampleDataReceived += value; }
			remove { _walkTestMgr.SampleDataReceived -= value; }
		}

		/// <summary>
		/// The detector is written first, which also sets it on the walk-test manager, then the
		/// walk test starts with the same detector.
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

		public bool IsWalkTestRunning
		{
			get { return _walkTestMgr.IsRunning; }
		}

		public bool IsLinkQSupported
		{
			get { return _walkTestMgr.IsLinkQualitySupported; }
		}

		public bool IsTxBatterySupported
		{
			get { return true; }
		}

		public bool IsPttSupported
		{
			get { return true; }
		}

		public bool IsModPeakSupported
		{
			get { return true; }
		}

		public WalkTestDataItem GetData()
		{
			return _walkTestMgr.GetData();
		}

		public RssiDetector.Detector WalkTestDetector
		{
			// Reads the locally held parameter value, not the detector last given to the walk-test
			// manager, so the two can differ until the parameter is read again.
			get { return (RssiDetector.Detector)((IntParameter)Parameters[DataId.UserBasic.Channeled.RSSI_DETECTOR]).Value; }
		}

		public double GetRfSquelchLevel()
		{
			int idx = (int)((IntParameter)Parameters[DataId.UserBasic.Channeled.SQ_INDEX]).Value;
			// Indices 0 to 14 look up the table; any other index gives 0.0, unlike SquelchLevel,
			// which falls back to the first entry.
			return (idx >= 0 && idx < 15) ? Proc.SQUELCH_DBUV_TAB[idx] : 0.0;
		}

        public double GetNoiseSquelchLevel()
        {
            int idx = (int)((IntParameter)Parameters[DataId.UserBasic.Channeled.NOISE_SQ]).Value;
            // Indices 0 to 4 look up the noise table; any other index gives 0.0.
            return (idx >= 0 && idx < 5) ? Proc.NOISE_SQUELCH_DB_TAB[idx] : 0.0;
        }

        #endregion


        // power = instant state, not the one selected
        public override bool IsPowered => ((IntParameter)Parameters[DataId.UserBasic.Channeled.PWR_ON]).Value == 1.0;
    }
}
