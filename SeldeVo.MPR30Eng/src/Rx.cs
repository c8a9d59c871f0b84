using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using Norberio.Transport;
using static SeldeVo.RemoteScanData;

namespace SeldeVo.MPR30Eng
{
	using Log = Norberio.Common.Log;

    public class Rx : Channel, ITunableChannel, INamedChannel, IRemoteScanChannel, IWalkTestChannel
	{
		#region Constants

		internal const int NAME_SIZE = 12;

		#endregion

		#region Inner classes

		/// <summary>
		/// Rx configuration class.
		/// </summary>
		public class Config : ISetFromPayload
		{
			#region Constants

			/// <summary>
			/// The expected payload size.
			/// </summary>
			internal const int PAYLOAD_SIZE = 6;

			#endregion

			#region Public properties

			/// <summary>
			/// Min frequency in MHz.
			/// </summary>
			public int MinFreqMHz { get; private set; }

			/// <summary>
			/// Max frequency in MHz.
			/// </summary>
			public UInt16 MaxFreqMHz { get; private set; }

			/// <summary>
			/// Device FSPLL step in Hz.
			/// </summary>
			public UInt16 PllStepHz { get; private set; }

			#endregion

			#region ISetFromPayload

			/// <summary>
			/// Set the object properties from the message payload.
			/// </summary>
			/// <param name="data">The message payload.</param>
			/// <param name="index">Start index in the payload.</param>
			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
				{
					throw new MsgPayloadSizeException("Config: null payload data.");
				}
				if (data.Length - index < PAYLOAD_SIZE)
				{
					throw new MsgPayloadSizeException("Config: invalid payload data length.");
				}
				// These reads use fixed offsets 0, 2 and 4 and ignore index, while the length
				// check above does use index. BitConverter follows the host byte order here, not
				// _endianness.
				MinFreqMHz = BitConverter.ToUInt16(data, 0);
				MaxFreqMHz = BitConverter.ToUInt16(data, 2);
				PllStepHz = BitConverter.ToUInt16(data, 4);
			}

			#endregion
		}
		#endregion

		#region Public events

		/// <summary>
		/// Event raised when a new scan data is received.
		/// </summary>
		public event EventHandler ScanData;

		/// <summary>
		/// Event raised when any member of TunedChannel is modified.
		/// </summary>
		public event EventHandler TunedChannelParameterChanged;

		#endregion

		#region Private properties

		// Parent message processor
		private TIProc _proc;

		public WalkTestMgr _walkTestMgr;

		#endregion

		#region Public properties

		/// <summary>
		/// Device name.
		/// </summary>
		public Name Name { get; protected set; }

		/// <summary>
		/// Tuned Channel parameters: pair of group and channel values.
		/// </summary>
		public TunedChannel TunedChannel { get; private set; }

		/// <summary>
		/// Tuned Channel as a frequency.
		/// </summary>
		public TunedFreq TunedFreq { get; private set; }

		/// <summary>
		/// TSQ parameter.
		/// </summary>
		public TsqConfig TsqConfig { get; private set; }

		/// <summary>
		/// Rx configuration.
		/// </summary>
		public Config RxConfig { get; private set; }

		/// <summary>
		///  True if link quality monitoring (either by remote scan or walk test) is supported.
		/// </summary>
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

		/// <summary>
		/// Squelch index.
		/// </summary>
		public int SquelchIndex { get; private set; }

		/// <summary>
		/// Squelch level.
		/// </summary>
		public int SquelchLevel { get; private set; }

		/// <summary>
		/// Selected NR.
		/// </summary>
		public NR SelectedExpander { get; private set; }

		/// <summary>
		/// Line out level.
		/// </summary>
		public OutLevel OutLineLevel { get; private set; }

		/// <summary>
		/// Signal polarity inversion.
		/// </summary>
		public bool SignalInversion { get; private set; }

		/// <summary>
		/// Calibration tone setup.
		/// </summary>
		public CalTone CalTone { get; private set; }

		/// <summary>
		/// Remote scan data as properties or as a measure.
		/// </summary>
		public RemoteScanData RemoteScanData { get; private set; }

		/// <summary>
		/// RSSI detector setup.
		/// </summary>
		public RssiDetector RssiDetector { get; private set; }

		/// <summary>
		/// Evaluated scan data.
		/// </summary>
		public EvalScanData EvalScanData { get; private set; }

		/// <summary>
		/// Indicates whether a scan is running or not.
		/// </summary>
		public bool IsScanRunning
		{
			get { return _proc.Status.Common.IsScanRunning; }
		}

		#endregion

		#region Ctor + Dtor

		/// <summary>
		/// Constructor.
		/// </summary>
		public Rx(TIProc proc, byte ad)
			: base(ad, WDevice.Endianness.Little)
		{
			_proc = proc;
			Name = new Name(NAME_SIZE);
			RxConfig = new Config();
			TsqConfig = new TsqConfig();
			TunedChannel = new TunedChannel(_endianness);
			TunedFreq = new TunedFreq(_endianness);
			RemoteScanData = new RemoteScanData(_endianness, true);
			RssiDetector = new RssiDetector();
			EvalScanData = new EvalScanData();
			CalTone = new CalTone();
			OutLineLevel = new OutLevel();
			_walkTestMgr = new WalkTestMgr(false, null, null);
		}
		#endregion

		#region INetMsgHandler

		/// <summary>
		/// Routes the response to the expected message action.
		/// </summary>
		/// <param name="msg">The response message.</param>
		/// <returns>True if it has own action, otherwise the routing of response will be next object.</returns>
		public override bool HandleRxMsg(Msg msg)
		{
			bool handled = false;
			var m = msg as NETv2Msg;
			// Only messages from this channel's address are handled. Any other message returns
			// false, so the caller can route it to another handler.
			if (m.Header.Source == this.Address)
			{
				try
				{
					handled = base.HandleRxMsg(m);
					if (!handled)
					{
						// handled starts out true and is set back to false for commands this
						// channel does not own, so OnDataChanged fires only for messages that were
						// consumed.
						handled = true;

						switch (m.Command)
						{
							case NETv2Msg.Cmd.NAME:
								// Response is name.
								Name.SetFromPayload(m.Payload, 0);
								OnTunedChannelParameterChanged();
								break;

							case NETv2Msg.Cmd.AUDIOMATRIX:
								TsqConfig.SetFromPayload(m.Payload, 0);
								break;

							case NETv2Msg.Cmd.TUNECHANNEL:
								TunedChannel.SetFromPayload(m.Payload, 0);
								OnTunedChannelParameterChanged();
								break;

							case NETv2Msg.Cmd.TUNEFREQUENCY:
								TunedFreq.SetFromPayload(m.Payload, 0);
								OnTunedChannelParameterChanged();
								break;

							case NETv2Msg.Cmd.RXCONFIG:
								RxConfig.SetFromPayload(m.Payload, 0);
								break;

							case NETv2Msg.Cmd.SQUELCH:
								if (m.PayloadSize == 1)
								{
									SquelchIndex = m.Payload[0];
									// An index outside the table is still stored, but SquelchLevel
									// then keeps its previous value.
									if ((SquelchIndex >= 0) && (SquelchIndex < TIProc.SQUELCH_TAB.Length))
									{
										SquelchLevel = TIProc.SQUELCH_VALUES[SquelchIndex];
                                    }
								}
								else
								{
									throw new MsgPayloadSizeException("Invalid squelch payload size.");
								}
								break;

							case NETv2Msg.Cmd.NRSYSTEM:
								if (m.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_SELECT)
								{
									if (m.PayloadSize == 2)
									{
										// Byte 0 of this payload is not used. The NR selection is
										// the second byte.
										SelectedExpander = (NR)m.Payload[1];
                                    }
									else
									{
										throw new MsgPayloadSizeException("Invalid Nr Selection payload size.");
									}
								}
								else
								{
									handled = false;
								}
								break;

							case NETv2Msg.Cmd.SCAN:
								RemoteScanData.SetFromPayload(m.Payload, 0);
								// A status read follows each scan data block, so the host keeps
								// polling the device while a remote scan runs.
								_proc.SendCmd_ReadStatus();
								break;

							case NETv2Msg.Cmd.LINE_LEVEL:
								OutLineLevel.SetFromPayload(m.Payload, 0);
								break;

							case NETv2Msg.Cmd.DETECTOR:
								RssiDetector.SetFromPayload(m.Payload, 0);
								// The walk test manager gets the detector the device confirmed,
								// not the one that was requested.
								_walkTestMgr.RssiDetector = RssiDetector.Value;
								break;

							case NETv2Msg.Cmd.CAL_TONE:
								CalTone.SetFromPayload(m.Payload, 0);
								break;

							case NETv2Msg.Cmd.SIG_INVERSION:
								if (m.PayloadSize == 1)
								{
									SignalInversion = (m.Payload[0] == 0) ? false : true;
								}
								else
								{
									throw new MsgPayloadSizeException("Invalid SignalInversion payload size.");
								}
								break;

							default:
								handled = false;
								break;
						}
					}

					if (handled)
					{
						// Notify that new data has been received.
						OnDataChanged((byte)m.Command, (byte)m.SubCommand);
					}
				}
				catch (MsgPayloadSizeException e)
				{
					Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
					OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
				}
				catch (Exception e)
				{
					Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
					OnErrorResponse(m, Msg.ParseError.RAISED_EX, e);
				}
			}

			return handled;
		}
		#endregion

		#region Commands building

		/// <summary>
		/// Reads the Name parameter.
		/// </summary>
		public void SendCmd_ReadName()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadName();
		}

		/// <summary>
		/// Writes the Name parameter.
		/// </summary>
		public void SendCmd_WriteName(string name)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
		}

		/// <summary>
		/// Reads the Group and Channel parameter.
		/// </summary>
		public void SendCmd_ReadTuneCh()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
		}

		/// <summary>
		/// Writes the Group and Channel parameter.
		/// </summary>
		public void SendCmd_WriteTuneCh(int gr, int ch)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
		}

		/// <summary>
		/// Reads the Frquency parameter.
		/// </summary>
		public void SendCmd_ReadTuneFreq()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadTuneFreq();
		}

		/// <summary>
		/// Writes the Frequency parameter.
		/// </summary>
		public void SendCmd_WriteTuneFreq(double freq)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteTuneFreq(freq);
		}

		/// <summary>
		/// Reads the TSQ setup parameter.
		/// </summary>
		public void SendCmd_ReadTsq()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadTsq();
		}

		/// <summary>
		/// Writes the TSQ setup parameter.
		/// </summary>
		public void SendCmd_WriteTsq(TsqConfig.Type type)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteTsq(type);
		}

		/// <summary>
		/// Reads the RX config parameter.
		/// </summary>
		public void SendCmd_ReadRxConfig()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadRxConfig();
		}

		/// <summary>
		/// Reads the squelch configuration parameter.
		/// </summary>
		public void SendCmd_ReadSquelch()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadSquelch();
		}

		/// <summary>
		/// Writes the squelch index configuration parameter.
		/// </summary>
		public void SendCmd_WriteSquelch(int index)
		{
			// Only an upper bound is checked here, so negative indexes reach the sender.
			if (index < 15)
			{
				((NetV2CmdSender)_sender).SendCmd_WriteSquelch(index);
            }
			else
			{
				throw new InvalidParamException("Invalid squelch indx.");
			}
        }

		/// <summary>
		/// Read slected NR.
		/// </summary>
		public void SendCmd_ReadSelectedNr()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadSelectedNr();
		}

		/// <summary>
		/// Select an NR.
		/// </summary>
		public void SendCmd_WriteSelectNr(NR nr)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteSelectNr(nr);
		}

		/// <summary>
		/// Start the remote scan operation.
		/// </summary>
		/// <param name="start">Start frequency in MHz.</param>
		/// <param name="stop">Stop frequency in MHz.</param>
		/// <param name="step">Frequency step in kHz.</param>
		/// <param name="timeout">Scan timeout value in msec.</param>
		/// <param name="bw">Scan filter bandwidth.</param>
		/// <exception cref="Exception">If provided bandwidth is different from default value.</exception>.
		public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None)
		{
			// Only the default bandwidth is accepted, because this device's scan command carries
			// no bandwidth.
			if (bw != ScanFilterBw.None)
			{
				throw new Exception("Filter bandwidth not supported.");
			}

			((NetV2CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
		}

		/// <summary>
		/// Stop the remote scan operation.
		/// </summary>
		public void SendCmd_StopRemoteScan()
		{
			((NetV2CmdSender)_sender).SendCmd_StopRemoteScan();
		}

		/// <summary>
		/// Reads the RSSI detector setup parameter.
		/// </summary>
		public void SendCmd_ReadRssiDetector()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadRssiDetector();
		}

		/// <summary>
		/// Write the RSSI detector setup parameter.
		/// </summary>
		public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteRssiDetector((byte)detector);
		}

		/// <summary>
		/// Read the Cal Tone setup parameter.
		/// </summary>
		public void SendCmd_ReadCalTone()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadCalTone();
		}

		/// <summary>
		/// Write the Cal Tone setup parameter.
		/// </summary>
		public void SendCmd_WriteCalTone(CalTone.Mode mode)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteCalTone((byte)mode);
		}

		/// <summary>
		/// Read Signal polarity inversion parameter.
		/// </summary>
		public void SendCmd_ReadSigInversion()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadSigInversion();
		}

		/// <summary>
		/// Write Signal polarity inversion parameter.
		/// </summary>
		public void SendCmd_WriteSigInversion(bool invert)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteSigInversion(invert);
		}

		/// <summary>
		/// Read Line Out level.
		/// </summary>
		public void SendCmd_ReadLineLevel()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadLineLevel();
		}

		/// <summary>
		/// Write Line Out level.
		/// </summary>
		public void SendCmd_WriteLineLevel(int dBu)
		{
			// Two disjoint ranges are accepted, -35 to -12 dBu and -5 to 18 dBu. Values such as -8
			// are rejected.
			if ((dBu >= -5) && (dBu <= 18) || (dBu >= -35) && (dBu <= -12))
			{
				((NetV2CmdSender)_sender).SendCmd_WriteLineLevel(dBu);
			}
			else
			{
				throw new InvalidParamException("Invalid LINE out level.");
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Browse the device to get all data.
		/// </summary>
		internal void Browse()
		{
			SendCmd_ReadName();
			SendCmd_ReadRxConfig();
			SendCmd_ReadSelectedNr();
			SendCmd_ReadTsq();
			SendCmd_ReadTuneCh();
			SendCmd_ReadTuneFreq();
			SendCmd_ReadSquelch();
			SendCmd_ReadLineLevel();
			SendCmd_ReadCalTone();
			SendCmd_ReadSigInversion();
		}

		/// <summary>
		/// New Scan data.
		/// </summary>
		/// <param name="rssiA">RSSI value in dBm for the A antenna..</param>
		/// <param name="rssiB">RSSI value in dBm for the B antenna.</param>
		/// <param name="freq">Scan frequency in Hz.</param>
		internal void OnNewScanData(int rssiA, int rssiB, int freq)
		{
			EvalScanData.FreqHz = freq;
			EvalScanData.RssiA = rssiA;
			EvalScanData.RssiB = rssiB;
			ScanData?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Notifies that a tuned channel parameter has been changed.
		/// </summary>
		private void OnTunedChannelParameterChanged()
		{
			TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region IWalkTestChannel

		public RssiDetector.Detector WalkTestDetector
		{
			get {
				return RssiDetector.Value;
			}
		}

		public double GetRfSquelchLevel()
		{
			return (double)SquelchLevel;
		}

		public double GetNoiseSquelchLevel()
		{
			// This device reports no noise squelch, so the value is always 0.
			return 0;
		}

		/// <summary>
		/// Event raised when data sample is ready.
		/// </summary>
		public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
		{
			add { _walkTestMgr.SampleDataReceived += value; }
			remove { _walkTestMgr.SampleDataReceived -= value; }
		}

		/// <summary>
		/// A sample is added only while a walk test runs and the status carries normal data rather
		/// than scan data. Noise and margin are set to 0 because this status has no such fields.
		/// </summary>
		internal void UpdateWalkTest(Status status)
		{
			if (_walkTestMgr.IsRunning)
			{
				if (!status.Common.IsScanData)
				{
					WalkTestDataItem data = new WalkTestDataItem();
					data.RssiA = status.Common.RssiA;
					data.RssiB = status.Common.RssiB;
					data.ChannelNoiseA = 0;
					data.ChannelNoiseB = 0;
					data.ChannelMarginA = 0;
					data.ChannelMarginB = 0;
					data.BatteryLevel = status.NoScan.TrasmitterBatteryPercentage;
					data.AudioDevRms = status.NoScan.AudioDevLevel;
					data.AudioDevPeak = status.NoScan.AudioDevPeak;
					data.SubCarrier = status.NoScan.TsqDetected;
					_walkTestMgr.AddData(data);
				}
			}
		}

		public void StartWalkTest(RssiDetector.Detector detector)
		{
			// The detector is written to the device before local collection starts, so the samples
			// match the chosen detector.
			SendCmd_WriteRssiDetector(detector);
			_walkTestMgr.Start(detector);
		}

		public void StopWalkTest()
		{
			_walkTestMgr.Stop();
		}

		public bool IsWalkTestRunning
		{
			get
			{
				return _walkTestMgr.IsRunning;
			}
		}

		public WalkTestDataItem GetData()
		{
			return _walkTestMgr.GetData();
		}
		#endregion
	}
}
