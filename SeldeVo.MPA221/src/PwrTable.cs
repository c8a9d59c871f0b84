namespace SeldeVo.MPA221
{
	using System;
	using System.Collections.Generic;

	using Norberio.Common;
	using Norberio.Common.Exceptions;

	/// <summary>
	/// Power table class.
	/// </summary>
	public class PwrTable : DeviceData, ISetFromPayload
	{
		/// <summary>
		/// Power table size.
		/// </summary>
		public const int TAB_SIZE = 16;

		/// <summary>
		/// Payload data size.
		/// </summary>
		public const int PAYLOAD_SIZE = 32;

		/// <summary>
		/// Local payload size (items 2..4).
		/// </summary>
		private const int PAYLOAD_SIZE2 = 3;

		/// <summary>
		/// Power table values.	[dBm]
		/// </summary>
		public List<int> Values;

		/// <summary>
		/// Gets maximum power value from the table.
		/// </summary>
		public int MaxPower { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PwrTable" /> class.
		/// </summary>
		/// <param name="endiannes">Endianness.</param>
		public PwrTable(WDevice.Endianness endiannes)
			: base(endiannes)
		{
			Values = new List<int>();

			for (int i = 0; i < PwrTable.TAB_SIZE; i += 1)
			{
				Values.Add(0);
			}
		}

		/// <summary>
		/// Fills power table from payload data.
		/// </summary>
		/// <param name="data">Payload data.</param>
		/// <param name="index">Valid data index value (data[index]).</param>
		/// <exception cref="MsgPayloadSizeException">Invalid payload data.</exception>
		public void SetFromPayload(byte[] data, int index)
		{
			if (data == null)
			{
				throw new MsgPayloadSizeException("Pwr: null payload data.");
			}
			else if (data.Length < PwrTable.PAYLOAD_SIZE)
			{
				throw new MsgPayloadSizeException("Pwr: invalid payload data length.");
			}

			// Clearing drops the TAB_SIZE zero placeholders, so after this call Values.Count
			// equals the number of nonzero entries.
			Values.Clear();

			for (int i = 0; i < PwrTable.TAB_SIZE; i += 1)
			{
				if (WDevice.NeedArrayReverse(_endianness))
				{
					// The reversal is done in place, so the caller's buffer is changed; handing
					// the same array in a second time flips those bytes back.
					Array.Reverse(data, index, sizeof(UInt16));
				}

				UInt16 val = BitConverter.ToUInt16(data, index);
				// The first zero entry ends the table, so Values then holds fewer than TAB_SIZE
				// items and later entries are never read.
				if (val <= 0)
				{
					break;
				}
				else
				{
					Values.Add(val);
					index += sizeof(UInt16);
					// MaxPower takes the last nonzero value read, which is the highest only when
					// the device sends levels in rising order.
					this.MaxPower = val;
				}
			}
		}

		/// <summary>
		/// Fills one power table value from payload data.
		/// </summary>
		/// <param name="data">Payload data.</param>
		/// <param name="index">Valid data index value (data[index]).</param>
		/// <exception cref="MsgPayloadSizeException">Invalid payload data.</exception>
		public void SetFromPayload2(byte[] data, int index)
		{
			if (data == null)
			{
				throw new MsgPayloadSizeException("Pwr: null payload data.");
			}
			else if ((data.Length - index) < PwrTable.PAYLOAD_SIZE2)
			{
				throw new MsgPayloadSizeException("Pwr: invalid payload data length.");
			}

			byte n = ExtractUInt8(data, ref index);
			// An out-of-range slot number is silently ignored; because Values[n] is written by
			// position, a list shortened by SetFromPayload is first padded with zeros up to slot n.
			if (n < TAB_SIZE)
			{
				UInt16 val = ExtractUInt16(data, ref index);
				if (val > 0)
				{
					while (Values.Count <= n)
					{
						Values.Add(0);
					}

					Values[n] = val;
					int max = 0;
					foreach (int v in Values)
					{
						if (v > max)
						{
							max = v;
						}
					}

					this.MaxPower = max;
				}
			}
		}
	}
}
