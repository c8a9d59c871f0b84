using System.Collections.Generic;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// One block of TV channels of equal width: channel FirstChannel starts at Start MHz, the next
    /// one Step MHz higher, up to Stop MHz (exclusive).
    /// </summary>
    public partial class ChTvRange
    {
        public int Start { get; }
        public int Stop { get; }
        public int Step { get; }
        public int FirstChannel { get; }

        public ChTvRange(int start, int stop, int step, int firstChannel)
        {
            Start = start;
            Stop = stop;
            Step = step;
            FirstChannel = firstChannel;
        }
    }

    /// <summary>
    /// The TV channel plan of one region.
    /// </summary>
    public partial class ChTvRegion
    {
        public Region Region { get; }
        public List<ChTvRange> ChTvRanges { get; }

        public ChTvRegion(Region region, List<ChTvRange> chTvRanges)
        {
            Region = region;
            ChTvRanges = chTvRanges;
        }
    }

    /// <summary>
    /// TV channel plans (UHF) of the regions the scan window offers; the scan span of a region is
    /// the span of its plan.
    /// </summary>
    public static class ChTvMgr
    {
        private static readonly Dictionary<Region, ChTvRegion> _regions = new Dictionary<Region, ChTvRegion>()
        {
            { Region.Europe, new ChTvRegion(Region.Europe, new List<ChTvRange> { new ChTvRange(470, 862, 8, 21) }) },
            { Region.America, new ChTvRegion(Region.America, new List<ChTvRange> { new ChTvRange(470, 698, 6, 14) }) },
            { Region.China, new ChTvRegion(Region.China, new List<ChTvRange> { new ChTvRange(470, 566, 8, 13), new ChTvRange(606, 958, 8, 25) }) },
            { Region.Japan, new ChTvRegion(Region.Japan, new List<ChTvRange> { new ChTvRange(470, 710, 6, 13) }) },
            { Region.Australia, new ChTvRegion(Region.Australia, new List<ChTvRange> { new ChTvRange(526, 820, 7, 28) }) },
        };

        /// <summary>
        /// Null for a region without a channel plan.
        /// </summary>
        public static ChTvRegion GetRegionById(Region region)
        {
            _regions.TryGetValue(region, out ChTvRegion chTvRegion);
            return chTvRegion;
        }

        /// <summary>
        /// A region without a plan gets the European span.
        /// </summary>
        public static double GetScanMinFrequency(Region region)
        {
            List<ChTvRange> ranges = (GetRegionById(region) ?? _regions[Region.Europe]).ChTvRanges;
            return ranges[0].Start;
        }

        public static double GetScanMaxFrequency(Region region)
        {
            List<ChTvRange> ranges = (GetRegionById(region) ?? _regions[Region.Europe]).ChTvRanges;
            return ranges[ranges.Count - 1].Stop;
        }

        /// <summary>
        /// The channel number of the channel holding freqMHz, as text; empty outside the plan.
        /// </summary>
        public static string GetChTv(Region region, int freqMHz)
        {
            ChTvRegion chTvRegion = GetRegionById(region);
            if (chTvRegion != null)
            {
                foreach (ChTvRange range in chTvRegion.ChTvRanges)
                {
                    if (freqMHz >= range.Start && freqMHz < range.Stop)
                        return (range.FirstChannel + (freqMHz - range.Start) / range.Step).ToString();
                }
            }
            return "";
        }
    }
}
