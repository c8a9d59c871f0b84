using System.Collections.Generic;

namespace SeldeVo.MTP60
{
    /// <summary>
    /// MTP60 power profile: the MTP61 profile, whose items hold the narrow band powers, plus a
    /// second table of the same frequency and power entries for the wide modulation band.
    /// </summary>
    public class PwrProfile : MTP61.PwrProfile
    {
        private const int ITEMS_NUM = 20;

        /// <summary>
        /// Wide band items, built from the second data list parameter of the profile.
        /// </summary>
        public List<MTP61.PwrProfileItem> WideItems { get; private set; } = new List<MTP61.PwrProfileItem>();

        public PwrProfile(WDevice.Endianness endianness) : base(endianness) { }

        /// <summary>
        /// Reads up to 20 entries of a 4-byte upper frequency and a 2-byte power; a zero frequency
        /// ends the table. Ranges follow each other as in SetFromPayload.
        /// </summary>
        public void SetFromPayload2(byte[] data, int index)
        {
            WideItems.Clear();
            int startFreq = MinimumRangeFreq;
            for (int i = 0; i < ITEMS_NUM && data.Length - index >= 6; i++)
            {
                int endFreq = (int)ExtractUInt32(data, ref index);
                int pwr = ExtractUInt16(data, ref index);
                if (endFreq == 0)
                {
                    break;
                }
                WideItems.Add(new MTP61.PwrProfileItem { Power = pwr, Range = new FreqRange(_endianness, FreqRange.Unit.MHZ) { Min = startFreq, Max = endFreq } });
                startFreq = endFreq + FreqStep;
            }
        }

        public bool IsNarrowModAllowed(int freqHz)
        {
            return GetMaxPowerOnFreq(freqHz) > 0;
        }

        public bool IsWideModAllowed(int freqHz)
        {
            foreach (var item in WideItems)
            {
                if (freqHz >= item.Range.Min && freqHz <= item.Range.Max)
                {
                    return item.Power > 0;
                }
            }
            return false;
        }
    }
}
