/*
 * Turns device alarm status payloads into AlarmData entries kept in a DynamicData SourceList. A
 * DeviceAlarmDescriptor deserialized from JSON supplies each alarm's severity, description and
 * instance names. SetState walks a payload record by record: each status byte fills an AlarmState
 * through SetFromPayload, and HandleAlarm adds an entry for every alarm that is active or has a
 * nonzero count. A subscription made in the constructor logs each list change at a level chosen
 * from activity and severity. LoadDescriptorFromJsonResource has to run first, since SetState and
 * the lookups read Descriptor; Save writes the current entries to an XML file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using DynamicData;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using System.Xml.Linq;
using Log.Core;

namespace SeldeVo.Alarms
{
	#region descriptor

	public class Alarm
	{
		public Descriptor Descriptor { get; set; }
		public Group Group { get; set; }
	}

	public class AlarmType
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public int Code { get; set; }
	}

	public class Attribute
	{
		public string Name { get; set; }
		public int Value { get; set; }
	}

	public class Descriptor
	{
		public string Name { get; set; }
		public int Type { get; set; }
		public int Code { get; set; }
		/// <summary>
		/// Cast directly to the Severity enum by GetAlarmSeverity.
		/// </summary>
		public int Severity { get; set; }
		public int GroupMask { get; set; }
		public int Index { get; set; }

		public string Description { get; set; }
		public string FullDescription { get; set; }

		public string Cause { get; set; }
		public List<object> Attributes { get; set; }

		/// <summary>
		/// Position in this list is the instance index taken from the payload.
		/// </summary>
		public List<string> IndexNames { get; set; }
	}

	public class Group
	{
		public string Name { get; set; }
		public int Value { get; set; }
	}

	public class GroupMask
	{
		public string Name { get; set; }
		public List<Group> Groups { get; set; }
		public int Mask { get; set; }
	}

	/// <summary>
	/// Root of the JSON alarm file; UseTimeStamp decides whether each payload record carries a
	/// 32-bit device time after its status byte, and Alarms is searched by Descriptor.Type and
	/// Descriptor.Code.
	/// </summary>
	public class DeviceAlarmDescriptor
	{
		public bool UseTimeStamp { get; set; }
		public List<Attribute> Attributes { get; set; }
		public List<Group> Groups { get; set; }
		public List<GroupMask> GroupMasks { get; set; }
		public List<AlarmType> AlarmTypes { get; set; }
		public List<Alarm> Alarms { get; set; }
	}


	#endregion
	#region content

	// =========================================================================
	//
	// Stato dell'allarme registrato da ciascun dispositivo
	//
	// =========================================================================
	public class AlarmData : ModelBase
	{
		#region properties

		public byte NetAd { get; private set; }
		public string Source { get; private set; }
		public int ID { get; private set; }
		public Severity Severity { get; private set; }
		public int Type { get; private set; }
		public int Code { get; private set; }
		public int Index { get; private set; }

		/// <summary>
		/// Reads through the AlarmState held by this entry, so it follows every UpdateState call.
		/// </summary>
		public bool IsActive { get { return State.IsActive; } }

		public AlarmState State { get; private set; }
		public string Description { get; private set; }

		private bool _isSeen;
		public bool IsSeen
		{
			get { return _isSeen; }
			set { Set(ref _isSeen, value); }
		}
		#endregion
		/// <summary>
		/// State starts as a fresh AlarmState with IsActive false, so the first UpdateState with an
		/// active state also resets RegistrationTime.
		/// </summary>
		public AlarmData(byte netAd, string source, Severity severity, int type, int code, int index, string description = "")
		{
			NetAd = netAd;
			Source = source;
			ID = CreateID(type, code, index);
			Severity = severity;
			Type = type;
			Code = code;
			Index = index;
			State = new AlarmState();
			Description = description;
		}

		internal void UpdateState(AlarmState state)
		{
			State.UpdateState(state);
		}

		public static int CreateID(int type, int code, int index)
		{
			// Type goes into bits 16 and up, code into bits 8 to 15 and index into bits 0 to 7;
			// e.g. type 2, code 5, index 3 gives 0x020503, printed as "020503" by the X06 format.
			// Code and index stay distinct only while each fits in a byte, as the payload bytes
			// do.
			return (type << 16) + (code << 8) + index; // Unique ID: type, code, index

		}
	}

	/// <summary>
	/// Snapshot of activity, count and device timestamp, each set once in the constructor.
	/// </summary>
	public class AlarmEvent
	{
		public bool IsActive { get; private set; }
		public int Count { get; private set; }
		public uint DeviceTimeStamp { get; private set; }

		public AlarmEvent(bool isActive, int count, uint deviceTimeStamp)
		{
			IsActive = isActive;
			Count = count;
			DeviceTimeStamp = deviceTimeStamp;
		}
	}

	// =========================================================================
	//
	// Stato dell'allarme registrato da ciascun dispositivo
	//
	// =========================================================================
	public class AlarmState : DeviceData
	{
		private bool _isEnabled;
		public bool IsEnabled
		{
			get { return _isEnabled; }
			private set { Set(ref _isEnabled, value); }
		}

		private bool _isActive;
		public bool IsActive
		{
			get { return _isActive; }
			internal set { Set(ref _isActive, value); }
		}

		private int _count;
		public int Count
		{
			get { return _count; }
			internal set { Set(ref _count, value); }
		}

		public uint TimeStamp { get; private set; }

		public string FormattedDeviceTime { get; private set; } = String.Empty;

		private DateTime _registrationTime;
		public DateTime RegistrationTime
		{
			get { return _registrationTime; }
			private set { Set(ref _registrationTime, value); }
		}

		public string FormattedRegistrationTime { get; private set; } = String.Empty;

		public AlarmState() : base (WDevice.Endianness.Little)
		{
			RegistrationTime = DateTime.Now;
			FormattedRegistrationTime = RegistrationTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
		}

		/// <summary>
		/// Reads one status byte and then, when useTimeStamp is set, a 32-bit timestamp, advancing
		/// index past both.
		/// </summary>
		internal void SetFromPayload(byte[] data, ref int index, bool useTimeStamp)
		{
			byte status = ExtractUInt8(data, ref index);

			// Bit 0 is enabled, bit 1 active, and bits 2 to 7 the occurrence count from 0 to 63;
			// e.g. status 0x0B gives enabled, active, count 2.
			IsEnabled = (status & 1) == 1;
			bool active = (status & 2) == 2;
			Count = status >> 2;

			// Without timestamps TimeStamp stays 0, which FormatDeviceTime turns into an empty
			// string.
			if (useTimeStamp)
				TimeStamp = ExtractUInt32(data, ref index);

			// Time format  (ms, s or h)
			FormattedDeviceTime = FormatDeviceTime(TimeStamp);

			IsActive = active;
		}

		/// <summary>
		/// Copies everything from a freshly parsed state, but RegistrationTime is reset only when
		/// the active flag flips, so it marks the last transition rather than the last report.
		/// </summary>
		internal void UpdateState(AlarmState state)
		{
			IsEnabled = state.IsEnabled;
			Count = state.Count;
			TimeStamp = state.TimeStamp;
			FormattedDeviceTime = FormatDeviceTime(TimeStamp);

			if (IsActive != state.IsActive)
			{
				IsActive = state.IsActive;
				RegistrationTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Time is in milliseconds and the largest nonzero unit picks the format; e.g. 999 gives
		/// "999ms", 61500 gives "01m 01s 500ms", and 3723004 gives "01h 02m 03s 004ms".
		/// </summary>
		private static string FormatDeviceTime(uint time)
		{
			// A uint is never negative, so this returns an empty string only for 0.
			if (time <= 0) return "";

			if (time < 1000)
				return string.Format("{0}ms", time);

			UInt32 ms = time % 1000;
			ulong sec = time / 1000;
			Int64 s = (Int64)sec % 60;
			Int64 sr = (Int64)sec / 60;
			Int64 m = sr % 60;
			Int64 h = sr / 60;

			if (time < 60000)
				return String.Format("{0:D2}s {1:D3}ms", s, ms);
			else if (time < 3600000)
				return String.Format("{0:D2}m {1:D2}s {2:D3}ms", m, s, ms);

			return String.Format("{0:D2}h {1:D2}m {2:D2}s {3:D3}ms", h, m, s, ms);
		}
	}

	#endregion

	// =============================================================================
	//
	// Gestore degli allarmi per singolo dispositivo
	//
	// =============================================================================
	public class DeviceAlarmManager : DeviceData
	{
		/// <summary>
		/// Holds every reported alarm; Connect exposes its changes and the constructor's
		/// subscription logs them.
		/// </summary>
		private readonly SourceList<AlarmData> _entries = new SourceList<AlarmData>();

		public string LogDeviceId { get; set; }

		public IObservable<IChangeSet<AlarmData>> Connect() => _entries.Connect();

		/// <summary>
		/// Returns a copied list, so callers such as Save iterate a snapshot.
		/// </summary>
		public IReadOnlyList<AlarmData> Items => _entries.Items.ToList();

		#region descriptor

		public DeviceAlarmDescriptor Descriptor { get; private set; }

		#endregion

		private IDeviceSaveConfig _deviceSaveConfig;
		public DeviceAlarmManager(IDeviceSaveConfig deviceSaveConfig) : base(WDevice.Endianness.Little)
		{
			_deviceSaveConfig = deviceSaveConfig;
			// Each change with a current item is logged as Active or Resolved with its six-digit
			// hex ID and description: active Warning alarms at Warning level, other active alarms
			// at Error, and inactive ones at Information. Changes whose Item.Current is null are
			// skipped.
			Connect().Subscribe(x =>
			{
				try
				{
					foreach (var z in x)
					{
						var item = z.Item.Current;
						if (item != null)
						{
							var sb = new StringBuilder();
							sb.Append(string.Format("[{0:X06}] - ", item.ID));
							if (item.State.IsActive)
								sb.Append("Active: ");
							else
								sb.Append("Resolved: ");
							sb.Append(item.Description);

							if (item.State.IsActive)
							{
								if (item.Severity == Severity.Warning)
									LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning,
										LogDomains.ID.Devices,
										LogEvents.Devices.ALARM,
						"{Device:l}: {info:l}",
						LogDeviceId,
						sb.ToString());
								else
									LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error,
										LogDomains.ID.Devices,
										LogEvents.Devices.ALARM,
						"{Device:l}: {info:l}",
						LogDeviceId,
						sb.ToString());
							}
							else
							{
								LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information,
										LogDomains.ID.Devices,
										LogEvents.Devices.ALARM,
						"{Device:l}: {info:l}",
						LogDeviceId,
						sb.ToString());
							}
						}
					}
				}
				catch(Exception exe)
				{
					// A formatting or logging failure is logged here rather than thrown out of the
					// subscription callback.
					LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error,
										LogDomains.ID.Devices,
										LogEvents.Devices.ALARM,
										exe,
						"{Device:l}: error occurred parsing alarms added for logging",
						LogDeviceId);
				}
			});

		}

		// Load JSON alarms descriptor
		public void LoadDescriptorFromJsonResource(Stream stream)
		{
			// A null stream leaves Descriptor as it was; otherwise the stream is disposed here,
			// and a read or JSON error is logged with Descriptor unchanged.
			try
			{
				if (stream != null)
				{
					using (stream)
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							DeviceAlarmDescriptor f = JsonConvert.DeserializeObject<DeviceAlarmDescriptor>(reader.ReadToEnd());

							this.Descriptor = f;
						}
					}
				}
				else
				{
					return;
				}
			}
			catch (Exception exe)
			{
				LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error,
							LogDomains.ID.Devices,
							LogEvents.Devices.ALARM,
							exe,
							"{Device:l}: error occurred loading alarm json file",
							LogDeviceId);
			}
		}

		public string GetTypeName(int type)
		{
			// Type 255 is the type SetCommunicationAlarm uses, so it is answered without the
			// descriptor; other types are matched on AlarmType.Code.
			if (type == 255) return "Communication";
			var alarmType = Descriptor.AlarmTypes.FirstOrDefault(x => x.Code == type);
			if (alarmType != null)
			{
				return alarmType.Description;
			}
			return "Unknown type";
		}

		private string GetAlarmDescription(int type, int code)
		{
			// Prefers FullDescription, falls back to Description, and gives an empty string for an
			// alarm missing from the descriptor.
			var alarm = Descriptor.Alarms.FirstOrDefault(x => x.Descriptor.Type == type && x.Descriptor.Code == code);
			if (alarm != null)
			{
				return !string.IsNullOrEmpty(alarm.Descriptor.FullDescription) ? alarm.Descriptor.FullDescription : alarm.Descriptor.Description;
			}
			return string.Empty;
		}

		public Severity GetAlarmSeverity(int type, int code)
		{
			var alarm = Descriptor.Alarms.FirstOrDefault(x => x.Descriptor.Type == type && x.Descriptor.Code == code);
			if (alarm != null)
			{
				return (Severity)alarm.Descriptor.Severity;
			}
			// Alarms missing from the descriptor are treated as Error severity.
			return Severity.Error;
		}

		public Alarm GetAlarm(int type, int code)
		{
			var alarm = Descriptor.Alarms.FirstOrDefault(x => x.Descriptor.Type == type && x.Descriptor.Code == code);
			if (alarm != null)
				return alarm;
			// Null when no descriptor alarm matches both type and code.
			return null;
		}

		public string GetAlarmInstanceName(int type, int code, int index)
		{
			var alarm = Descriptor.Alarms.FirstOrDefault(x => x.Descriptor.Type == type && x.Descriptor.Code == code);
			if (alarm != null)
			{
				// Index is used directly into IndexNames; an index past the end falls back to the
				// numbered label. Without names, the label is one-based, so index 0 gives "#1".
				if (alarm.Descriptor.IndexNames != null && index < alarm.Descriptor.IndexNames.Count)
					return alarm.Descriptor.IndexNames[index];
				return string.Format("#{0}", index + 1);
			}
			// A type and code unknown to the descriptor yield "-".
			return "-";
		}

		// Set state for a device
		public void SetState(byte netAd, string source, byte[] data, ref int index, bool extractTypeOnce)
		{
			// Each record is type, code, index, status, then a 32-bit time if UseTimeStamp is set;
			// with extractTypeOnce, type is read once ahead of all records. E.g. without
			// timestamps and with per-record types, an 8-byte payload holds two records. Parsing
			// stops at the end of data, and a truncated record throws inside extraction, which is
			// logged while records already handled stay added.
			try
			{
				int type = -1;

				if (extractTypeOnce)
					type = ExtractUInt8(data, ref index);
				while((data.Length - index) > 0)
				{
					if (!extractTypeOnce)
						type = ExtractUInt8(data, ref index);
					byte code = ExtractUInt8(data, ref index);
					byte instanceIndex = ExtractUInt8(data, ref index);

					// Each record gets its own AlarmState and a new entry; no entry already in the
					// list is looked up or updated, so repeated reports add further entries.
					AlarmState s = new AlarmState();
					s.SetFromPayload(data, ref index, Descriptor.UseTimeStamp);
					HandleAlarm(netAd, source, type, code, instanceIndex, s);

				}
			}
			catch (Exception exe)
			{
				LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error,
							LogDomains.ID.Devices,
							LogEvents.Devices.ALARM,
							exe,
							"{Device:l}: error occurred parsing device alarm get state response",
							LogDeviceId);
			}
		}

		public void SetCommunicationAlarm(byte netAd, string source, Severity severity, int group, int code, string description)
		{
			// Under type 255 the group becomes the code and the code becomes the instance index;
			// e.g. group 1, code 2 gives ID 0xFF0102.
			var alarm = new AlarmData(netAd, source, severity, 255, group, code, description);
			var state = new AlarmState()
			{
				IsActive = true,
				Count = 1
			};
			// Marked active with one occurrence, so the log subscription reports it as Active.
			alarm.UpdateState(state);
			_entries.Add(alarm);
		}

		public void Clear(List<byte> netAdFilter = null)
		{
			// With a filter, only entries whose NetAd is listed are removed; null removes all.
			if (netAdFilter != null)
				_entries.RemoveMany(_entries.Items.Where(x => netAdFilter.Contains(x.NetAd)));
			else
				_entries.Clear();
		}

		public void Save(string fname, string savingApp, string appVersion)
		{
			try
			{
				// Builds an Alarms root carrying SavedBy and Version, a Device element filled by
				// the save-config object, and one Event per entry from the Items snapshot; any
				// failure propagates to the caller.
				XDocument xml = new XDocument();
				XElement alarms = new XElement("Alarms");
				alarms.Add(new XAttribute("SavedBy", savingApp));
				alarms.Add(new XAttribute("Version", appVersion));


				XElement device = new XElement("Device");
				_deviceSaveConfig.NodeSaveConfig(device);

				XElement events = new XElement("Events");
				foreach (var evt in Items)
				{
					XElement aa = new XElement("Event");
					aa.Add(new XAttribute("ID", string.Format("{0:X06}", evt.ID)));
					aa.Add(new XAttribute("Source", evt.Source));
					aa.Add(new XAttribute("Severity", evt.Severity));
					aa.Add(new XAttribute("Status", evt.IsActive ? "Active" : "Resolved"));
					aa.Add(new XAttribute("Type", GetTypeName(evt.Type)));
					aa.Add(new XAttribute("Description", evt.Description));
					aa.Add(new XAttribute("DeviceTime", evt.State.FormattedDeviceTime));
					aa.Add(new XAttribute("RegistrationTime", evt.State.FormattedRegistrationTime));
					aa.Add(new XAttribute("Instance", GetAlarmInstanceName(evt.Type, evt.Code, evt.Index)));
					aa.Add(new XAttribute("Occurrences", evt.State.Count));

					events.Add(aa);
				}

				alarms.Add(device);
				alarms.Add(events);
				xml.Add(alarms);

				xml.Save(fname);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		private void HandleAlarm(byte netAd, string source, int type, int code, int index, AlarmState state)
		{
			// Only active alarms, and inactive ones with a nonzero count, become entries, so an
			// enabled alarm that never occurred is not listed.
			if (type >= 0)
			{
				if (state.IsActive)
				{
					var alarm = new AlarmData(netAd, source, GetAlarmSeverity(type, code), type, code, index, GetAlarmDescription(type, code));
					alarm.UpdateState(state);
					_entries.Add(alarm);
				}
				else
				{
					if (state.Count > 0)
					{
						var alarm = new AlarmData(netAd, source, GetAlarmSeverity(type, code), type, code, index, GetAlarmDescription(type, code));
						alarm.UpdateState(state);
						_entries.Add(alarm);
					}
				}
			}
		}
	}
}
