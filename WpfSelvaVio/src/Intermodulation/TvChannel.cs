using System.Collections.Generic;
using Brarolio.Core.Data;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// One TV channel of a ChTvRange, frequencies in MHz.
    /// </summary>
    public class TvChannel
    {
        public int Index { get; }
        public string Label { get; }
        public double StartFrequency { get; }
        public double StopFrequency { get; }

        public TvChannel(int index, double startFrequency, double stopFrequency)
        {
            Index = index;
            Label = index.ToString();
            StartFrequency = startFrequency;
            StopFrequency = stopFrequency;
        }
    }

    public partial class ChTvRange
    {
        /// <summary>
        /// Whether the intermodulation calculation takes the channels of this block.
        /// </summary>
        public bool UsedForFrequencyCalculation { get; set; } = true;

        /// <summary>
        /// Allowed sub-ranges in Hz; null when the whole block is allowed.
        /// </summary>
        public List<Range<int>> AllowedRanges { get; set; }

        public List<TvChannel> Channels
        {
            get
            {
                var channels = new List<TvChannel>();
                for (int start = Start, index = FirstChannel; start + Step <= Stop; start += Step, index++)
                    channels.Add(new TvChannel(index, start, start + Step));
                return channels;
            }
        }
    }

    public partial class ChTvRegion
    {
        public string Name { get { return Region.ToString(); } }
    }
}
