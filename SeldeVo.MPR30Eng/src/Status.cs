using System;
using System.Linq.Expressions;
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR30Eng
{
	/// <summary>
	/// Device status class. Call cyclically to check device information.
	/// </summary>
	public class Status : DeviceData, ISetFromPayload
	{
		#region Constants

		/// <summary>
		/// The expected payload size for common part.
		/// </summary>
		internal const int COMMON_PAYLOAD_SIZE = 4;

		/// <summary>
		/// The expected payload size for scan part.
		/// </summary>
		internal const int SCAN_PAYLOAD_SIZE = 3;

		/// <summary>
		/// The expected payload size for NoScan part.
		/// </summary>
		internal const int NO_SCAN_PAYLOAD_SIZE = 8;

		#endregion

		#region Inner classes

		/// <summary>
		/// Common part from NoScanData and ScanData
		/// </summary>
		public class CommonData
		{
			/// <summary>
			/// True if events on stack. Can be read by command or alarm messages.
			/// </summary>
			public bool EventsPending { get; internal set; }

			/// <summary>
			/// True if errors on stack. Can be read by command or alarm messages.
			/// </summary>
			public bool ErrorsPending { get; internal set; }

			/// <summary>
			/// True if PLL is locked for Rf, false after a frequency change and the unlock.
			/// </summary>
			public bool PllLocked { get; internal set; }

			/// <summary>
			/// True if operation is running that do not allows send commands.
			/// Mainly the upgrade and data transfer in both directions.
			/// </summary>
			public bool IsBusy { get; internal set; }

			/// <summary>
			/// True if remote scan is running.
			/// </summary>
			public bool IsScanRunning { get; internal set; }

			/// <summary>
			/// True if Scan data is available, false otherwise.
			/// </summary>
			public bool IsScanData { get; internal set; }

			/// <summary>
			/// Led state.
			/// </summary>
			public LedColor LedOn { get; internal set; }

			/// <summary>
			/// Led RF values.
			/// </summary>
			public LedColor LedRf { get; internal set; }

			/// <summary>
			///  RSSI value for the A antenna in dBm.
			/// </summary>
			public int RssiA { get; internal set; }

			/// <summary>
			/// RSSI value for the B antenna in dBm.
			/// </summary>
			public int RssiB { get; internal set; }
		}

		/// <summary>
		/// For non scan.
		/// </summary>
		public class NoScanData
		{
			/// <summary>
			/// Rx A status. True when ON.
			/// </summary>
			public bool RxA { get; internal set; }

			/// <summary>
			/// Rx B status. True when ON.
			/// </summary>
			public bool RxB { get; internal set; }

			/// <summary>
			/// Line Out general status. True when ON - at least one out is on.
			/// </summary>
			public bool LineOutActive { get; internal set; }

			/// <summary>
			/// Headphone Out general status. True when ON - at least one out is on.
			/// </summary>
			public bool HeadPhoneOutActive { get; internal set; }

			/// <summary>
			/// True if selected subcarrier test is enabled.
			/// </summary>
			public bool TsqActive { get; internal set; }

			/// <summary>
			/// True if selected subcarrier is detected on enabled Rx.
			/// </summary>
			public bool TsqDetected { get; internal set; }

			public bool CalToneOn { get; internal set; }

			/// <summary>
			/// True if Battery monitoring is on.
			/// </summary>
			public bool BatteryActive { get; internal set; }

			/// <summary>
			/// True if Battery value are valid.
			/// </summary>
			public bool BatteryValid { get; internal set; }

			/// <summary>
			/// Raw value of Audio dev RMS%.
			/// </summary>
			public int AudioDevLevel { get; internal set; }

			/// <summary>
			/// Raw value of Audio dev Peak%.
			/// </summary>
			public int AudioDevPeak { get; internal set; }

			/// <summary>
			/// Raw level of device Battery.
			/// </summary>
			public int DeviceBatteryLevel { get; internal set; }

			/// <summary>
			/// Raw level of transmitter device Battery.
			/// </summary>
			public int TrasmitterBatteryLevel { get; internal set; }

			/// <summary>
			/// Percentage level of device Battery.
			/// </summary>
			public int DeviceBatteryPercentage { get; internal set; }

			/// <summary>
			/// Percentage level of transmitter device Battery.
			/// </summary>
			public int TrasmitterBatteryPercentage { get; internal set; }
		}

		/// <summary>
		/// For scan.
		/// </summary>
		public class ScanData
		{
			/// <summary>
			/// Frequency in Hz.
			/// </summary>
			public int Freq { get; internal set; }
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Common part form NoScan and Scan.
		/// </summary>
		public CommonData Common;

		/// <summary>
		/// Scan data.
		/// </summary>
		public ScanData Scan { get; private set; }

		/// <summary>
		/// NoScan data.
		/// </summary>
		public NoScanData NoScan { get; private set; }

		#endregion

		#region Ctor

		/// <summary>
		/// Status constructor.
		/// </summary>
		/// <param name="endianness">Endianness of the numeric properties.</param>
		public Status(WDevice.Endianness endianness)
			: base(endianness)
		{
			Common = new CommonData();
			NoScan = new NoScanData();
			Scan = new ScanData();
		}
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
				throw new MsgPayloadSizeException("Status: null payload data.");
			}
			// Only the common four bytes are checked here. The scan or no-scan tail is checked
			// after the flag byte tells which layout follows.
			if (data.Length - index < COMMON_PAYLOAD_SIZE)
			{
				throw new MsgPayloadSizeException("Status: invalid payload data length.");
			}

			byte b = data[index++];
			Common.EventsPending = ((b & 0x01) != 0);
			Common.ErrorsPending = ((b & 0x02) != 0);
			Common.PllLocked = (b & 0x04) != 0;
			Common.IsBusy = (b & 0x08)!=0;
			Common.IsScanRunning = (b & 0x10) != 0;
			Common.IsScanData = (b & 0x20) != 0;

			b = data[index++];
			// The low two bits hold the power LED colour and the next two bits hold the RF LED
			// colour.
			Common.LedOn = (LedColor)(b & 0x03);
			Common.LedRf = (LedColor)((b & 0x0C) >> 2);

			// The RSSI bytes are signed, so raw 0xB0 reads as -80 dBm.
			Common.RssiA = (sbyte)data[index++];
			Common.RssiB = (sbyte)data[index++];

			// The scan flag decides the layout of the rest of the payload, so only one of Scan or
			// NoScan is refreshed per message and the other keeps its earlier values.
			if (Common.IsScanRunning)
			{
				// Check the payload size.
				if (data.Length - index < SCAN_PAYLOAD_SIZE)
				{
					throw new MsgPayloadSizeException("Status scan: invalid payload data length.");
				}
				// The frequency is decoded with the endianness passed to the constructor, starting
				// right after the four common bytes.
				Scan.Freq = ChMem.GetFreqFromMsgPayload(data, index, 250, _endianness);
            }
            else
			{
			// Check the payload size.
				if (data.Length - index < NO_SCAN_PAYLOAD_SIZE)
				{
					throw new MsgPayloadSizeException("Status no scan: invalid payload data length.");
				}

				b = data[index++];
				NoScan.RxA = (b & 0x01) != 0;
				NoScan.RxB = (b & 0x02) != 0;
				NoScan.LineOutActive = (b & 0x04) != 0;
				NoScan.HeadPhoneOutActive = (b & 0x08) != 0;
				NoScan.TsqActive = (b & 0x10) != 0;
				NoScan.TsqDetected = (b & 0x20) != 0;
				NoScan.CalToneOn = (b & 0x40) != 0;
				NoScan.BatteryActive = (b & 0x80) != 0;

				b = data[index++];
				NoScan.BatteryValid = (b & 0x01) != 0;

				// The RMS reading is scaled by 1.414 before the percent conversion, so it lands on
				// the same scale as the peak reading on the next line.
				NoScan.AudioDevLevel = CalculateDevPerc((int)(ExtractUInt16(data, ref index) * 1.414));
				NoScan.AudioDevPeak = CalculateDevPerc(ExtractUInt16(data, ref index));

				NoScan.DeviceBatteryLevel = data[index++];
				NoScan.TrasmitterBatteryLevel = data[index++];

				// Levels 0 to 7 map to eighths of full charge, rounded down: level 3 gives 50 and
				// level 7 gives 100. Any other value resets both level and percent to 0.
				switch (NoScan.DeviceBatteryLevel)
				{
					case 0:
						NoScan.DeviceBatteryPercentage = 12;
						break;
					case 1:
						NoScan.DeviceBatteryPercentage = 25;
						break;
					case 2:
						NoScan.DeviceBatteryPercentage = 37;
						break;
					case 3:
						NoScan.DeviceBatteryPercentage = 50;
						break;
					case 4:
						NoScan.DeviceBatteryPercentage = 62;
						break;
					case 5:
						NoScan.DeviceBatteryPercentage = 75;
						break;
					case 6:
						NoScan.DeviceBatteryPercentage = 87;
						break;
					case 7:
						NoScan.DeviceBatteryPercentage = 100;
						break;
					default:
						NoScan.DeviceBatteryLevel = 0;
						NoScan.DeviceBatteryPercentage = 0;
						break;
				}

				switch (NoScan.TrasmitterBatteryLevel)
				{
					case 0:
						NoScan.TrasmitterBatteryPercentage = 12;
						break;
					case 1:
						NoScan.TrasmitterBatteryPercentage = 25;
						break;
					case 2:
						NoScan.TrasmitterBatteryPercentage = 37;
						break;
					case 3:
						NoScan.TrasmitterBatteryPercentage = 50;
						break;
					case 4:
						NoScan.TrasmitterBatteryPercentage = 62;
						break;
					case 5:
						NoScan.TrasmitterBatteryPercentage = 75;
						break;
					case 6:
						NoScan.TrasmitterBatteryPercentage = 87;
						break;
					case 7:
						NoScan.TrasmitterBatteryPercentage = 100;
						break;
					// An out-of-range transmitter level also clears BatteryValid, even if the flag
					// byte had set it. An out-of-range device level does not clear it.
					default:
						NoScan.BatteryValid = false;
						NoScan.TrasmitterBatteryLevel = 0;
						NoScan.TrasmitterBatteryPercentage = 0;
						break;
				}
			}
		}
		#endregion
		private int CalculateDevPerc(int value)
		{
			// Scales a raw deviation reading to percent, rounded to the nearest integer: 18880
			// gives 96, 9440 gives 48, 0 gives 0.
			return (int)Math.Round((value * 96d / 18880d), 0);
		}

	}
}
