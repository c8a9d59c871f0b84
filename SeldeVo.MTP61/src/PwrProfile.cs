using Norberio.Common;

using System.Collections.Generic;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Power Profile item.
    /// </summary>
    public class PwrProfileItem
    {
        /// <summary>
        ///  Frequency Range.
        /// </summary>
        public FreqRange Range { get; internal set; }
        /// <summary>
        /// Power in mW.
        /// </summary>
        public int Power { get; internal set; }
    }

    /// <summary>
    /// MTP61 Power Profile.
    /// </summary>
    public class PwrProfile : DeviceData, ISetFromPayload
    {
        private const int HEADER_SIZE = 14;
        private const int ITEMS_NUM = 20;
        /// <summary>
        /// 14 header bytes plus 20 entries of 6 bytes (4-byte frequency, 2-byte power) make 134
        /// bytes.
        /// </summary>
        private const int MIN_PAYLOAD_SIZE = HEADER_SIZE + 20 * 6;

        private class PwrData
        {
            internal ushort pwr;
            internal uint freq;
        }

        /// <summary>
        /// True if the item is valid.
        /// </summary>
        public bool IsValid { get; private set; }
        /// <summary>
        /// True if the item is visible.
        /// </summary>
        public bool IsVisible { get; private set; }
        /// <summary>
        /// True if stay under limit.
        /// </summary>
        public bool StayUnderLimit { get; private set; }
        /// <summary>
        /// This profile name.
        /// </summary>
        public Name Name { get; private set; }
        /// <summary>
        /// Frequency step.
        /// </summary>
        public int FreqStep { get; internal set; }
        /// <summary>
        /// Minimum range frequency;
        /// </summary>
        public int MinimumRangeFreq { get; internal set; }
        /// <summary>
        /// Maximum range frequency.
        /// </summary>
        public int MaximumRangeFreq { get; internal set; }
        /// <summary>
        /// Pwr Profile items.
        /// </summary>
        public List<PwrProfileItem> Items;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="endianness">Device endianness.</param>
        public PwrProfile(WDevice.Endianness endianness) : base(endianness)
        {
            Name = new Name(12);
            Items = new List<PwrProfileItem>();
        }

        /// <summary>
        ///  Fill PwrProfile from the raw payload.
        /// </summary>
        /// <param name="data"> Byte array containing the raw payload data, coherent with the endianness.</param>
        /// <param name="index"> Index of the first payload data in byte array.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "PwrProfile: null payload data.");
            DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "PwrProfile: invalid payload data length.");

            // The name takes Name.Size bytes. After it come one property byte and one reserved
            // byte.
            Name.SetFromPayload(data, index);
            index += Name.Size;

            byte props = data[index++];
            IsValid = (props & 0x1) != 0;
            IsVisible = (props & 0x2) != 0;
            StayUnderLimit = (props & 0x4) != 0;
            index++; // 1 reserved byte

            PwrData[] pwrData = new PwrData[ITEMS_NUM];
            int i = 0;
            // Reads up to 20 entries but stops once fewer than 6 bytes remain. Afterwards i is the
            // number of entries actually read.
            while (i < ITEMS_NUM && data.Length - index >= 6)
            {
                pwrData[i++] = new PwrData
                {
                    freq = ExtractUInt32(data, ref index),
                    pwr = ExtractUInt16(data, ref index)
                };
            }

            Items.Clear();
            int startFreq;
            int endFreq;
            // Each entry's frequency is the inclusive upper bound of its range. The lower bound is
            // the previous bound plus FreqStep, and the first starts at MinimumRangeFreq. For
            // example, with step 25 and entries 500 and 600 the ranges are Min..500 and 525..600.
            // FreqStep and MinimumRangeFreq are not set here, so they need values before this
            // runs.
            for (int j = 0; j < i; j++)
            {
                // Frequency value = 0 marks the last item
                if (pwrData[j].freq == 0)
                {
                    // Entries after the first zero frequency are ignored, even when non-zero.
                    break;
                }

                if (j == 0)
                {
                    startFreq = MinimumRangeFreq;
                }
                else
                {
                    // The unsigned frequency is cast to int, so values above int.MaxValue wrap
                    // negative.
                    startFreq = (int)(pwrData[j - 1].freq + FreqStep);
                }
                endFreq = (int)pwrData[j].freq;

                Items.Add(new PwrProfileItem
                {
                    Power = pwrData[j].pwr,
                    Range = new FreqRange(_endianness, FreqRange.Unit.MHZ)
                    {
                        Min = startFreq,
                        Max = endFreq,
                    }
                });
            }
        }

        /// <summary>
        /// Gets the output power assigned to the input frequency
        /// </summary>
        /// <param name="freqHz">
        /// The queried frequency.
        /// </param>
        /// <returns>
        /// The power associated to the queried frequency.
        /// </returns>
        public int GetMaxPowerOnFreq(int freqHz)
        {
            // Bounds are inclusive and the first matching range wins. Returns 0 when Items is
            // empty or no range contains the frequency.
            foreach (var value in Items)
            {
                if (freqHz >= value.Range.Min && freqHz <= value.Range.Max)
                {
                    return value.Power;
                }
            }
            return 0;
        }
    }
}
