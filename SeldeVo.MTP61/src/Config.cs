using Norberio.Common;

using System.Collections.Generic;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Config, i.e. the device resources details.
    /// </summary>
    public class Config : DeviceData, ISetFromPayload
    {
        internal const int MIN_PAYLOAD_SIZE = 7;
        /// <summary>
        /// Number of Tx Units.
        /// </summary>
        public int TxNum { get; private set; }
        /// <summary>
        /// Number of Rx Units.
        /// </summary>
        public int RxNum { get; private set; }
		/// <summary>
		/// Number of Groups.
		/// </summary>
		public int GrNum { get; private set; }
		/// <summary>
		/// Number of Channels per group.
		/// </summary>
		public int ChNum { get; private set; }
		/// <summary>
		/// Frequency resolution as MHz PLL step (14-bit left-shift).
		/// </summary>
		public int PllStep { get; private set; }
		/// <summary>
		/// Number of list entries.
		/// </summary>
		public int BandsNum { get; private set; }
		/// <summary>
		/// Bands range.
		/// </summary>
		public List<FreqRange> Ranges;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="endianness">Device endianness.</param>
		public Config(WDevice.Endianness endianness) : base(endianness)
        { }

        /// <summary>
        /// Fill Config from the raw payload.
        /// </summary>
        /// <param name="data"> Byte array containing the raw payload data, coherent with the endianness.</param>
        /// <param name="index"> Index of the first payload data in byte array.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Config: null payload data.");
            DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "Config: invalid payload data length.");

            // Fields come in a fixed order: four one-byte counts, a 32-bit PLL step in device byte
            // order, then a one-byte band count.
            TxNum = ExtractUInt8(data, ref index);
            RxNum = ExtractUInt8(data, ref index);
            GrNum = ExtractUInt8(data, ref index);
            ChNum = ExtractUInt8(data, ref index);
            PllStep = ExtractInt32(data, ref index);
            BandsNum = ExtractUInt8(data, ref index);
            // The list instance is reused across calls. Clear drops the ranges of any earlier
            // payload.
            if (Ranges == null)
            {
                Ranges = new List<FreqRange>();
            }
            Ranges.Clear();
            // MTP2.1.2 delivers the frequency in unsigned integer instead of an FP number
            FreqRange.Unit freqUnit = (data.Length - index == BandsNum * 4) ? FreqRange.Unit.MHZ : FreqRange.Unit.HZ;
            // The unit is chosen from the bytes left after the header. Exactly 4 bytes per band
            // means two 16-bit MHz limits; any other length means 8-byte entries of two 32-bit Hz
            // limits. For example, 3 bands with 12 bytes left gives MHz, and with 24 bytes left Hz.
            for (int i = 0; i < BandsNum; i++)
            {
                Ranges.Add(new FreqRange(_endianness, freqUnit));
                Ranges[i].SetFromPayload(data, index);
                // The stride must match the unit picked above, or every following range is read
                // misaligned.
                index += (freqUnit == FreqRange.Unit.MHZ) ? 4 : 8;
            }
        }
    }
}
