/*
 * Talks to a device with two RF transmitters over NETv2 or NETv2.1, sending commands through the
 * sender picked in the Sender setter and decoding replies into the nested payload classes and the
 * other status objects. Every received message enters HandleRxMsg, which offers it first to the
 * transmitter at the message's source address, then to DecodeRxMsg, then to the base processor,
 * and raises a data-changed event unless the decoder turns it off. The ID reply, handled by the
 * base, triggers VerifyModel, which builds the per-model config, channel memory manager, firmware
 * upgrader, alarm list and sensor lists. Several handlers use those objects, so the ID reply has
 * to be handled before them. ExecBrowse queues the read sequence for each browsing mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norberio.Common;
using Norberio.Common.Data;
using Norberio.Common.Exceptions;
using SeldeVo.MTK952.Mode;
using Norberio.Physical;
using static Norberio.Physical.ConnectionData;
using Norberio.Protocol;
using Norberio.Transport;
using Norberio.RemoteControl;
using SeldeVo.MTK952.Preset;
using Param = SeldeVo.MTK952.Mode.Param;
using static Norberio.Physical.CommMgr;
using static Norberio.Protocol.NETv2Msg;
using System.Threading;

namespace SeldeVo.MTK952
{
	using Log = Norberio.Common.Log;

	/// <summary>
	/// Channel memory calls are passed to _chMemWrManager, firmware updates to _upgrader and alarm
	/// lookups to AlarmsCollection. VerifyModel creates each of them the first time it runs, so
	/// these members need an ID reply to have been handled.
	/// </summary>
	public class FSProc: Processor, IChMemMgr, IChMemProcessor, IFwUpdateDevice, IMsgDescription , IRecognizable, IAlarmGetter
	{

		/// <summary>
		/// Holds the alarm codes of the model, keyed by code. InitializeDeviceAlarms fills it once
		/// and GetAlarmDescription reads it.
		/// </summary>
		private AlarmsCollection AlarmsCollection;

		#region AdditionalData

		/// <summary>
		/// Each value is both an index into _transmiters and the address the constructor hands to
		/// the base processor, so TX0 is the device-level address as well. Count (2) bounds every
		/// loop over the transmitters.
		/// </summary>
		public enum TX
		{
			TX0 = 0,
			TX1,
			Count,
			NULL = 0xFF
		}

		/// <summary>
		/// Holds one reading per sensor of the model. The model enums list the sensors in the same
		/// order as the constructor adds them, so an enum value can index Values.
		/// </summary>
		public class Temperature : ISetFromPayload
		{
			public enum MTK952Temp :int
			{
				RfAmplifier = 0,
				RfGenerator,
				Micro,
				PwrSupply,
				TX1_2WPwrAmp,
				TX1_2WSupply,
				TX2_2WPwrAmp,
				TX2_2WSupply
			}

			public enum MTK982Temp :int
			{
				OutAmplifier = 0,
				Dds,
                Micro,
                PwrSupply
            }

			public class TempData
			{
				public sbyte Value { get; internal set; }
				public string Name { get; private set; }
				/// <summary>
				/// Value starts at INVALID_TEMP, which marks a sensor that no payload has reported
				/// yet.
				/// </summary>
				public TempData(string name)
				{
					Value = INVALID_TEMP;
					Name = name;
				}
			}
			public List<TempData> Values {get; private set;}
			public sbyte MaxTemperature { get; private set; }
			internal const int PAYLOAD_SIZE = 8;

			public const sbyte INVALID_TEMP = sbyte.MinValue;

			/// <summary>
			/// The 952 models get four sensors, or eight when the 2W board is present, and the
			/// eight match PAYLOAD_SIZE. MTK982 gets four. Any other model leaves Values empty, so
			/// SetFromPayload then writes nothing and MaxTemperature stays INVALID_TEMP.
			/// </summary>
			public Temperature(WDevice.Device device, bool is2WBoardSupported)
			{
				Values = new List<TempData>();
				switch (device)
				{
					case WDevice.Device.MTK952:
					case WDevice.Device.MTK952_PLUS:
						Values.Add(new TempData("RF amplifier"));
						Values.Add(new TempData("RF generator"));
						Values.Add(new TempData("Micro"));
						Values.Add(new TempData("Power supply"));
						if (is2WBoardSupported)
						{
							Values.Add(new TempData("TX1: pwr amp"));
							Values.Add(new TempData("TX1: supply"));
							Values.Add(new TempData("TX2: pwr amp"));
							Values.Add(new TempData("TX2: supply"));
						}
						break;

					case WDevice.Device.MTK982:
						Values.Add(new TempData("Out amplifier"));
						Values.Add(new TempData("DDS"));
						Values.Add(new TempData("Micro"));
						Values.Add(new TempData("Power supply"));
						break;
				}
			}
		
			/// <summary>
			/// Each byte is one signed reading in list order. A byte of 0xF6 becomes -10.
			/// MaxTemperature is the largest reading and starts at INVALID_TEMP, so a payload of
			/// 30, 45, 0xF6, 28 gives a maximum of 45.
			/// </summary>
			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
					throw new MsgPayloadSizeException("Temperature: null payload data.");
				// There must be at least one byte per sensor after index. Any bytes beyond
				// Values.Count are ignored.
				if (data.Length - index < Values.Count)
					throw new MsgPayloadSizeException("Temperature: invalid payload data length.");
				sbyte max = INVALID_TEMP;
				for (int i = 0; i < Math.Min(data.Length, Values.Count); i++)
				{
					Values[i].Value = (sbyte)data[index + i];
					if (Values[i].Value > max)
						max = Values[i].Value;
				}
				MaxTemperature = max;
			}
		}

		/// <summary>
		/// Holds the two internal generator frequencies, one for each audio side, each as an
		/// unsigned 16-bit value.
		/// </summary>
		public class InternalGeneration : DeviceData, ISetFromPayload
		{
			public int FreqHzLeft { get; private set; }
			public int FreqHzRight { get; private set; }

			internal const int PAYLOAD_SIZE = 4;

			public InternalGeneration(WDevice.Endianness endianness): base(endianness)
			{
			}

			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
					throw new MsgPayloadSizeException("InternalGeneration: null payload data.");
				// The whole array must be exactly four bytes, no matter what index is passed.
				// Callers here pass index 0.
				if (data.Length != PAYLOAD_SIZE)
					throw new MsgPayloadSizeException("InternalGeneration: invalid payload data length.");
				// Array.Reverse swaps the bytes in the caller's own buffer, so decoding the same
				// array a second time would read the original order again.
				if (WDevice.NeedArrayReverse(_endianness))
				{
					Array.Reverse(data, index + 0, sizeof(Int16));
					Array.Reverse(data, index + 2, sizeof(Int16));
				}

				// With the bytes in host order, big-endian input 03 E8 gives FreqHzLeft = 1000.
				FreqHzLeft = (int)BitConverter.ToUInt16(data, index);
				FreqHzRight = (int)BitConverter.ToUInt16(data, index + 2);
			}
		}
		/// <summary>
		/// Holds the monitored supply voltages of the model, one entry per rail, in the order of
		/// the enum that matches the model.
		/// </summary>
		public class Voltages : DeviceData, ISetFromPayload
		{
			public List<VoltData> Values { get; private set; }
			public enum MTK952Volt: int
			{
				NegAudio = 0,
				PosAudio,
				RfConv,
				RfAmpli,
				MicroP5,
				MicroP3_3,
				MainRaw,
				PllTune
			}
			public enum MTK982Volt : int
			{
				Volt_1v3Dsp = 0,
				Volt_1v8Rf,
				Volt_3v3Digital,
				Volt_5vDigital,
				Volt_5vAnalog,
				Volt_MainAnalog,
				Volt_MainRaw,
				Volt_m5vAnalog,
				Volt_ExtDc
			}

			public class VoltData
			{
				public double Value { get; internal set; }
				public string Name { get; private set; }
				public VoltData(string name)
				{
					Value = 0.0;
					Name = name;
				}
			}

			internal const int PAYLOAD_SIZE = 2 * 8;

			/// <summary>
			/// For the 952 models the fourth entry is labelled by hardware revision: revision 4 or
			/// later gets the +8v label, older boards the +3v3 label. MTK982 has nine rails. Any
			/// other model leaves Values empty.
			/// </summary>
			public Voltages(WDevice.Device device, int hwRev, WDevice.Endianness endianness)  : base(endianness)
			{
				Values = new List<VoltData>();
				switch (device)
				{
					case  WDevice.Device.MTK952:
					case WDevice.Device.MTK952_PLUS:
						Values.Add(new VoltData("Neg Audio (-12v5)"));
						Values.Add(new VoltData("Pos Audio (+12v5)"));
						Values.Add(new VoltData("RF conv. (+5v)"));
						if (hwRev >= 4)
							Values.Add(new VoltData("RF amplif. (+8v)"));
						else
							Values.Add(new VoltData("RF amplif. (+3v3)"));
						Values.Add(new VoltData("MicroP. (+5v)"));
						Values.Add(new VoltData("MicroP. (+3v3)"));
						Values.Add(new VoltData("Main RAW (+12v)"));
						Values.Add(new VoltData("PLL tune (+22v)"));
						break;

					case WDevice.Device.MTK982:
						Values.Add(new VoltData("+1V3 DSP"));
						Values.Add(new VoltData("+1V8 RF"));
						Values.Add(new VoltData("+3V3 Digital"));
						Values.Add(new VoltData("+5V0 Digital"));
						Values.Add(new VoltData("+5V0 Analog"));
						Values.Add(new VoltData("Main Analog"));
						Values.Add(new VoltData("Main RAW"));
						Values.Add(new VoltData("-5V0 Analog"));
						Values.Add(new VoltData("External DC"));
						break;
				}
				
			}

			/// <summary>
			/// Each entry is a signed 16-bit value divided by 1000, so a raw 12500 becomes 12.5 and
			/// a raw -12500 becomes -12.5. The loop stops at whichever is smaller, the number of
			/// 16-bit words in the array or the number of rails.
			/// </summary>
			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
					throw new MsgPayloadSizeException("InternalGeneration: null payload data.");
				if (data.Length - index < Values.Count)
					throw new MsgPayloadSizeException("InternalGeneration: invalid payload data length.");
				for (int i = 0; i < Math.Min(data.Length/sizeof(Int16), Values.Count); i++)
				{
					Values[i].Value = (double)ExtractInt16(data, ref index) / 1000;
				}
			}
		}

		/// <summary>
		/// Holds the power-limit profile (TAB_SIZE is 1, so one table). Each profile is a name plus
		/// frequency/power records that fill in as data replies arrive, and the class also keeps
		/// the STA state and identifier.
		/// </summary>
		public class PwrLimit : DeviceData, ISetFromPayload
		{
			public class Profile
			{
				public class Data
				{
					public int FreqHz { get; internal set; }
					public int Power { get; internal set; }
					public bool IsLimited { get; internal set; }
					public Data()	{}
				}

				public string Name { get; internal set; }
				public List<Data> Values { get; internal set; }
				internal Profile() { Values = new List<Data>(); }
			}

			public List<Profile> Profiles { get; private set; }
			public int LastTabIndexUpdated { get; private set; }
			public int LastRecordIndexUpdated { get; private set; }
			public bool IsStaActive { get; private set; }
			public string StaId { get; private set; }

			public const int TAB_SIZE = 1;
			/// <summary>
			/// This is an instance field, not a constant. CheckVersionCapabilities sets it to 8, 32
			/// or 48 by model and firmware, and ReadPowerProfiles requests that many records.
			/// </summary>
			public int RECORD_NUM = 8;
			public const int NAME_SIZE = 12;
			public const int PAYLOAD_SIZE_SELECT = (2*sizeof(byte));
			/// <summary>
			/// 14 bytes: subcommand, table index and a 12-character name.
			/// </summary>
			public const int PAYLOAD_SIZE_NAME = PAYLOAD_SIZE_SELECT + NAME_SIZE;
			/// <summary>
			/// 9 bytes: subcommand, table, record, an Int32 frequency in Hz and a UInt16 power
			/// word.
			/// </summary>
			public const int PAYLOAD_SIZE_DATA = ((3*sizeof(byte)) + sizeof(int)+ sizeof (ushort));
			private const int STA_ID_SIZE = 32;

			public PwrLimit(WDevice.Endianness endiannes) : base(endiannes)
			{
				Profiles = new List<Profile>();
				for (int i = 0; i < TAB_SIZE; i++)
				{
					Profiles.Add(new Profile());
				}
			}
			/// <summary>
			/// The subcommand is read from data[0] whatever index is. Callers here put the
			/// subcommand there and pass index 1, so the fields start at byte 1.
			/// </summary>
			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
					throw new MsgPayloadSizeException("PwrLimit: null payload data.");
				byte cmd = data[0];
				switch (cmd)
				{
					case 0x01:
						if (data.Length != PAYLOAD_SIZE_NAME)
							throw new MsgPayloadSizeException("PwrLimit: invalid payload data length.");
						// A table index at or above TAB_SIZE is rejected. With TAB_SIZE 1, only
						// table 0 is accepted.
						int tab = data[index];
						if (tab >= TAB_SIZE)
							throw new Exception("PwrLimit: invalid index.");
						string name = "";
						for (int i = 0; i < NAME_SIZE; i++)
						{
							// Each name byte is turned into one char, and Trim then drops leading
							// and trailing white space.
							name += ((char)data[index + 1 +i]).ToString();
						}
						Profiles[tab].Name = name.Trim();
						LastTabIndexUpdated = tab;
						break;
					case 0x02:
						if (data.Length != PAYLOAD_SIZE_DATA)
							throw new MsgPayloadSizeException("PwrLimit: invalid payload data length.");
						tab = data[index];
						if (tab >= TAB_SIZE)
							throw new Exception("PwrLimit: invalid index.");
						int record = data[index + 1];
						// The frequency (bytes index+2..index+5) and power (index+6..index+7)
						// fields are swapped in place in the caller's buffer.
						if (WDevice.NeedArrayReverse(_endianness))
						{	
							Array.Reverse(data, index + 2, sizeof(int));
							Array.Reverse(data, index + 6, sizeof(ushort));
						}
						// Only one entry is appended, so records have to arrive in order from 0.
						// With two records stored, record 2 is appended, record 1 overwrites the
						// existing one, and record 3 makes the list indexer throw.
						// ReadPowerProfiles requests records in ascending order.
						if (record >= Profiles[tab].Values.Count)
							Profiles[tab].Values.Add(new Profile.Data());
						Profiles[tab].Values[record].FreqHz = BitConverter.ToInt32(data, index + 2);
						ushort pwr = BitConverter.ToUInt16(data, index + 6);
						// The low 14 bits hold the power and bit 15 the limited flag. A word of
						// 0x8064 gives Power 100 and IsLimited true. Bit 14 is ignored.
						Profiles[tab].Values[record].Power = (pwr & 0x3FFF);
						Profiles[tab].Values[record].IsLimited = ((pwr & 0x8000) != 0);
						LastTabIndexUpdated = tab;
						LastRecordIndexUpdated = record;
						break;
					case 0x03: // STA
						// The STA reply is a boolean followed by a fixed 32-byte identifier
						// string.
						IsStaActive = ExtractBool(data, ref index);
						StaId = ExtractString(data, ref index, STA_ID_SIZE);
						break;
					default:
						break;
				}
			}

			/// <summary>
			/// Walks the records of table 0 as consecutive bands. Each band starts one PLL step
			/// above the end of the previous one, the first starts at the device minimum, and each
			/// band's upper edge is included. For example, with minimum 470 MHz, step 25 kHz and
			/// records (500 MHz, power 50), (600 MHz, power 0): 480 MHz returns true, and 550 MHz
			/// lands in 500.025–600 MHz and returns false. A frequency past the last band, or past
			/// a zero-frequency record that ends the table, also returns false.
			/// </summary>
			internal bool IsFrequencyAllowed(int freqHz, int minDeviceFreqHz, int pllStepHz)
			{
				int startFreq = minDeviceFreqHz;
				if (Profiles.Count > 0)
				{
					foreach (PwrLimit.Profile.Data data in Profiles[0].Values)
					{
						if (data.FreqHz == 0)
							break;
						int endFreq = data.FreqHz;
						if (freqHz >= startFreq && freqHz <= endFreq)
						{
							return data.Power > 0;
						}
						startFreq = endFreq + pllStepHz;
					}
				}
				return false;
			}
		}

		public enum EqType : byte
		{
			Off = 0,
			Bell,
			LowShelf,
			HighShelf,
			LoPass,
			HiPass
		}

		/// <summary>
		/// Decodes two flag bytes. The first holds the pending and lock or supply flags, and the
		/// second holds the service-mode flags.
		/// </summary>
		public class MainStatus : ISetFromPayload
		{
			public bool EventsPending { get; private set; }
			public bool ErrorsPending { get; private set; }
			public bool BootFailed { get; private set; }
			public bool Locked { get; private set; }
			public bool Pll969Locked { get; private set; }
			public bool LedClipOn { get; private set; }
			public bool AC { get; private set; }
			public bool DC { get; private set; }
			public bool ServiceModeEnabled { get; private set; }
			public bool ServiceModeActivated { get; private set; }

			internal const int PAYLOAD_SIZE = 2 * sizeof(byte);

			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
					throw new MsgPayloadSizeException("MainStatus: null payload data.");
				if (data.Length - index < PAYLOAD_SIZE)
					throw new MsgPayloadSizeException("MainStatus: invalid payload data length.");
				// Each property is one bit of the first byte. A byte of 0x09 sets EventsPending
				// and Locked and clears the other six.
				EventsPending = (data[index + 0] & 0x01) == 0x01;
				ErrorsPending = (data[index + 0] & 0x02) == 0x02;
				BootFailed = (data[index + 0] & 0x04) == 0x04;
				Locked = (data[index + 0] & 0x08) == 0x08;
				Pll969Locked = (data[index + 0] & 0x10) == 0x10;
				LedClipOn = (data[index + 0] & 0x20) == 0x20;
				AC = (data[index + 0] & 0x40) == 0x40;
				DC = (data[index + 0] & 0x80) == 0x80;
				ServiceModeEnabled = (data[index + 1] & 0x01) != 0;
				ServiceModeActivated = (data[index + 1] & 0x02) != 0;
			}
		}

		/// <summary>
		/// Holds the power table as up to TAB_SIZE (16) unsigned 16-bit entries. The list ends at
		/// the first zero entry.
		/// </summary>
		public class Pwr : DeviceData, ISetFromPayload
		{
			public List<int> Values;

			public const int TAB_SIZE = 16;
			public const int PAYLOAD_SIZE = TAB_SIZE * sizeof(ushort);

			public Pwr(WDevice.Endianness endiannes) : base(endiannes)
			{
				Values = new List<int>();
			}
			
			public void SetFromPayload(byte[] data, int index)
			{
				if (data == null)
					throw new MsgPayloadSizeException("Pwr: null payload data.");
				if (data.Length < PAYLOAD_SIZE)
					throw new MsgPayloadSizeException("Pwr: invalid payload data length.");
				// The list is rebuilt on every payload. The loop stops at the first zero word, so
				// the entries 300, 200, 0, 100 leave [300, 200]. Each word is swapped in place in
				// the caller's buffer before it is read.
				Values.Clear();
				for (int i = 0; i < TAB_SIZE; i++)
				{
					if (WDevice.NeedArrayReverse(_endianness))
					{	
						Array.Reverse(data, index, sizeof(ushort));
					}
					ushort val = BitConverter.ToUInt16(data, index);
					if (val <= 0)
						break;
					Values.Add((int)val);
					index += sizeof(ushort);
				}
			}
		}
		#endregion

		/// <summary>
		/// Null until the first ID reply. InitializeConfig then creates the config type that
		/// matches the model.
		/// </summary>
		public Config DeviceConfig  { get; private set; }

		public  Temperature DeviceTemp { get; private set; }
		public InternalGeneration IntGen { get; private set; }
		public Voltages VoltMonitor { get; private set; }
		public PwrLimit PowerLimit { get; private set; }
		public AutoStatus AutoStatus { get; private set; }

		public MainStatus Status { get; private set; }
		public Errors Errors { get; private set; }
		public Events Events { get; private set; }
		public Mode.Modes Modes { get; private set; }
		public EnabledNR EnabledNR { get; private set; }
		public bool IsPanelLocked { get; private set; }
		public Pwr PwrTable { get; private set; }

		public bool NewMenuSettingsSupported { get; private set; }
		public Receivers Receivers { get; private set; }  
		public MenuType MenuType { get; private set; }
		public PowerProfileInfo PowerProfileInfo { get; private set; }

        /// <summary>
        /// Filled by the ACT_CODE temporary-token reply.
        /// </summary>
        internal U32Data TemporaryToken { get; private set; }

		public UserFrequencyStep UserFrequencyStep { get; private set; }
		/// <summary>
		/// True only when a UserFrequencyStep exists, which InitializeConfig creates only for
		/// MTK982, and the product firmware is one it lists as supported.
		/// </summary>
		public bool IsUserFrequencyStepSupported
		{
			get {
				return UserFrequencyStep != null && UserFrequencyStep.IsSupportedByFw(_device.ProductVer);
            }
        }

        #region private properties
        /// <summary>
        /// One RfTx per TX value, stored at the index equal to its address. The constructor fills
        /// the list and it never changes size.
        /// </summary>
        private List<RfTx> _transmiters;
		private Version _verApp;
		private Version _verDsp;
		/// <summary>
		/// Set at the end of the first VerifyModel. Until then, HandleRxMsg drops non-ID messages
		/// that come through a slave manager, and VerifyModel adds the flash ranges only while it
		/// is still false.
		/// </summary>
		private bool _idModelVerified;
		private ChMemMgr _chMemWrManager;
		private FwUpgrader _upgrader;
		#endregion

		#region public properties
		public Version AppVersion {
			get
			{
				return _verApp;
			}
		}
		public Version DspVersion
		{
			get
			{
				return _verDsp;
			}
		}
		internal List<RfTx> Transmitters
		{
			get
			{
				return _transmiters;
			}
		}
		public bool IsExternalAttenutationSupported { get; private set; }
		public bool Is2WBoardSupported { get; private set; }
		public Preset.PresetMgr PresetMgr;
		/// <summary>
		/// Counts preset validity replies still expected during a browse. SendCmd_ReadPresetIsValid
		/// raises it and OnPreset_ValidRead lowers it.
		/// </summary>
		private int _presetRdIndex;
		/// <summary>
		/// Raised only for presets read as valid; see OnPreset_ReadComplete.
		/// </summary>
		public event PresetReadEventHandler PresetReadComplete;
		#endregion

		/// <summary>
		/// The device answers at address 0 and its two transmitters at addresses 0 and 1, big
		/// endian. The model stays as the device has it until the ID reply names it.
		/// </summary>
		public FSProc(WDevice device)
			: base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { (byte)TX.TX0, (byte)TX.TX1 }, new List<DeviceMemory>(),
				  WDevice.Endianness.Big, device.DeviceModel, new List<WDevice.Device> { WDevice.Device.MTK952, WDevice.Device.MTK952_PLUS, WDevice.Device.MTK982 })
		{
			// Modes is built around EnabledNR, and PresetMgr around Modes, so these lines must
			// keep their order. Mode presets are not subscribed here; the MODE_ENUM handler does
			// that.
			AlarmsCollection = new AlarmsCollection();
			Status = new MainStatus();
			Errors = new Errors();
			Events = new Events();
			EnabledNR = new EnabledNR();
			Modes = new Mode.Modes(_endianness, EnabledNR);
			PwrTable = new Pwr(_endianness);
			Receivers = new Receivers(_endianness);
			PowerProfileInfo = new PowerProfileInfo(_endianness);
			TemporaryToken = new U32Data(_endianness);
			IntGen = new InternalGeneration(_endianness);
			PowerLimit = new PwrLimit(_endianness);
			AutoStatus = new AutoStatus(_endianness);

			PresetMgr = new Preset.PresetMgr(_endianness, Modes);
			foreach (Preset.Preset preset in PresetMgr.DefaultPrs.Concat(PresetMgr.UserPrs))
			{
				preset.ValidRead += OnPreset_ValidRead;
				preset.PresetRead += OnPreset_ReadComplete;
			}

			_transmiters = new List<RfTx>();
			for (int tx = 0; tx < (int)TX.Count; tx++)
			{
				// Each transmitter gets its own base address from _ad and shares the device's
				// Modes object. Its tuned-channel event drives the channel reads in
				// OnTx_TunedChannelChanged.
				RfTx rfTx = new RfTx(tx, (MTK952)device, _ad[tx]) { Modes = Modes };
				rfTx.TunedChannelParameterChanged += OnTx_TunedChannelChanged;
				_transmiters.Add(rfTx);
			}
		}

		/// <summary>
		/// Returns 0 when nothing matches. In service mode the frequency is ignored and the power
		/// table is used. Otherwise the power comes from the power-limit bands.
		/// </summary>
		public int GetMaxPowerOnFreq(int freqHz)
		{
			int power = 0;
			if (Status.ServiceModeActivated)
			{
				// The scan runs from the last entry down and keeps overwriting power, so it ends
				// with the lowest-index positive entry: [300, 200] gives 300.
				for (int i = PwrTable.Values.Count - 1; i >= 0; i--)
				{
					if (PwrTable.Values[i] > 0)
						power = PwrTable.Values[i];
				}
			}
			else
			{
				// The bands are the same as in PwrLimit.IsFrequencyAllowed, except that here the
				// upper edge is excluded and a zero-frequency record does not end the scan. With
				// minimum 470 MHz and a first record of (500 MHz, 50), 480 MHz returns 50. A
				// frequency outside the configured minimum–maximum range returns 0.
				int minFreq = (int)DeviceConfig.MinFreqMHz * 1000000;
				for (int i = 0; i < PowerLimit.Profiles[0].Values.Count; i++)
				{
					if (freqHz < (int)DeviceConfig.MinFreqMHz * 1000000 || freqHz > (int)DeviceConfig.MaxFreqMHz * 1000000)
						break;
					int maxFreq = PowerLimit.Profiles[0].Values[i].FreqHz;
					if (freqHz >= minFreq && freqHz < maxFreq)
					{
						power = PowerLimit.Profiles[0].Values[i].Power;
						break;
					}
					minFreq = maxFreq + (int)DeviceConfig.PllStepHz;
				}
			}
			return power;
		}
		
		/// <summary>
		/// Runs after every ID reply the base accepts. The managers are created only once, but the
		/// temperature and voltage lists are rebuilt each time from the current model, option and
		/// hardware revision.
		/// </summary>
		private void VerifyModel()
		{
			InitializeConfig();
			if (!_idModelVerified)
			{
				switch (_device.DeviceModel)
				{
					case WDevice.Device.MTK952_PLUS:
					case WDevice.Device.MTK982:
						{
							// This step appends to _memories, so it runs only on the first
							// verification to avoid adding the same regions twice.
							UpdateDeviceFlashRange();
						}
						break;
				}
			}

			SetExternalAttenuationSupport();
			InitializeChMemMgr();
			InitializeFwUpgrader();
			InitializeDeviceAlarms();
			InitializePowerProfileTableSize();
			switch (_device.DeviceModel)
			{
				case WDevice.Device.MTK952:
				case WDevice.Device.MTK952_PLUS:
					// Only an option letter of 'W' in the device ID enables the extra 2W-board
					// temperature sensors.
					Is2WBoardSupported = _device.DeviceID.Option == 'W';
					break;
				default:
					Is2WBoardSupported = false;
					break;
			}
			// This must come after Is2WBoardSupported is set, because the sensor count depends on
			// it.
			DeviceTemp = new Temperature(_device.DeviceModel, Is2WBoardSupported);
			VoltMonitor= new Voltages(_device.DeviceModel, base.DeviceData.ID.HWRev, _endianness);
			_idModelVerified = true;
		}

		/// <summary>
		/// Creates the config once. MTK982 also gets the user frequency step object with the lowest
		/// firmware that supports it.
		/// </summary>
		private void InitializeConfig()
		{
			if (DeviceConfig == null)
			{
				switch (_device.DeviceModel)
				{
					case WDevice.Device.MTK952:
					case WDevice.Device.MTK952_PLUS:
						DeviceConfig = new MTK952Config(_endianness);
						break;
					case WDevice.Device.MTK982:
						DeviceConfig = new MTK982Config(_endianness);
						// Until this runs, UserFrequencyStep stays null on the 952 models, and
						// IsUserFrequencyStepSupported is false there.
						UserFrequencyStep = new UserFrequencyStep(_endianness);
						UserFrequencyStep.AddSupportedFw(Version.CreateFromString("v2.4.0-rc1"), null);
						break;
				}
			}
		}

		/// <summary>
		/// Adds sixteen flash regions, with base addresses 0x10000 apart, to the memory map handed
		/// to the base. It appends every time it is called.
		/// </summary>
		private void UpdateDeviceFlashRange()
		{
			switch (_device.DeviceModel)
			{
				case WDevice.Device.MTK952_PLUS:
				case WDevice.Device.MTK982:
					{
						_memories.Add(new DeviceMemory(0xE88000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xE98000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xEA8000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xEB8000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xEC8000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xED8000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xEE8000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xEF8000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF08000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF18000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF28000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF38000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF48000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF58000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF68000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
						_memories.Add(new DeviceMemory(0xF78000, 0x4000, WDevice.MemType.Flash, 0x1000, true));
					}
					break;
			}
		}

		/// <summary>
		/// Created once. The 952 models use the NETv2 upgrader. MTK982 uses the NETv2.1 upgrader,
		/// which needs a boot step and uses the buffer and packet sizes given here.
		/// </summary>
		private void InitializeFwUpgrader()
		{
			if(_upgrader == null)
			{
				switch(_device.DeviceModel)
				{
					case WDevice.Device.MTK952:
					case WDevice.Device.MTK952_PLUS:
						{
							_upgrader = new Netv2FwUpgrader(this);
						}
						break;
					case WDevice.Device.MTK982:
						{
							_upgrader = new Netv21FwUpgrader(this) {
								IsBootRequired = true,
								RxBufferSize = 2048,
								MaxPacketLen = 1024,
								WritePacketPaddingSize = 32
							};
						}
						break;
				}
			}
		}

		/// <summary>
		/// Filled only while the collection is empty. MTK952_PLUS gets one code and MTK982 gets
		/// six, while MTK952 gets none, so every lookup on that model falls through to the log in
		/// GetAlarmDescription.
		/// </summary>
		private void InitializeDeviceAlarms()
		{
			if (AlarmsCollection.Count == 0)
			{ 
				switch (_device.DeviceModel)
				{
					case WDevice.Device.MTK952_PLUS:
						{ 
							AlarmsCollection.Add(196, new Alarm() { Code = 196, Description = "External combiner not connected" });
							break;
						}
					case WDevice.Device.MTK982:
						{
							AlarmsCollection.Add(192, new Alarm() { Code = 192, Description = "Board 400 configuration memory not valid" });
							AlarmsCollection.Add(193, new Alarm() { Code = 193, Description = "Board 400 configuration memory copy #1 not valid" });
							AlarmsCollection.Add(194, new Alarm() { Code = 194, Description = "Board 400 configuration memory copy #2 not valid" });
							AlarmsCollection.Add(195, new Alarm() { Code = 195, Description = "Board 400 initialization failed" });
							AlarmsCollection.Add(196, new Alarm() { Code = 196, Description = "External combiner not connected" });
							AlarmsCollection.Add(197, new Alarm() { Code = 197, Description = "Invalid RF power table" });
							break;
						}
				}
			}
		}

		private void InitializePowerProfileTableSize()
		{
		}

		/// <summary>
		/// On the 952 models, external attenuation depends on hardware revision 4 or later. MTK982
		/// always has it.
		/// </summary>
		private void SetExternalAttenuationSupport()
		{
			switch (_device.DeviceModel)
			{
				case WDevice.Device.MTK952:
				case WDevice.Device.MTK952_PLUS:
					IsExternalAttenutationSupported = _device.DeviceID.HWRev >= 4;
					break;
				case WDevice.Device.MTK982:
					IsExternalAttenutationSupported = true;
					break;
				default:
					IsExternalAttenutationSupported = false;
					break;
			}
		}

		/// <summary>
		/// Created once, with SyncGroup (100) as its sync group. The config-reply handlers later
		/// give it its validation data.
		/// </summary>
		private void InitializeChMemMgr()
		{
			if (_chMemWrManager == null)
			{
				_chMemWrManager = new ChMemMgr(this, 40, 60, 250, _endianness, false, SyncGroup, 101, 2);
                _chMemWrManager.ChMem.HasSyncGroup = true;
                // Channels are read one by one on every model: there is no multi-channel read.
                _chMemWrManager.ChMemReadMode = ChMemReadMode.SingleCh;
            }
		}

		/// <summary>
		/// Returns true only when one of the decoders handled the message. Handled or not, a
		/// message that gets past the slave-manager filter is passed on to the remote server when
		/// the parent is remotable.
		/// </summary>
		public override bool HandleRxMsg(Msg msg)
		{
			bool res = false;
			NetMsg appMsg = msg as NetMsg;

			// Over a slave manager, nothing but the ID reply is accepted until the model is
			// verified. Other messages are logged to the console and dropped with false, without
			// reporting an error or forwarding them.
			if (_device.IsConnectedThroughSlaveManager && !_idModelVerified)
			{
				NETv2Msg v2Msg = appMsg as NETv2Msg;
				if (v2Msg != null)
                {
					if (v2Msg.Command != NETv2Msg.Cmd.ID)
					{
						Console.WriteLine($"Skipped msg {v2Msg.Command}");
						return false;
					}
				}
				else
				{
					NETv21Msg v21Msg = appMsg as NETv21Msg;
					if (v21Msg != null)
                    {
						if(v21Msg.Header.Group != (int)NETv21Msg.Group.System || v21Msg.Header.Command != (int)NETv21Msg.Command.System_Id)
						{
							string data = (v21Msg.PayloadSize > 0) ? v21Msg.Payload[0].ToString("X2") : "";
							Console.WriteLine($"Skipped msg {(NETv21Msg.Group)v21Msg.Header.Group}.{(NETv21Msg.Command)v21Msg.Header.Command} - {data}");
							return false;
						}
					}
				}
			}
				
			if (IsMsgForMe(appMsg.Source))
			{
				// An OK reply is decoded. Any other response code is reported with ParseError.NONE
				// and is not decoded.
				if (appMsg.ResponseCode == NetMsg.RespCode.OK)
				{
					try
					{
						NETv2Msg v2Msg = appMsg as NETv2Msg;
						if (v2Msg != null)
						{
							res = HandleRxMsg(v2Msg);
						}
						else
						{
							NETv21Msg v21Msg = appMsg as NETv21Msg;
							if (v21Msg != null)
							{
								res = HandleRxMsg(v21Msg);
							}
						}

						// A decoded reply that no handler claimed is reported as UNHANDLED_CMD.
						// Payload-size errors and other exceptions are logged and reported with
						// their own error codes instead of reaching the caller.
						if (!res)
							OnErrorResponse(appMsg, Msg.ParseError.UNHANDLED_CMD, null);

                    }
                    catch (MsgPayloadSizeException e)
					{
						Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
						OnErrorResponse(appMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
					}
					catch (Exception e)
					{
						Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
						OnErrorResponse(appMsg, Msg.ParseError.RAISED_EX, e);
					}
				}
				else
					OnErrorResponse(appMsg, Msg.ParseError.NONE, null);
			}

			if (Parent is IRemotableDevice)
			{
				RemoteServer.Instance.DeviceReceivedData(Parent, msg);
			}
			return res;
		}

		/// <summary>
		/// The transmitter at the source address gets the first chance to handle the reply. If it
		/// does not, this class's decoder tries, and then the base processor. The data-changed
		/// event fires unless DecodeRxMsg cleared raiseEvt, including when a transmitter handled
		/// the message.
		/// </summary>
		private bool HandleRxMsg(NETv2Msg appMsg)
		{
			bool res;
			bool raiseEvt = true;
			try
			{
				// The source address is used directly as the list index, so it has to be 0 or 1.
				res = _transmiters[(int)appMsg.Header.Source].HandleRxMsg(appMsg);
				if (!res)
				{
					raiseEvt = true;
					res = DecodeRxMsg(appMsg, out raiseEvt);
					if (!res)
					{
						res = base.HandleRxMsg(appMsg);
						if (res)
						{
							// Only an ID reply that the base accepted triggers model verification.
							// The managers and lists it builds are needed by the decoders for
							// later replies.
							if (appMsg.Command == NETv2Msg.Cmd.ID)
							{
								VerifyModel();
							}
						}
					}
				}
			}
			catch
			{
				throw;
			}

			if (raiseEvt)
				OnDataChanged((byte)appMsg.Command, (byte)appMsg.SubCommand);

			return res;
		}

		/// <summary>
		/// Works like the NETv2 path, with the ID reply found by group and command. The event
		/// carries the first payload byte, or byte.MaxValue when the payload is empty.
		/// </summary>
		private bool HandleRxMsg(NETv21Msg appMsg)
		{
			bool res;
			bool raiseEvt = true;
			try
			{
				res = _transmiters[(int)appMsg.Header.Source].HandleRxMsg(appMsg);
				if (!res)
				{
					raiseEvt = true;
					res = DecodeRxMsg(appMsg, out raiseEvt);
					if (!res)
					{
						res = base.HandleRxMsg(appMsg);
						if (res)
						{
							if (appMsg.Header.Group == (int)NETv21Msg.Group.System && appMsg.Header.Command  == (int)NETv21Msg.Command.System_Id)
							{
								VerifyModel();
							}
						}
					}
				}
			}
			catch
			{
				throw;
			}

			if (raiseEvt)
				OnDataChanged((NETv21Msg.Group)appMsg.Header.Group, (NETv21Msg.Command)appMsg.Header.Command, appMsg.PayloadSize > 0 ? appMsg.Payload[0] : byte.MaxValue);

			return res;
		}

		/// <summary>
		/// res starts as true, and each unrecognised command or subcommand sets it to false so the
		/// caller falls back to the base processor. raiseEvt is set to false only for channel
		/// memory replies the manager consumed. Callers here pass only OK replies.
		/// </summary>
		private bool DecodeRxMsg(NETv2Msg msg, out bool raiseEvt)
		{
			bool res = false;
			raiseEvt = true;

			res = true;
			if (msg.ResponseCode == NetMsg.RespCode.OK)
			{
				switch (msg.Command)
				{
					case NETv2Msg.Cmd.BOOTVER:
						// The base processor keeps the bootloader version (the browse ends on WHO, read last).
						res = false;
						break;

					case NETv2Msg.Cmd.APPVER:
						// The main, application and DSP versions sit 4 bytes apart at offsets 0, 4
						// and 8. CheckVersionCapabilities runs afterwards because it compares
						// against _verMain, and it also needs the channel memory manager that the
						// ID reply creates.
						_verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MTK952, true);
						_verApp = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MTK952, false);
						_verDsp = Version.CreateFromPayload(false, msg.Payload, 8, WDevice.Device.MTK952, false);
						CheckVersionCapabilities();
						break;

					case NETv2Msg.Cmd.BOOTLOADER:
						NETv2Msg.SubCmd cmd = (NETv2Msg.SubCmd)msg.Payload[0];
						switch (cmd)
						{
							case NETv2Msg.SubCmd.BL_ERASE:
							case NETv2Msg.SubCmd.BL_WRITE:
							case NETv2Msg.SubCmd.BL_READ:
								// Bootloader replies go to the upgrader only while an upgrade is
								// running. Otherwise they fall through to the base.
								if (_upgrader.Running)
									_upgrader.RxMsg(msg);
								else
									res = false;
								break;
							default:
								res = false;
								break;
						}
						break;

					case NETv2Msg.Cmd.CONFIG:
						DeviceConfig.SetFromPayload(msg.Payload, 0);
						// Channel validation gets the configured range in Hz and the PLL step. A
						// MinFreqMHz of 470 becomes 470000000.
						_chMemWrManager.ValidationData = new ChMem.ValidationData(DeviceConfig.MinFreqMHz * 1000000, 
																					DeviceConfig.MaxFreqMHz * 1000000, 
																					(int)DeviceConfig.PllStepHz)
						{
							Ranges = DeviceConfig.Ranges
						};
						break;

					case NETv2Msg.Cmd.MEMCHANNEL:
					case NETv2Msg.Cmd.MEMGROUP:
						// When the channel memory manager consumes the reply, no data-changed
						// event is raised for it.
						raiseEvt = !_chMemWrManager.RxMsg(msg);
						break;

					case NETv2Msg.Cmd.TEMP:
						DeviceTemp.SetFromPayload(msg.Payload, 0);
						break;
					
					case NETv2Msg.Cmd.INT_GEN:
						IntGen.SetFromPayload(msg.Payload, 0);
						break;
					
					case NETv2Msg.Cmd.V_MONITOR:
						VoltMonitor.SetFromPayload(msg.Payload, 0);
						break;

					case NETv2Msg.Cmd.PWR_LIMIT:
						SubCmd sub = (SubCmd)msg.Payload[0];
						switch (sub)
						{
							case SubCmd.PWR_LIMIT_NAME:
							case SubCmd.PWR_LIMIT_DATA:
							case SubCmd.PWR_LIMIT_STA:
								PowerLimit.SetFromPayload(msg.Payload, 1);
								break;
							default:
								res = false;
								break;
						}
						break;

                    case NETv2Msg.Cmd.PRESET:
                        switch ((SubCmd)msg.Payload[0])
                        {
                            case SubCmd.PRESET_MEM:
                                PresetMgr.SetFromPayload(msg.Payload, 1);
                                break;

                            case SubCmd.PRESET_VALID:
                                PresetMgr.SetPresetValidFromPayload(msg.Payload, 1);
                                break;

                            default:
                                res = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.AUTOSTATUS:
						AutoStatus.SetFromPayload(msg.Payload, 0);
						break;

					case NETv2Msg.Cmd.STATUS:
						Status.SetFromPayload(msg.Payload, 0);
						// Pending flags in the status trigger follow-up reads of the device-level
						// errors and events (target 0xFF).
						if (Status.ErrorsPending)
							SendCmd_ReadErrors();
						if (Status.EventsPending)
							SendCmd_ReadEvents();

						// exception for MTK 952 BL model
						if (msg.PayloadSize == MainStatus.PAYLOAD_SIZE + 2 * RfTx.TxStatus.PAYLOAD_SIZE)
						{
							_transmiters[(int)TX.TX0].SetStatus(msg.Payload, (MainStatus.PAYLOAD_SIZE));
							_transmiters[(int)TX.TX1].SetStatus(msg.Payload, (MainStatus.PAYLOAD_SIZE + RfTx.TxStatus.PAYLOAD_SIZE));
						}
						break;

					case NETv2Msg.Cmd.ERRORS:
						if(msg.PayloadSize >= 1)
						{ 
							// The first byte picks the target: 0 is TX0, 1 is TX1 and 0xFF is the
							// device itself. Any other value is ignored, but the reply still
							// counts as handled.
							byte _tx = msg.Payload[0];
							switch (_tx)
							{
								case 0x00:
									_transmiters[(int)TX.TX0].SetErrors(msg.Payload, sizeof(byte));
									break;
								case 0x01:
									_transmiters[(int)TX.TX1].SetErrors(msg.Payload, sizeof(byte));
									break;
								case 0xFF:
									Errors.SetFromPayload(msg.Payload, sizeof(byte));
									break;
							}
						}
						else
							throw new MsgPayloadSizeException("Invalid Errors payload size.");
						break;

					case NETv2Msg.Cmd.EVENTS:
						if (msg.PayloadSize >= 1)
						{
							byte _tx = msg.Payload[0];
							switch (_tx)
							{
								case 0x00:
									_transmiters[(int)TX.TX0].SetEvents(msg.Payload, sizeof(byte));
									break;
								case 0x01:
									_transmiters[(int)TX.TX1].SetEvents(msg.Payload, sizeof(byte));
									break;
								case 0xFF:
									Events.SetFromPayload(msg.Payload, sizeof(byte));
									// A mode-modified event causes the menu type and tune step to
									// be read again through ParModifiedBrowse.
									if(Events.Codes.Contains(Events.Code.MODE_MODIFIED))
										ParModifiedBrowse();
									break;
							}
						}
						else
							throw new MsgPayloadSizeException("Invalid Events payload size.");
						break;


					case NETv2Msg.Cmd.MODE:
						switch ((SubCmd)msg.Payload[0])
						{
							case SubCmd.MODE_MEM:
								// Mode data is decoded from index 0, so the subcommand byte is
								// included. The receiver enum below starts after it.
								Modes.SetFromPayload(msg.Payload, 0);
								break;
							case SubCmd.MODE_ENUM:
								Modes.SetFromPayload(msg.Payload, 0);
								// Only a full (Self) browse goes on to preset validity reads for
								// each loadable mode. Each read also adds to _presetRdIndex while
								// browsing. Removing the handler before adding it keeps exactly
								// one subscription when the enum arrives more than once.
								if (_browseData.Mode == WDevice.BrowsingMode.Self)
								{
									PresetMgr.SetLoadableMode(Modes);
									foreach (Preset.ModePreset p in PresetMgr.ModePrs.Values)
									{
										SendCmd_ReadPresetIsValid(p.Type, (int)p.ModeCode);
										p.ValidRead -= OnPreset_ValidRead;
										p.ValidRead += OnPreset_ValidRead;
									}
								}
								break;
							case SubCmd.MODE_RX_ENUM:
								{
									Receivers.SetFromPayload(msg.Payload, sizeof(byte));
								}
								break;
							default:
								res = false;
								break;
						}

						break;

					case NETv2Msg.Cmd.NRSYSTEM:
						// Only table 0 of the noise reduction system reply is decoded.
						if (msg.Payload[0] == 0x00)
						{
							EnabledNR.SetFromPayload(msg.Payload, sizeof(byte));
						}
						else
							res = false;
						break;

					case NETv2Msg.Cmd.LOCK:
						// The lock reply must be exactly one byte, and any non-zero value means
						// locked.
						if (msg.PayloadSize == sizeof(byte))
						{
							IsPanelLocked = msg.Payload[0] != 0;
						}
						else
							throw new MsgPayloadSizeException("Lock: invalid payload data length.");
						break;

					case NETv2Msg.Cmd.PWR:
						// Only power table 0 is decoded into PwrTable.
						if (msg.Payload[0] == 0)
						{
							PwrTable.SetFromPayload(msg.Payload, sizeof(byte));
						}
						else
							res = false;
						break;

					case NETv2Msg.Cmd.PANEL_CFG:
						if (msg.Payload[0] == (byte)SubCmd.PANEL_CFG_MENU_TYPE)
						{
							// The NETv2 path makes each transmitter browse again after a menu type
							// change. The NETv2.1 Netv2-group path below only stores the menu
							// type.
							MenuType = (MenuType)msg.Payload[1];
							foreach (RfTx tx in _transmiters)
							{
								tx.BrowseOnMenuModeChanged();
							}
						}
						else
							res = false;
						break;
					
					case NETv2Msg.Cmd.RF_SETTINGS:
						switch ((SubCmd)msg.Payload[0])
						{
							case SubCmd.RF_SETTINGS_PWR_PROFILE:
								PowerProfileInfo.SetFromPayload(msg.Payload, sizeof(byte));
								break;

							case SubCmd.RF_SETTINGS_TUNE_STEP_SEL:
								// If the device reports the hardware default selection, the step
								// is chosen to match the configured PLL step. If the selected step
								// still differs from the PLL step, the config is read again, and
								// its reply rebuilds the channel validation data with the new
								// step. This case expects UserFrequencyStep, which only MTK982
								// creates.
								UserFrequencyStep?.SetFromPayload(msg.Payload, sizeof(byte));
								if(UserFrequencyStep.FrequencyStepSelection == FrequencyStep.Step_DefaultHw)
                                {
									UserFrequencyStep.SelectByFreq((int)DeviceConfig.PllStepHz);
                                }

								if (DeviceConfig.PllStepHz != UserFrequencyStep.FrequencyStepHz)
								{
									SendCmd_ReadConfig();
								}
								break;

							default:
								res = false;
								break;
						}						
						break;

                    case NETv2Msg.Cmd.ACT_CODE:
                        switch (((SubCmd)msg.Payload[0]))
                        {
                            // Only the temporary token subcommand is decoded. Other ACT_CODE
                            // subcommands leave res true, so the base does not see them.
                            case SubCmd.ACT_CODE_GET_TEMP_TOKEN:
                                TemporaryToken.SetFromPayload(msg.Payload, 1);
                                break;
                        }
                        break;

                    default:
						res = false;
						break;

				}
			}
			else
				OnErrorResponse(msg, Msg.ParseError.NONE, null);
			
			return res;
		}

		/// <summary>
		/// Dispatches by NETv2.1 group and then by command. An unknown command in any group, or an
		/// unknown group, returns false and also turns off the data-changed event.
		/// </summary>
		private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
		{
			bool res = false;
			raiseEvt = true;

			res = true;
			if (msg.ResponseCode == NetMsg.RespCode.OK)
			{
				NETv21Msg.Group grp = (NETv21Msg.Group)msg.Header.Group;
				switch (grp)
				{
					case NETv21Msg.Group.System:
						{
							NETv21Msg.Command cmd = (NETv21Msg.Command)msg.Header.Command;
							switch (cmd)
							{
								case NETv21Msg.Command.System_AppVer:
									// A missing payload is skipped without an error. The offsets
									// and follow-up match the NETv2 APPVER case.
									if(msg.Payload != null)
									{ 
										_verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MTK952, true);
										_verApp = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MTK952, false);
										_verDsp = Version.CreateFromPayload(false, msg.Payload, 8, WDevice.Device.MTK952, false);
										CheckVersionCapabilities();
									}
									break;
								case NETv21Msg.Command.System_Config:
									DeviceConfig.SetFromPayload(msg.Payload, 0);
									_chMemWrManager.ValidationData = new ChMem.ValidationData(DeviceConfig.MinFreqMHz * 1000000,
																								DeviceConfig.MaxFreqMHz * 1000000,
																								(int)DeviceConfig.PllStepHz)
									{
										Ranges = DeviceConfig.Ranges
									};
                                    // Unlike the NETv2 path, a config reply here also requests
                                    // both transmitters' tuning frequencies again.
                                    _transmiters[(int)TX.TX0].SendCmd_ReadTuneFreq();
                                    _transmiters[(int)TX.TX1].SendCmd_ReadTuneFreq();
                                    break;
								case NETv21Msg.Command.System_Error:
									if (msg.PayloadSize >= 1)
									{
										byte _tx = msg.Payload[0];
										switch (_tx)
										{
											case 0x00:
												_transmiters[(int)TX.TX0].SetErrors(msg.Payload, sizeof(byte));
												break;
											case 0x01:
												_transmiters[(int)TX.TX1].SetErrors(msg.Payload, sizeof(byte));
												break;
											case 0xFF:
												Errors.SetFromPayload(msg.Payload, sizeof(byte));
												break;
										}
									}
									else
										throw new MsgPayloadSizeException("Invalid Errors payload size.");
									break;

								case NETv21Msg.Command.System_Event:
									if (msg.PayloadSize >= 1)
									{
										byte _tx = msg.Payload[0];
										switch (_tx)
										{
											case 0x00:
												_transmiters[(int)TX.TX0].SetEvents(msg.Payload, sizeof(byte));
												break;
											case 0x01:
												_transmiters[(int)TX.TX1].SetEvents(msg.Payload, sizeof(byte));
												break;
											case 0xFF:
												Events.SetFromPayload(msg.Payload, sizeof(byte));
												if (Events.Codes.Contains(Events.Code.MODE_MODIFIED))
													ParModifiedBrowse();
												break;
										}
									}
									else
										throw new MsgPayloadSizeException("Invalid Events payload size.");
									break;

								// The status reply carries the main status followed by the block of
								// each transmitter.
								case NETv21Msg.Command.System_Status:
									Status.SetFromPayload(msg.Payload, 0);
									if (Status.ErrorsPending)
										SendCmd_ReadErrors();
									if (Status.EventsPending)
										SendCmd_ReadEvents();
									_transmiters[(int)TX.TX0].SetStatus(msg.Payload, (MainStatus.PAYLOAD_SIZE));
									_transmiters[(int)TX.TX1].SetStatus(msg.Payload, (MainStatus.PAYLOAD_SIZE + RfTx.TxStatus.PAYLOAD_SIZE));
									break;

								default:
									res = false;
									raiseEvt = false;
									break;
							}
						}
						break;
					case NETv21Msg.Group.ChannelMemory:
						{
							NETv21Msg.Command cmd = (NETv21Msg.Command)msg.Header.Command;
							switch (cmd)
							{
								case NETv21Msg.Command.ChannelMemmory_Gr_Full:
								case NETv21Msg.Command.ChannelMemmory_Ch:
								case NETv21Msg.Command.ChannelMemmory_Gr:
									// Channel memory replies follow the same
									// consumed-means-no-event rule as the NETv2 path.
									raiseEvt = !_chMemWrManager.RxMsg(msg);
									break;
								default:
									res = false;
									raiseEvt = false;
									break;
							}
						}
						break;
					case NETv21Msg.Group.Bootloader:
						{
							NETv21Msg.Command cmd = (NETv21Msg.Command)msg.Header.Command;
							switch (cmd)
							{
								case NETv21Msg.Command.Bootloader_Erase:
								case NETv21Msg.Command.Bootloader_Write:
								case NETv21Msg.Command.Bootloader_Read:
									// As in the NETv2 path, bootloader replies reach the upgrader
									// only while it is running.
									if (_upgrader.Running)
										_upgrader.RxMsg(msg);
									else
										res = false;
									break;
								default:
									res = false;
									raiseEvt = false;
									break;
							}
						}
						break;

					case NETv21Msg.Group.Netv2:
						{
							// Netv2 group commands use the NETv2 command numbers, so they are decoded
							// with the same logic as NETv2.
							NETv2Msg.Cmd cmd = (NETv2Msg.Cmd)msg.Header.Command;
							switch (cmd)
							{
								case NETv2Msg.Cmd.TEMP:
									DeviceTemp.SetFromPayload(msg.Payload, 0);
									break;

								case NETv2Msg.Cmd.INT_GEN:
									IntGen.SetFromPayload(msg.Payload, 0);
									break;

								case NETv2Msg.Cmd.V_MONITOR:
									VoltMonitor.SetFromPayload(msg.Payload, 0);
									break;

								case NETv2Msg.Cmd.PWR_LIMIT:
									SubCmd sub = (SubCmd)msg.Payload[0];
									switch (sub)
									{
										case SubCmd.PWR_LIMIT_NAME:
										case SubCmd.PWR_LIMIT_DATA:
										case SubCmd.PWR_LIMIT_STA:
											PowerLimit.SetFromPayload(msg.Payload, 1);
											break;
										default:
											res = false;
											break;
									}
									break;

                                case NETv2Msg.Cmd.PRESET:
                                    switch ((SubCmd)msg.Payload[0])
                                    {
                                        case SubCmd.PRESET_MEM:
                                            PresetMgr.SetFromPayload(msg.Payload, 1);
                                            break;

                                        case SubCmd.PRESET_VALID:
                                            PresetMgr.SetPresetValidFromPayload(msg.Payload, 1);
                                            break;

                                        default:
                                            res = false;
                                            break;
                                    }
                                    break;

                                case NETv2Msg.Cmd.AUTOSTATUS:
									AutoStatus.SetFromPayload(msg.Payload, 0);
									break;

								case NETv2Msg.Cmd.STATUS:
									Status.SetFromPayload(msg.Payload, 0);
									if (Status.ErrorsPending)
										SendCmd_ReadErrors();
									if (Status.EventsPending)
										SendCmd_ReadEvents();

									// exception for MTK 952 BL model
									if (msg.PayloadSize == MainStatus.PAYLOAD_SIZE + 2 * RfTx.TxStatus.PAYLOAD_SIZE)
									{
										_transmiters[(int)TX.TX0].SetStatus(msg.Payload, (MainStatus.PAYLOAD_SIZE));
										_transmiters[(int)TX.TX1].SetStatus(msg.Payload, (MainStatus.PAYLOAD_SIZE + RfTx.TxStatus.PAYLOAD_SIZE));
									}
									break;

								case NETv2Msg.Cmd.MODE:
									NETv2Msg.SubCmd subCmd = (SubCmd)msg.Payload[0];

									switch (subCmd)
									{
										case SubCmd.MODE_MEM:
											Modes.SetFromPayload(msg.Payload, 0);
											break;

										case SubCmd.MODE_ENUM:
											Modes.SetFromPayload(msg.Payload, 0);
											if (_browseData.Mode == WDevice.BrowsingMode.Self)
											{
												PresetMgr.SetLoadableMode(Modes);
												foreach (Preset.ModePreset p in PresetMgr.ModePrs.Values)
												{
													SendCmd_ReadPresetIsValid(p.Type, (int)p.ModeCode);
													p.ValidRead -= OnPreset_ValidRead;
													p.ValidRead += OnPreset_ValidRead;
												}
											}
											break;

										case SubCmd.MODE_RX_ENUM:
											Receivers.SetFromPayload(msg.Payload, sizeof(byte));
											break;

										default:
											res = false;
											break;
									}

									break;

								case NETv2Msg.Cmd.NRSYSTEM:
									if (msg.Payload[0] == 0x00)
									{
										EnabledNR.SetFromPayload(msg.Payload, sizeof(byte));
									}
									else
										res = false;
									break;

								case NETv2Msg.Cmd.LOCK:
									if (msg.PayloadSize == sizeof(byte))
									{
										IsPanelLocked = msg.Payload[0] != 0;
									}
									else
										throw new MsgPayloadSizeException("Lock: invalid payload data length.");
									break;

								case NETv2Msg.Cmd.PWR:
									if (msg.Payload[0] == 0)
									{
										PwrTable.SetFromPayload(msg.Payload, sizeof(byte));
									}
									else
										res = false;
									break;

								// Here the menu type is only stored. The transmitters are not
								// asked to browse again, unlike the NETv2 PANEL_CFG case.
								case NETv2Msg.Cmd.PANEL_CFG:
									if (msg.Payload[0] == (byte)SubCmd.PANEL_CFG_MENU_TYPE)
									{
										MenuType = (MenuType)msg.Payload[1];
										break;
									}
									else
										res = false;
									break;

								case NETv2Msg.Cmd.RF_SETTINGS:
									switch ((SubCmd)msg.Payload[0])
									{
										case SubCmd.RF_SETTINGS_PWR_PROFILE:
											PowerProfileInfo.SetFromPayload(msg.Payload, sizeof(byte));
											break;

										case SubCmd.RF_SETTINGS_TUNE_STEP_SEL:
											{
												UserFrequencyStep?.SetFromPayload(msg.Payload, sizeof(byte));

												if (UserFrequencyStep.FrequencyStepSelection == FrequencyStep.Step_DefaultHw)
												{
													UserFrequencyStep.SelectByFreq((int)DeviceConfig.PllStepHz);
												}

												if (DeviceConfig.PllStepHz != UserFrequencyStep.FrequencyStepHz)
												{
													SendCmd_ReadConfig();
												}
											}
											break;

										default:
											res = false;
											break;
									}
									break;

                                case NETv2Msg.Cmd.ACT_CODE:
                                    switch (((SubCmd)msg.Payload[0]))
                                    {
                                        case SubCmd.ACT_CODE_GET_TEMP_TOKEN:
                                            TemporaryToken.SetFromPayload(msg.Payload, 1);
                                            break;
                                    }
                                    break;

                                default:
									res = false;
									raiseEvt = false;
									break;
							}
						}
						break;
					default:
						res = false;
						raiseEvt = false;
						break;
				}
			}
			else
				OnErrorResponse(msg, Msg.ParseError.NONE, null);

			return res;
		}

		/// <summary>
		/// Derives the firmware features from _verMain and the model. The menu-settings flag uses a
		/// strict "greater than", while the profile-change, STA and free-group flags use "at
		/// least". A model with no minimum version gets false for both profile flags, because they
		/// need a non-null minimum.
		/// </summary>
		private void CheckVersionCapabilities()
		{
			switch (_device.DeviceModel)
			{
				case WDevice.Device.MTK952_PLUS:
					NewMenuSettingsSupported = (_verMain > Version.CreateFromString("v4.0.0.0")); //MTK +
                    ((MTK952)_device).RemoteProfileChangeMinimumSupportedFw = Version.CreateFromString("v4.0.0-rc4");
                    ((MTK952)_device).StaProfileMinimumSupportedFw = Version.CreateFromString("v4.1.0-rc4");
					// Whether channel memory has a free group depends on firmware, so this needs
					// _chMemWrManager, which is created by the ID reply.
					_chMemWrManager.ChMem.HasFreeGroup = _verMain >= Version.CreateFromString("v4.1.0-rc6");
                    break;

				case WDevice.Device.MTK982:
					NewMenuSettingsSupported = (_verMain > Version.CreateFromString("v2.0.0.0"));
					((MTK952)_device).RemoteProfileChangeMinimumSupportedFw = Version.CreateFromString("v2.1.0-rc2");
					((MTK952)_device).StaProfileMinimumSupportedFw = Version.CreateFromString("v2.5.0-rc3");
					_chMemWrManager.ChMem.HasFreeGroup = _verMain >= Version.CreateFromString("v2.5.0-rc7");
					break;
				default:
					((MTK952)_device).RemoteProfileChangeMinimumSupportedFw = null;
					((MTK952)_device).StaProfileMinimumSupportedFw = null;
					_chMemWrManager.ChMem.HasFreeGroup = false;
					break;
			}

			((MTK952)_device).RemoteProfileChangeIsSupported = ((MTK952)_device).RemoteProfileChangeMinimumSupportedFw != null && _verMain >= ((MTK952)_device).RemoteProfileChangeMinimumSupportedFw;
			((MTK952)_device).StaProfileIsSupported = ((MTK952)_device).StaProfileMinimumSupportedFw != null && _verMain >= ((MTK952)_device).StaProfileMinimumSupportedFw;
           
            // The record count decides how many records ReadPowerProfiles requests. For example,
            // MTK982 gets 48 with STA profiles and 32 without, MTK952_PLUS gets 48 only with new
            // menus and STA, and every other case gets 8.
            switch (_device.DeviceModel)
			{
				case WDevice.Device.MTK952_PLUS:
					if (NewMenuSettingsSupported)
					{
						PowerLimit.RECORD_NUM = ((MTK952)_device).StaProfileIsSupported ? 48 : 8;
					}
					else
						PowerLimit.RECORD_NUM = 8;
					break;

				case WDevice.Device.MTK952:
					PowerLimit.RECORD_NUM = 8;
					break;

				case WDevice.Device.MTK982:
					PowerLimit.RECORD_NUM = ((MTK952)_device).StaProfileIsSupported ? 48 : 32;
					break;

				default:
					PowerLimit.RECORD_NUM = 8;
					break;
			}

			// Both transmitters get the main firmware version so they can apply their own version
			// checks.
			_transmiters[(int)TX.TX0].SetFwVer(_verMain);
			_transmiters[(int)TX.TX1].SetFwVer(_verMain);
		}

		/// <summary>
		/// Each validity reply reads the full preset if it is valid. When the last outstanding
		/// validity reply arrives, the channel memory is read once for each tuned group, and a browse
		/// reads WHO, its last read.
		/// </summary>
		private void OnPreset_ValidRead(object sender, Preset.ValidReadEventArgs e)
		{
			// A preset that was read as valid has its parameters requested. Invalid presets are
			// not read.
			Preset.Preset preset = sender as Preset.Preset;

			if (preset != null && preset.IsValid)
				SendCmd_ReadPresetParams(preset.Type, preset.Index);

			// The counter is lowered only while it is above zero, so validity replies that arrive
			// outside a browse never trigger the reads below. It reaches zero when the last
			// expected reply arrives.
			if(_presetRdIndex > 0 && --_presetRdIndex == 0)
            {
				List<int> groups = new List<int>();
				foreach (RfTx tx in _transmiters)
				{
					// Only regular groups (below GroupsNum) are read. The list avoids a second
					// read when both transmitters are tuned to the same group.
					if(tx.TunedChannel.Group < ChMem.GroupsNum)
					{ 
						if (groups.Contains(tx.TunedChannel.Group))
							continue;
						else
						{ 
							((IChMemMgr)this).ReadChMem(tx.TunedChannel.Group, 1, 0, -1);
							groups.Add(tx.TunedChannel.Group);
						}
					}
				}
				if (_browseData.Browsing)
					SendCmd_ReadWho();
			}

		}

		/// <summary>
		/// Logs each completed preset read and passes it on to PresetReadComplete only when the
		/// preset is valid.
		/// </summary>
		private void OnPreset_ReadComplete(object sender, Preset.PresetReadEventArgs e)
		{
			Preset.Preset preset = sender as Preset.Preset;
			if (preset != null)
			{
				Log.Trace("Preset Read " + preset.Index.ToString() + " " + preset.Type.ToString() + " " + preset.IsValid.ToString() + " " + (PresetReadComplete != null).ToString() + " " + preset.Header.Name.Value);
				if (preset.IsValid && PresetReadComplete != null)
					PresetReadComplete(this, new PresetReadEventArgs(preset.Type, preset.Index));
			}
		}

		/// <summary>
		/// Throws when either transmitter reports IsMasterMode, so the write that called it sends
		/// nothing.
		/// </summary>
		private void ChekParamEditAllowed()
		{
			for (int i = 0; i < (int)TX.Count; i++)
			{
				if(_transmiters[i].IsMasterMode)
					throw new Exception("Parameter edit not allowed with at least one transmitter in slave TX mode.");
			}
		}

		/// <summary>
		/// Wrappers written this way do nothing when the current sender is not a NetV2CmdSender.
		/// Wrappers that cast directly throw InvalidCastException instead.
		/// </summary>
		public void SendCmd_ReadBlVer()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadBlVer();
		}

		public void SendCmd_ReadConfig()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadConfig();
		}
		public void SendCmd_ReadWho()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadWho();
		}

		/// <summary>
		/// 0xFF asks for the device-level errors, which the ERRORS decoder stores in Errors.
		/// </summary>
		public void SendCmd_ReadErrors()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadErrors(0xFF);
		}
		public void SendCmd_ReadEvents()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadEvents(0xFF);
        }

		public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				((NetV2CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
		}

		/// <summary>
		/// With a NETv2.1 sender the full group is requested instead of only its header.
		/// </summary>
		public void SendCmd_ReadGrHeader(int gr)
		{
            NetV21CmdSender netSender21 = _sender as NetV21CmdSender;
            if (netSender21 != null)
            {
                netSender21.SendCmd_ReadGrFull(gr);
            }
            else
            {
                NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
                if (netSenderGen != null)
                    netSenderGen.SendCmd_ReadGrHeader(gr);
            }
        }

		public void SendCmd_ReadCh(int gr, int ch)
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadCh(gr, ch);
		}


		public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_WriteCh(gr, ch, flags, freq);
		}

		/// <summary>
		/// Channel memory is read one channel at a time (see InitializeChMemMgr), so a
		/// multi-channel read is refused.
		/// </summary>
		public void SendCmd_ReadNCh(int gr, int ch)
		{
			throw new NotSupportedException("Multiple channels read not supported by MTK952.");
        }

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new Exception("Not supported by this device.");
        }

        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new Exception("Not supported by this device.");
        }

        public List<ITunableChannel> TunableChannels => _transmiters.Cast<ITunableChannel>().ToList();

        public void SendCmd_WriteIp(string ip)
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_WriteIp(ip);
		}

		public void SendCmd_ReadTemp()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadTemp();
		}

		public void SendCmd_ReadIntGen()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadIntGen();
		}

		/// <summary>
		/// Checks the transmitters' master mode before sending the new generator frequencies.
		/// </summary>
		public void SendCmd_WriteIntGen(int freqHzLeft, int freqHzRight)
		{
			ChekParamEditAllowed();
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_WriteIntGen(freqHzLeft, freqHzRight);
		}

		public void SendCmd_ReadVoltages()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadVoltages();
		}

		public void SendCmd_ReadPwrLimitName(int index)
		{
			((NetV2CmdSender)_sender).SendCmd_ReadPwrLimitName(index);
		}

		public void SendCmd_ReadPwrLimitData(int index, int tabIdx)
		{
			((NetV2CmdSender)_sender).SendCmd_ReadPwrLimitData(index, tabIdx);
		}

		public void SendCmd_ReadPwrLimitStaInfo()
		{
			if(((MTK952)_device).StaProfileIsSupported)
				((NetV2CmdSender)_sender).SendCmd_ReadPwrLimitStaInfo();
		}

		/// <summary>
		/// For each table the name, then RECORD_NUM records in ascending order, then the STA info
		/// are requested. PwrLimit needs the records in that order, and RECORD_NUM should already
		/// have been set by CheckVersionCapabilities or it stays at its default of 8.
		/// </summary>
		public void ReadPowerProfiles()
		{
			for(int t = 0; t < PwrLimit.TAB_SIZE; t++)
			{
				SendCmd_ReadPwrLimitName(t);
				for(int r = 0; r < PowerLimit.RECORD_NUM; r++)
				{ 
					SendCmd_ReadPwrLimitData(t, r);
				}
				// Sent only when the device supports STA profiles.
				SendCmd_ReadPwrLimitStaInfo();
			}
		}

		public void SendCmd_ReadAutoStatus()
		{
            NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_ReadAutoStatus();
		}

		public void SendCmd_WriteAutoStatus(bool enabled, int ms)
		{
			// Over a slave manager, a request to turn auto-status off is dropped, so the device
			// keeps sending it.
			if(!enabled && _device.IsConnectedThroughSlaveManager)
				return;
			NetV2CmdSender netSenderGen = _sender as NetV2CmdSender;
            if (netSenderGen != null)
				netSenderGen.SendCmd_WriteAutoStatus(enabled, ms);
		}

		public void SendCmd_ReadStatusEx(CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium)
		{
			((NetV2CmdSender)_sender).SendCmd_ReadStatusEx(priority);
		}

		/// <summary>
		/// Requests each mode parameter from Param.Index.FIRST up to, but not including, NUM.
		/// </summary>
		public void ReadModeParams(Mode.Mode.CodeId code)
		{
			for (Param.Index i = Param.Index.FIRST; i < Param.Index.NUM; i++)
			{
				SendCmd_ReadModeMem(code, i);
			}
		}

		/// <summary>
		/// Reads every loadable mode that is known, whether enabled or not.
		/// ReadAllEnabledModesParams below also skips modes that are not enabled.
		/// </summary>
		public void ReadAllModesParams()
		{
			foreach(Mode.Mode mode in Modes.Data.Values)
			{
				if(Modes.LoadableModes.Contains(mode.Code))
					ReadModeParams(mode.Code);
			}
		}
		/// <summary>
		/// Reads the group header and the given channel only if they have not been read yet, and
		/// only for a regular group during an open Self browse.
		/// </summary>
		internal void UpdateGroupChannelLocked(int gr, int ch)
		{
			if (gr < ChMem.GroupsNum)
			{
				if (IsCommunicationOpened && _browseData.Mode == WDevice.BrowsingMode.Self)
				{
					if(!ChMem.Groups[gr].IsRead)
					  SendCmd_ReadGrHeader(gr);
					if(ch < ChMem.Groups[gr].Channels.Count)
					{ 
						if(!ChMem.Groups[gr].Channels[ch].IsRead)
							SendCmd_ReadCh(gr, ch);
					}
				}
			}
		}

		public void ReadAllEnabledModesParams()
		{
			foreach (Mode.Mode.CodeId code in Modes.LoadableModes)
			{
				if (Modes.IsEnabled(code))
					ReadModeParams(code);
			}
		}

		public void SendCmd_ReadModeMem(Mode.Mode.CodeId code, Param.Index param)
		{
			((NetV2CmdSender)_sender).SendCmd_ReadModeMem((int)code, (int)param);
		}

		public void SendCmd_ReadModesEnum()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadModesEnum();
		}

		public void SendCmd_ReadModeRxEnum()
		{
			if(NewMenuSettingsSupported)
				((NetV2CmdSender)_sender).SendCmd_ReadModeRxEnum();
		}

		public void SendCmd_ReadModeReceiverSelect()
		{
			if(NewMenuSettingsSupported)
				((NetV2CmdSender)_sender).SendCmd_ReadModeReceiverSelect();
		}

		public void SendCmd_WriteModeReceiverSelect(int code)
		{
			if(NewMenuSettingsSupported)
				((NetV2CmdSender)_sender).SendCmd_WriteModeReceiverSelect(code);
		}

		public void SendCmd_ReadNrEnum()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadNrEnum();
		}

		public void SendCmd_WriteRemoteLock(bool enabled)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteRemoteLock(enabled);
		}

		public void SendCmd_ReadRemoteLock()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadRemoteLock();
		}

		public void SendCmd_ReadPwrSetEnum()
		{
			((NetV2CmdSender)_sender).SendCmd_ReadPwrSetEnum();
		}

		public void SendCmd_PresetRestoreFactory()
		{
			((NetV2CmdSender)_sender).SendCmd_PresetRestoreFactory();
		}

		public void SendCmd_ReadPresetMemParam(Preset.Type type, int index, Preset.Param param)
		{
			((NetV2CmdSender)_sender).SendCmd_ReadPresetMemParam((int)type, index, (int)param);
		}

		/// <summary>
		/// While browsing, each request adds one to the count of validity replies that
		/// OnPreset_ValidRead waits for before it sends WHO.
		/// </summary>
		public void SendCmd_ReadPresetIsValid(Preset.Type type, int index)
		{
			((NetV2CmdSender)_sender).SendCmd_ReadPresetValid((int)type, index);
			if (BrowseData.Browsing)
				_presetRdIndex++;
		}

		public void SendCmd_WritePresetValid(Preset.Type type, int index, bool valid)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetValid((int)type, index, valid);
		}

		/// <summary>
		/// General parameters are always read. Mode presets stop there, while every other preset
		/// type also reads its config, RF, audio and mode ranges. Each range ends just before its
		/// Last value.
		/// </summary>
		public void SendCmd_ReadPresetParams(Preset.Type type, int index)
		{
			for (Preset.Param p = Preset.Param.GeneralFirst; p < Preset.Param.GeneralLast; p++)
			{
				SendCmd_ReadPresetMemParam(type, index, p);
			}
			if (type != Preset.Type.Mode)
			{ 
				for (Preset.Param p = Preset.Param.ConfigFirst; p < Preset.Param.ConfigLast; p++)
				{ 
					SendCmd_ReadPresetMemParam(type, index, p);
				}
				for (Preset.Param p = Preset.Param.RfFirst; p < Preset.Param.RfLast; p++)
				{ 
					SendCmd_ReadPresetMemParam(type, index, p);
				}
				for (Preset.Param p = Preset.Param.AudioFirst; p < Preset.Param.AudioLast; p++)
				{ 
					SendCmd_ReadPresetMemParam(type, index, p);
				}
				for (Preset.Param p = Preset.Param.ModeFirst; p < Preset.Param.ModeLast; p++)
				{ 
					SendCmd_ReadPresetMemParam(type, index, p);
				}
			}
		}

		/// <summary>
		/// Resets the pending count and then requests the validity of the default, user and mode
		/// presets. The count ends up equal to the number of requests only while browsing.
		/// </summary>
		public void ReadAllPresetValid()
		{
			_presetRdIndex = 0;
			foreach (Preset.Preset preset in PresetMgr.DefaultPrs)
			{
				SendCmd_ReadPresetIsValid(preset.Type, preset.Index);
			}
			foreach (Preset.Preset preset in PresetMgr.UserPrs)
			{
				SendCmd_ReadPresetIsValid(preset.Type, preset.Index);
			}
			foreach (Preset.Preset preset in PresetMgr.ModePrs.Values)
			{
				SendCmd_ReadPresetIsValid(preset.Type, preset.Index);
			}
			Console.WriteLine(string.Format("RD PRESET INDEX = {0}", _presetRdIndex));
		}

		public void SendCmd_WritePresetMemFlags(Preset.Type type, int index, Preset.Flags falgs)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetMemParamArray((int)type, index, (int)Preset.Param.Flags, falgs.GetBytes());
		}

		public void SendCmd_WritePresetMemLoadLockFlags(Preset.Type type, int index, Preset.LoadLockFlags falgs)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetMemParamArray((int)type, index, (int)Preset.Param.LockLoadFlags, falgs.GetBytes());
		}

		public void SendCmd_WritePresetMemParamByte(Preset.Type type, int index, Preset.Param param, byte value)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetMemParamByte((int)type, index, (int)param, value);
		}

		public void SendCmd_WritePresetMemParamUInt16(Preset.Type type, int index, Preset.Param param, UInt16 value)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetMemParamUInt16((int)type, index, (int)param, value);
		}

		public void SendCmd_WritePresetMemParamInt32(Preset.Type type, int index, Preset.Param param, Int32 value)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetMemParamInt32((int)type, index, (int)param, value);
		}

		public void SendCmd_WritePresetMemParamString(Preset.Type type, int index, Preset.Param param, string value)
		{
			((NetV2CmdSender)_sender).SendCmd_WritePresetMemParamString((int)type, index, (int)param, value);
		}

		public void SendCmd_ReadPanelCfgMenuType()
		{
			if (NewMenuSettingsSupported)
				((NetV2CmdSender)_sender).SendCmd_ReadPanelCfgMenuType();
		}

		public void SendCmd_WritePanelCfgMenuType(MenuType value)
		{
			if (NewMenuSettingsSupported)
				((NetV2CmdSender)_sender).SendCmd_WritePanelCfgMenuType((int)value);
		}

		public void SendCmd_WriteActCodeSet(byte[] code)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteActCodeSet(code);
		}

        public virtual void SendCmd_WriteGetActCodeToken()
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteGetActCodeToken();
        }

		/// <summary>
		/// Sent only if CheckVersionCapabilities found firmware that supports remote profile
		/// change.
		/// </summary>
		public void SendCmd_ReadRfPowerProfileInfo()
		{
			if(((IPowerProfileRemoteChangeableDevice)_device).RemoteProfileChangeIsSupported)
				((NetV2CmdSender)_sender).SendCmd_ReadRfPowerProfile();
		}

		/// <summary>
		/// Sent only for firmware that supports user tune steps. This wrapper and the write below
		/// are both needed to keep the step in sync.
		/// </summary>
		public void SendCmd_ReadRfSettingsUserFreqTuneStep()
		{
			if (IsUserFrequencyStepSupported)
				((NetV2CmdSender)_sender).SendCmd_ReadRfSettingsUserFreqTuneStep();
		}

		public void SendCmd_WriteRfSettingsUserFreqTuneStep(byte value)
		{
			((NetV2CmdSender)_sender).SendCmd_WriteRfSettingsUserFreqTuneStep((byte)value);
		}


        public override void SaveAllParameters()
        {
			foreach (RfTx tx in Transmitters)
			{
				tx.SendCmd_SaveParam();
			}
		}

		public void SendCmd_UploadDpyFrameBuffer(UInt16 row, UInt16 col, Byte[] fb)
		{
			((NetV2CmdSender)_sender).SendCmd_UploadDpyFrameBuffer(row, col, fb);
		}

		/// <summary>
		/// Only MTK952_PLUS and MTK982 accept this debug command. It is silently skipped for other
		/// models.
		/// </summary>
		public void SendCmd_DebugWriteEnableGetEthSettings(bool enable)
		{
			switch (_device.DeviceModel)
			{
				case WDevice.Device.MTK952_PLUS:
				case WDevice.Device.MTK982:
					((NetV2CmdSender)_sender).SendCmd_DebugWriteEnableGetEthSettings(enable);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Opening with the password comes before any reads. Read WHO is always sent last: in the
		/// full (Self) browse after the presets' reads, which follow their validity replies
		/// (OnPreset_ValidRead).
		/// </summary>
		protected override void ExecBrowse()
		{
			bool res = true;
			SendCmd_Open(_browseData.Password);
			base.ExecBrowse();
			switch (_browseData.Mode)
			{
				case WDevice.BrowsingMode.Upgrade:
					SendCmd_ReadConfig();
					for (int t = 0; t < (int)TX.Count; t++)
					{
						_transmiters[t].SendCmd_ReadTuneCh();
					}
					break;
				case WDevice.BrowsingMode.Self:
					// Without a product version the mode switches to Verification, and after the
					// base browse only WHO is sent.
					if (_device.ProductVer == null)
					{
						_browseData.Mode = WDevice.BrowsingMode.Verification;
					}
					else
					{
						SendCmd_ReadConfig();
						SendCmd_ReadModesEnum();
						SendCmd_ReadPwrSetEnum();
						SendCmd_ReadModeRxEnum();
						SendCmd_ReadNrEnum();
						ReadPowerProfiles();
						SendCmd_ReadRfSettingsUserFreqTuneStep();
						SendCmd_ReadErrors();
						SendCmd_ReadStatusEx();
						SendIp();
						
						for (int t = 0; t < (int)TX.Count; t++)
						{
							_transmiters[t].Browse();
						}
						ReadAllModesParams();
						ReadAllPresetValid();

						SendCmd_ReadTemp();
						SendCmd_ReadIntGen();
						SendCmd_ReadVoltages();
						SendCmd_ReadAutoStatus();
						SendCmd_ReadPanelCfgMenuType();
						SendCmd_ReadRfPowerProfileInfo();
						// WHO is not sent here. OnPreset_ValidRead sends it when the last preset
						// validity reply arrives, so this path needs ReadAllPresetValid to have
						// queued at least one validity read.
						res = false;
					}
					break;
				case WDevice.BrowsingMode.UnlockSlave:
					// Unlocking a slave reads only the config, the mode list and each
					// transmitter's name, frequency and channel.
					SendCmd_ReadConfig();

					SendCmd_ReadModesEnum();

					for (int t = 0; t < (int)TX.Count; t++)
					{
						if (_transmiters[t] != null)
						{
							_transmiters[t].SendCmd_ReadName();
							_transmiters[t].SendCmd_ReadTuneFreq();
							_transmiters[t].SendCmd_ReadTuneCh();
						}
					}
					break;
			}
			
			if (res)
				SendCmd_ReadWho();
		}

		/// <summary>
		/// Runs after a device-level mode-modified event and reads again the settings that event
		/// can change.
		/// </summary>
		private void ParModifiedBrowse()
		{
			SendCmd_ReadPanelCfgMenuType();
			SendCmd_ReadRfSettingsUserFreqTuneStep();
		}

		public void OnActivity(int percentage, string msg)
		{
			base.OnActivity(percentage, msg);
		}

		/// <summary>
		/// Writes the connection IP before the base handles the opened node.
		/// </summary>
		protected override void OnNodeOpened(object sender, EventArgs e)
		{
			SendIp();
			base.OnNodeOpened(sender, e);
		}

		/// <summary>
		/// Only for a direct Ethernet link, not through a slave manager. It writes the remote IP of
		/// the connection, which is the address used to reach the device.
		/// </summary>
		private void SendIp()
		{
			if(!_device.IsConnectedThroughSlaveManager 
				&& ((IDeviceConnection)_device).ConnectionData.LogicalPort == ConnectionData.LogicPort.Ethernet)
				SendCmd_WriteIp(((IDeviceConnection)_device).ConnectionData.Eth.RemoteIP.ToString());
		}
		/// <summary>
		/// These three events subscribe straight to the channel memory manager, which exists only
		/// after the ID reply. Subscribing earlier has no manager to attach to.
		/// </summary>
		public event ActivityDoneEventHandler RdDone
		{
			add
			{
				_chMemWrManager.AllChMemRead += value;
			}
			remove
			{
				_chMemWrManager.AllChMemRead -= value;
			}
		}
		public event ActivityDoneEventHandler WrDone
		{
			add
			{
				_chMemWrManager.AllChMemWritten += value;
			}
			remove
			{
				_chMemWrManager.AllChMemWritten -= value;
			}
		}
		public event EventHandler Failed
		{
			add
			{
				_chMemWrManager.Failed += value;
			}
			remove
			{
				_chMemWrManager.Failed -= value;
			}
		}
		public bool WriteChMem(ChMem chMem, bool All = true)
		{
			return _chMemWrManager.WriteChMem(chMem, All);
		}
		public bool WriteChMem(string file, bool All = true)
		{
			return _chMemWrManager.WriteChMem(file, All);
		}
		public bool ReadChMem(string file, bool All = true)
		{
			return _chMemWrManager.ReadChMem(file, All);
		}
		public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true)
		{
			return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
		}
		public bool ReadChMem(bool All = true)
		{
			return _chMemWrManager.ReadChMem(All);
		}
		public bool ReadChNamesExp() {throw new Exception("Not supported by this device.");}
		public bool ReadChNamesExp(int firstCh, int nChannels) { throw new Exception("Not supported by this device."); }
		public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp) { throw new Exception("Not supported by this device."); }

		/// <summary>
		/// Null until the channel memory manager has been created by the ID reply.
		/// </summary>
		public ChMem ChMem
		{
			get 
			{
				return _chMemWrManager?.ChMem;
			}
		}
		 public  bool Running 
		{ 
			get 
			{ 
				return _chMemWrManager.Running; 
			} 
			
		}

		public bool IsChNameExpSupported { get { return _chMemWrManager.IsChNameExpSupported; } }
		public bool IsChCompanderSupported { get { return _chMemWrManager.IsChCompanderSupported; } }

		public ChMem.ValidationData ChMemValidationData
		{
			get
			{ 
				return _chMemWrManager?.ValidationData;
			}
		}

		/// <summary>
		/// Fixed sync group number, passed to the channel memory manager when it is created.
		/// </summary>
		public int SyncGroup
		{
			get
			{
				return 100;
			}
		}

		public  IFwUpdater FwUpdateManager
		{
			get { return _upgrader; }
		}

		/// <summary>
		/// Adds detail only for messages whose type is exactly NETv2Msg. For a PRESET message of at
		/// least 5 bytes, bytes 1–3 give the preset type, index and parameter. An exception while
		/// describing is logged and marks the text instead of being thrown.
		/// </summary>
		public string GetActionDescr(Msg msg, string origdescr = "")
		{
			string descr = origdescr;
            if (msg == null || msg.GetType() != typeof(NETv2Msg))
				return descr;
			try
			{
				NETv2Msg amsg = (NETv2Msg)msg;
				switch (amsg.Command)
				{
					case NETv2Msg.Cmd.PRESET:
						if (amsg.PayloadSize >= 5)
							descr = descr + String.Format(" type: {0}, index: {1}, param {2}", ((Preset.Type)amsg.Payload[1]).ToString(), amsg.Payload[2], ((Preset.Param)amsg.Payload[3]).ToString());
						break;
					case NETv2Msg.Cmd.EQ:
						switch (amsg.SubCommand)
						{
							case NETv2Msg.SubCmd.EQ_BAND:
								descr = descr + "Eq band";
								break;
						}
						break;
				}
			}
			catch (Exception e)
			{
				Log.TraceException(e);
				descr += "error description";
			}
			return descr;
		}

		/// <summary>
		/// Blinking is sent to both transmitters. Support is taken from TX0, and the device counts
		/// as blinking if either transmitter is.
		/// </summary>
		public void Blink(bool on)
		{
			for (int i = 0; i < (int)TX.Count; i++)
				_transmiters[i].Blink(on);
		}

		public void GetBlink()
		{
			for (int i = 0; i < (int)TX.Count; i++)
				_transmiters[i].GetBlink();
		}

		public bool IsBlinkSupportedByTarget { get => _transmiters[(int)TX.TX0].IsBlinkSupportedByTarget; }
		public bool IsBlinking { get => _transmiters[(int)TX.TX0].IsBlinking || _transmiters[(int)TX.TX1].IsBlinking; }

		/// <summary>
		/// Only the 952 models can have slave mode, and only when the first option board in the
		/// config is present. Before the config exists it returns false.
		/// </summary>
		public bool IsSlaveModeSupported
		{
			get 
			{
				switch(_device.DeviceModel)
                {
					case WDevice.Device.MTK952:
					case WDevice.Device.MTK952_PLUS:
						if (DeviceConfig != null)
							return DeviceConfig.Boards.Options[0].IsPresent;
						else 
							return false;
	
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Unknown codes return an empty string and are logged with the model name and serial.
		/// </summary>
		public string GetAlarmDescription(int code)
		{
			string descr = "";
			if (AlarmsCollection.ContainsKey(code))
				descr = AlarmsCollection[code].Description;
			else
				Log.AddToLog($"{WDevice.GetCommercialName(_device.DeviceModel)} [{_device.Serial}] can't find device alarm code {code}.");
			return descr;
		}

		/// <summary>
		/// Hides the base version and checks against the power-limit bands, using the configured
		/// minimum frequency and PLL step.
		/// </summary>
		new public bool IsFrequencyAllowed(int freqHz)
		{
			return PowerLimit.IsFrequencyAllowed(freqHz, (int)DeviceConfig.MinFreqMHz * 1000000, (int)DeviceConfig.PllStepHz);
		}

		/// <summary>
		/// NETv2.1 is used whenever the connection asks for it, and also for MTK982 on a NETv2
		/// connection or with no connection data. Each transmitter gets its own sender at its own
		/// address, and the device-level sender uses address 0, the same as TX0.
		/// </summary>
		public override Sender Sender
		{
			set
			{
				bool newProtocol = false;
				if (((IDeviceConnection)_device).ConnectionData != null)
				{
					switch (((IDeviceConnection)_device).ConnectionData.AppProtocol)
					{
						case ConnectionData.ApplicationProtocol.NETv21:
							newProtocol = true;
							break;
						case ConnectionData.ApplicationProtocol.NETv2:
							{
								newProtocol = _device.DeviceModel == WDevice.Device.MTK982;
								break;
							}
					}
				}
				else if( _device.DeviceModel == WDevice.Device.MTK982)
						newProtocol = true;

				if (newProtocol)
				{
					ApplicationProtocol = ConnectionData.ApplicationProtocol.NETv21;
					_sender = new NetV21CmdSender(value, _ad[0], _endianness, true);

					for (int tx = 0; tx < (int)TX.Count; tx++)
						_transmiters[tx].Sender = new NetV21CmdSender(value, _ad[tx], _endianness, true);
				}
				else
				{
					ApplicationProtocol = ConnectionData.ApplicationProtocol.NETv2;
					_sender = new NetV2CmdSender(value, _ad[0], _endianness);

					for (int tx = 0; tx < (int)TX.Count; tx++)
						_transmiters[tx].Sender = new NetV2CmdSender(value, _ad[tx], _endianness);
				}
			}
		}

		/// <summary>
		/// Builds a new list on each access, in transmitter order.
		/// </summary>
		public override List<Channel> Channels => _transmiters.Cast<Channel>().ToList();

		/// <summary>
		/// Passes on only the transmitters' IsBlinking changes as this processor's own property
		/// change.
		/// </summary>
		internal void OnTx_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
				if (e.PropertyName == "IsBlinking")
					base.OnPropertyChanged("IsBlinking");
		}

		private void OnTx_TunedChannelChanged(object s, EventArgs e)
		{
			// Only during an open Self browse is the newly tuned channel read. For a group at or
			// above GroupsNum, the transmitter's index is used as the channel number.
			if(_browseData.Mode == WDevice.BrowsingMode.Self)
			{ 
				RfTx tx = s as RfTx;
				if(tx != null && IsCommunicationOpened)
					SendCmd_ReadCh(tx.TunedChannel.Group, tx.TunedChannel.Group < ChMem.GroupsNum? tx.TunedChannel.Channel : tx.Index);
			}
		}
	}
}
