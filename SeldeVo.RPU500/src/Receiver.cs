/*
 * Receiver is the receiving channel of an RPU500 processor. HandleRxMsg takes NETv2.1 messages
 * from its own address and routes them: status, error, event and config replies go into Status,
 * Errors, Events and Config, tuned-channel notices go into the tuning parameters, and
 * channel-memory traffic goes to a ChMemMgr. Group, channel, frequency and name live in a
 * Parameters collection handed over by SetParameters. AttachParametersPropertyChangedEvent must
 * then wire the change handlers. Each config reply rebuilds the channel-memory validation limits,
 * and each tuned-channel notice starts a 100 ms timer that re-reads the tuning parameters through
 * Proc.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using SeldeVo.DataList;
using Norberio.Physical;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace SeldeVo.RPU500
{
	using Log = Norberio.Common.Log;

	/// <summary>
	/// Channel-memory operations are forwarded to _chMemWrManager, which is given this receiver at
	/// construction. The processor methods below send the matching NETv2.1 commands.
	/// </summary>
	public class Receiver : Channel, ITunableChannel, INamedChannel, IChMemMgr, IChMemProcessor
	{
		#region Tuner Specific Constants

		/// <summary>
		/// Gets the SQUELCH_TAB_SIZE constant.
		/// </summary>
		///
		public const int SQUELCH_TAB_SIZE = 13;

		/// <summary>
		/// Gets the CTCSS_FREQ_TAB_SIZE constant.
		/// </summary>
		///
		public const int CTCSS_FREQ_TAB_SIZE = 52;

		/// <summary>
		/// Gets the MODES_NUM constant.
		/// </summary>
		///
		public const int MODES_NUM = 4;

		#endregion


		#region Exposed Tuner Specific Constants


		/// <summary>
		/// Display labels filled by the static constructor. Index 0 is always "OFF", and every
		/// other index holds the matching SQUELCH_DBUV_TAB value with one decimal.
		/// </summary>
		public static string[] SQUELCH_DBUV_STRING_TAB;
		/// <summary>
		/// Squelch values indexed by level, with 13 entries to match SQUELCH_TAB_SIZE. The first
		/// entry (-10) never gets a label because slot 0 is shown as OFF.
		/// </summary>
		public static int[] SQUELCH_DBUV_TAB =
		{
			-10, -6, -3, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28
		};

		/// <summary>
		/// CTCSS tone frequencies in Hz, with 52 entries to match CTCSS_FREQ_TAB_SIZE. Slot 0 holds
		/// an unused 0.0, so tone index 1 maps to 67.0 and index 51 to 254.1.
		/// </summary>
		public static float[] CTCSS_FREQ_TAB =
		{
			0.0f,   /* unused*/
			67.0f,
			69.3f,
			71.9f,
			74.4f,
			77.0f,
			79.7f,
			82.5f,
			85.4f,
			88.5f,
			91.5f,
			94.8f,
			97.4f,
			100.0f,
			103.5f,
			107.2f,
			110.9f,
			114.8f,
			118.8f,
			123.0f,
			127.3f,
			131.8f,
			136.5f,
			141.3f,
			146.2f,
			150.0f,
			151.4f,
			156.7f,
			159.8f,
			162.2f,
			165.5f,
			167.9f,
			171.3f,
			173.8f,
			177.3f,
			179.9f,
			183.5f,
			186.2f,
			189.9f,
			192.8f,
			196.6f,
			199.5f,
			203.5f,
			206.5f,
			210.7f,
			218.1f,
			225.7f,
			229.1f,
			233.6f,
			241.8f,
			250.3f,
			254.1f,
		};

		#endregion


		static Receiver()
		{
			SQUELCH_DBUV_STRING_TAB = new string[SQUELCH_TAB_SIZE];
			SQUELCH_DBUV_STRING_TAB[0] = "OFF";
			// Starts at 1 so the OFF label stays. For example, index 4 reads SQUELCH_DBUV_TAB[4] =
			// 3 and stores "3.0" (using the current culture's decimal separator), and index 12
			// stores "28.0".
			for (int i = 1; i < SQUELCH_TAB_SIZE; i++) SQUELCH_DBUV_STRING_TAB[i] = string.Format("{0:F1}", SQUELCH_DBUV_TAB[i]);
		}

		/// <summary>
		/// Owning processor, used for data-list reads, progress reports, log names and the
		/// transmitter state checked in CanFreqBeTuned.
		/// </summary>
		private Proc _proc;
		private ChMemMgr _chMemWrManager;


		/// <summary>
		/// Null until SetParameters runs. TunedChannel, TunedFreq, Name, the browse methods and the
		/// change-handler wiring all index into it.
		/// </summary>
		public Parameters Parameters { get; private set; }
		public Errors Errors { get; private set; }
		public Events Events { get; private set; }
		public RxStatus Status;
		/// <summary>
		/// Allocated on the first SetModesEnabledPayload call and reused afterwards, so that first
		/// payload fixes its length.
		/// </summary>
		public byte[] EnabledModes { get; private set; }
		public RxConfig Config { get; private set; }
		public ID RxBoardId { get; private set; }

		/// <summary>
		/// Raised with this receiver and empty args on a tuned-channel message, or when the name,
		/// frequency or group index parameter changes.
		/// </summary>
		public event EventHandler TunedChannelParameterChanged;


		/// <param name="ad"></param>
		/// <param name="endianness"></param>
		public Receiver(Proc proc, byte ad, WDevice.Endianness endianness)
			: base(ad, endianness)
		{
			_proc = proc;
			Status = new RxStatus(_endianness);
			Errors = new Errors();
			Events = new Events();
			// Channel memory is read one channel at a time (SendCmd_ReadNCh throws) and belongs to
			// the processor's sync group.
			_chMemWrManager = new ChMemMgr(this, 40, 60, 250, _endianness, _proc.SyncGroup) { ChMemReadMode = ChMemReadMode.SingleCh };
			_chMemWrManager.ChMem.HasSyncGroup = true;
			Config = new RxConfig(_endianness);
			// Holds only this receiver, so TunableChannels yields a one-element list.
			_receivers = new List<Receiver>() { this };
			// Not started here. Each tuned-channel message starts it and the elapsed handler stops
			// it, so it fires once per start.
			_tmrReadTunedFreq = new Timer() { Interval = 100.0 };
			RxBoardId = new ID();
			_tmrReadTunedFreq.Elapsed += new ElapsedEventHandler(this.OnTmrReadTunedFreq_Elapsed);
		}


		/// <param name="parameters"></param>
		internal void SetParameters(Parameters parameters)
		{
			Parameters = parameters;
		}


		internal void SetModesEnabledPayload(byte[] data, int index)
		{
			// The array size is chosen only on first use. Between 1 and 4 remaining bytes give an
			// array of exactly that length (10 bytes with index 8 gives 2); 0, negative or more
			// than 4 give MODES_NUM, which is 4.
			int nRemBytes = data.Length - index;
			if (EnabledModes == null)
			{
				if (nRemBytes > 0 && nRemBytes <= MODES_NUM) EnabledModes = new byte[Math.Min(MODES_NUM, nRemBytes)];
				else EnabledModes = new byte[MODES_NUM];
			}
			// If fewer bytes remain than the array holds, Array.Copy throws before copying and the
			// exception is swallowed. EnabledModes then keeps its earlier contents, which are
			// zeros on first use.
			try
			{
				Array.Copy(data, index, EnabledModes, 0, EnabledModes.Length);
			}
			catch { }
		}


		internal void SetRxBoardIdFromPayload(byte[] data, int index)
		{
			RxBoardId.SetFromNetv2Payload(data, index);
		}


		internal void AttachParametersPropertyChangedEvent()
		{
			// Needs SetParameters first. A power change re-reads the whole data list, while name,
			// frequency and group index changes only raise TunedChannelParameterChanged.
			Parameters[(int)Proc.RxPgn.RxRx_Power].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(RxPower_PropertyChanged);
			Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Name].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TuneChannel_PropertyChanged);
			Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Frequency_Hz].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TuneChannel_PropertyChanged);
			Parameters[(int)Proc.RxPgn.RxManageTuningParameters_GroupIndex].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TuneChannel_PropertyChanged);
		}


		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TuneChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnTunedChannelParameterChanged();
		}


		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RxPower_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			BrowseDataList();
		}


		private void OnTunedChannelParameterChanged()
		{
			if (TunedChannelParameterChanged != null)
				TunedChannelParameterChanged(this, EventArgs.Empty);
		}


		/// <param name="msg"></param>
		/// <returns></returns>
		public override bool HandleRxMsg(Msg msg)
		{
			// Starts true, so a message from another source is skipped yet still reported as
			// handled. Only unknown groups or commands clear it.
			bool acked = true;
			NETv21Msg rxMsg = msg as NETv21Msg;

			if (SourceAddrIsValid(rxMsg))
			{
				try
				{
					switch ((NETv21Msg.Group)rxMsg.Header.Group)
					{
						case NETv21Msg.Group.System:
							NETv21Msg.Command netCmd = (NETv21Msg.Command)rxMsg.Header.Command;
							switch (netCmd)
							{
								case NETv21Msg.Command.System_Status:
									// Pending-error and pending-event flags in the status each
									// trigger the matching read command.
									Status.SetFromPayload(rxMsg.Payload, 0);
									if (Status.ErrorsPending) SendCmd_ReadErrors();
									if (Status.EventsPending) SendCmd_ReadEvents();
									break;

								case NETv21Msg.Command.System_Error:
									// An empty error payload is still acked, without touching
									// Errors.
									if (rxMsg.PayloadSize >= 1) Errors.SetFromPayload(rxMsg.Payload, 0);
									break;

								case NETv21Msg.Command.System_Event:
									Events.SetFromPayload(rxMsg.Payload, 0);
									break;

								case NETv21Msg.Command.System_Config:
									Config.SetFromPayload(rxMsg.Payload, 0);
									//Get Min and Max Tunable Freq from SAW filters
									int minFreqHz = int.MaxValue;
									int maxFreqHz = int.MinValue;
									// Takes the lowest Min and the highest Max over all ranges.
									// For example, 470000000–608000000 and 600000000–698000000
									// give 470000000–698000000. With no ranges the limits stay at
									// int.MaxValue and int.MinValue.
									for (int i = 0; i < Config.Ranges.Count; i++) 
									{
										if (Config.Ranges[i].Min < minFreqHz) { minFreqHz = Config.Ranges[i].Min; }
										if (Config.Ranges[i].Max > maxFreqHz) { maxFreqHz = Config.Ranges[i].Max; }
									}
									// Replaced on every config reply, pairing the overall limits
									// with the PLL step and the full range list.
									_chMemWrManager.ValidationData = new ChMem.ValidationData(minFreqHz, maxFreqHz, (int)Config.PllStep, Config.Ranges);
									break;

								default:
									acked = false;
									break;
							}
							break;

						case NETv21Msg.Group.Control:
							if (rxMsg.Header.Command == (byte)NETv21Msg.Command.Control_TunedCh) 
							{
								// After parsing and notifying, the timer triggers a read of group,
								// channel and frequency 100 ms later.
								TunedChannel.SetFromPayload(rxMsg.Payload, 0);
								OnTunedChannelParameterChanged();
								_tmrReadTunedFreq.Start();
							}
							else
								acked = false;
							break;

						case NETv21Msg.Group.ChannelMemory:
							// The manager's return value becomes the ack.
							acked = _chMemWrManager.RxMsg(msg);
							break;

						default:
							acked = false;
							break;
					}
					// Only handled messages raise OnDataChanged, carrying the message's group and
					// command.
					if (acked)
						OnDataChanged((NETv21Msg.Group)rxMsg.Header.Group, (NETv21Msg.Command)rxMsg.Header.Command);
				}
				catch (MsgPayloadSizeException e)
				{
					// Logged and reported as WRONG_PAYLOAD_SIZE. No branch that can throw clears
					// acked, so a message that fails parsing is still returned as handled.
					Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
					OnErrorResponse(rxMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
				}
				catch (Exception e)
				{
					Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
					// Any other exception is logged and reported as RAISED_EX, with the same ack
					// result.
					OnErrorResponse(rxMsg, Msg.ParseError.RAISED_EX, e);
				}
			}
			return acked;
		}


		internal void BrowseIdentify()
		{
			// Reads only name, group, channel and frequency, a smaller set than Browse.
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Name]);
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_GroupIndex]);
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_ChIndex]);
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Frequency_Hz]);
		}


		internal void Browse()
		{
			// Sends in this order: config, tuned channel, every data-list parameter, then status.
			SendCmd_ReadConfig();
			SendCmd_ReadTuneCh();
			BrowseDataList();
			SendCmd_ReadStatus();
		}


		public void BrowseDataList()
		{
			// One read per parameter through Proc. This also runs whenever the power parameter
			// changes.
			foreach (Parameter p in Parameters.Values) _proc.SendCmd_DataListReadData(p);
		}


		/// <summary>
		/// These helpers cast _sender to NetV21CmdSender, so they throw InvalidCastException if the
		/// sender is of another type.
		/// </summary>
		public void SendCmd_ReadErrors()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadErrors();
		}


		public void SendCmd_ReadEvents()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadEvents();
		}


		public void SendCmd_ReadConfig()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadConfig();
		}


		/// <summary>
		/// Status is the only read here sent with an explicit Medium priority.
		/// </summary>
		public void SendCmd_ReadStatus()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.Medium);
		}


		public void SendCmd_ReadTuneCh()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadTuneCh();
		}


		/// <param name="gr"></param>
		/// <param name="ch"></param>
		public void SendCmd_WriteTuneCh(int gr, int ch)
		{
			((NetV21CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
		}


		public void SendCmd_ReadTuneFreq()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadTuneFreq();
		}


		/// <param name="name"></param>
		public void SendCmd_WriteName(string name)
		{
			// The name is written as a data-list parameter value, not through a dedicated command.
			_sender.SendCmd_DataListWriteData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Name], name);
		}


		/// <summary>
		/// Builds a new object on every read from the current group, channel and frequency
		/// parameters. Those entries must be IntParameter for the casts.
		/// </summary>
		public TunedChannel TunedChannel
		{
			get
			{
				return new TunedChannel(_endianness)
				{
					Group = (int)((IntParameter)Parameters[(int)Proc.RxPgn.RxManageTuningParameters_GroupIndex]).Value,
					Channel = (int)((IntParameter)Parameters[(int)Proc.RxPgn.RxManageTuningParameters_ChIndex]).Value,
					FreqHz = (int)((IntParameter)Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Frequency_Hz]).Value
				};
			}
		}


		public TunedFreq TunedFreq
		{
			get
			{
				return new TunedFreq(_endianness)
				{
					FreqHz = (int)((IntParameter)Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Frequency_Hz]).Value
				};
			}
		}


		public Name Name
		{
			get
			{
				// Wraps the current name parameter value in a new Name on each read.
				return new Name(12)
				{
					Value = ((StringParameter) Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Name]).Value
				};
			}
		}


		#region IChMemMgr Section


		/// <summary>
		/// These events subscribe directly to the manager's own events.
		/// </summary>
		public event ActivityDoneEventHandler RdDone { add { _chMemWrManager.AllChMemRead += value; } remove { _chMemWrManager.AllChMemRead -= value; } }
		public event ActivityDoneEventHandler WrDone { add { _chMemWrManager.AllChMemWritten += value; } remove { _chMemWrManager.AllChMemWritten -= value; } }
		public event EventHandler Failed { add { _chMemWrManager.Failed += value; } remove { _chMemWrManager.Failed -= value; } }
		public bool WriteChMem(ChMem chMem, bool All = true) { return _chMemWrManager.WriteChMem(chMem, All); }
		public bool WriteChMem(string file, bool All = true) { return _chMemWrManager.WriteChMem(file, All); }
		public bool ReadChMem(string file, bool All = true) { return _chMemWrManager.ReadChMem(file, All); }
		public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) { return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All); }
		public bool ReadChMem(bool All = true) { return _chMemWrManager.ReadChMem(All); }
		/// <summary>
		/// Extended channel names are not supported, and these members always throw.
		/// </summary>
		public bool ReadChNamesExp() { throw new Exception("Not supported by this device."); }
		public bool ReadChNamesExp(int firstCh, int nChannels) { throw new Exception("Not supported by this device."); }
		public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp) { throw new Exception("Not supported by this device."); }
		public ChMem ChMem { get { return _chMemWrManager.ChMem; } }
		public bool Running { get { return _chMemWrManager.Running; } }
		public bool IsChNameExpSupported { get { return _chMemWrManager.IsChNameExpSupported; } }
		public bool IsChCompanderSupported { get { return _chMemWrManager.IsChCompanderSupported; } }
		public ChMem.ValidationData ChMemValidationData { get { return _chMemWrManager.ValidationData; } }
		/// <summary>
		/// Fixed at 100, separate from the processor sync group handed to the manager in the
		/// constructor.
		/// </summary>
		public int SyncGroup { get { return 100; } }


		#region ChMemProcessor Section

		/// <param name="gr"></param>
		/// <param name="locked"></param>
		/// <param name="hidden"></param>
		/// <param name="name"></param>
		public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
		{
			((NetV21CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
		}


		/// <param name="gr"></param>
		public void SendCmd_ReadGrHeader(int gr)
		{
			((NetV21CmdSender)_sender).SendCmd_ReadGrFull(gr);
		}


		/// <param name="gr"></param>
		/// <param name="ch"></param>
		public void SendCmd_ReadCh(int gr, int ch)
		{
			((NetV21CmdSender)_sender).SendCmd_ReadCh(gr, ch);
		}


		/// <param name="gr"></param>
		/// <param name="ch"></param>
		/// <param name="flags"></param>
		/// <param name="freq"></param>
		public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
		{
			((NetV21CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
		}


		/// <param name="gr"></param>
		/// <param name="ch"></param>
		public void SendCmd_ReadNCh(int gr, int ch) { throw new NotSupportedException("Mulpiple channels read not supported by RPU500."); }


		/// <param name="ch"></param>
		/// <param name="name"></param>
		/// <param name="nr"></param>
		public void SendCmd_WriteChNameExp(int ch, string name, byte nr) { throw new Exception("Not supported by this device."); }


		/// <param name="ch"></param>
		public void SendCmd_ReadChNameExp(int ch) { throw new Exception("Not supported by this device."); }


		#endregion


		#endregion


		#region ITunableChannel Section


		public List<ITunableChannel> TunableChannels
		{
			get 
			{
				// A new list on each call, holding just this receiver.
				return _receivers.Cast<ITunableChannel>().ToList();
			}
		}


		public void OnActivity(int percentage, string msg)
		{
			_proc.OnActivity(percentage, msg);
		}


		#endregion


		#region Private Variables

		private List<Receiver> _receivers;
		private Timer _tmrReadTunedFreq;

		#endregion


		#region Private Methods

		private bool SourceAddrIsValid(NETv21Msg msg)
		{
			// A message belongs here only when its source byte equals the channel address.
			return msg.Header.Source == Address;
		}
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void OnTmrReadTunedFreq_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Stopping first makes the repeating timer act once. The reads then go out from the
			// timer's thread.
			_tmrReadTunedFreq.Stop();
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_GroupIndex]);
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_ChIndex]);
			_proc.SendCmd_DataListReadData(Parameters[(int)Proc.RxPgn.RxManageTuningParameters_Frequency_Hz]);
		}

		internal FreqRange GetSelectedSawFilter(int freqHz)
		{
			// Returns a copy, with the same unit, of the first SAW filter containing freqHz.
			// Returns null when none matches.
			foreach (FreqRange filter in Config.SawFilters) 
			{
				if (filter.IsFreqInRange(freqHz))
					return new FreqRange(_endianness, filter.UnitMeasure) { Min = filter.Min, Max = filter.Max };
			}
			return null;
		}

		internal FreqRange GetUpperSawFilter(int freqHz)
		{
			// Picks the last filter in list order whose Max is below freqHz minus the margin. For
			// example, freqHz 600000000 with margin 10000000 gives 590000000, so Max values
			// 550000000, 580000000 and 620000000 yield the 580000000 filter. Returns null if none
			// qualifies.
			return Config.SawFilters.LastOrDefault(x => x.Max < (freqHz - Config.TxVsRxTuningMargingHz));
		}

		public bool CanFreqBeTuned(int freqHz)
		{
			// The limit applies only while the transmitter is on air and the receiver power reads
			// on. In that case freqHz must be below the upper limit Proc derives from the
			// transmitter frequency.
			if (_proc.Transmitter.Status.IsOnAir)
			{
				if (((IntParameter)Parameters[(int)Proc.RxPgn.RxRx_Power]).GetBoolValue())
				{
					return freqHz < _proc.GetReceiverUpperTunableFreq(_proc.Transmitter.TunedFreq.FreqHz);
				}
				else
					return true; //rx is OFF
			}
			return true;
		}
		#endregion
	}
}
