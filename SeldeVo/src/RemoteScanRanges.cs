/*
 * A list of frequency ranges that moves a frequency to a nearby range edge. Each search scans the
 * list in stored order. The examples use ranges [100,200] and [300,400], in that order. A
 * frequency inside any range is returned unchanged.
 */
using System.Collections.Generic;

namespace SeldeVo
{
    public class RemoteScanRanges : List<RemoteScanRange>
    {
        public bool IsFreqInRange(int freqHz)
        {
            foreach (RemoteScanRange range in this)
            {
                if (range.IsFreqInRange(freqHz))
                    return true;
            }
            return false;
        }
        public int MinFreqHz
        {
            get
            {
                // An empty list returns int.MaxValue here and int.MinValue from MaxFreqHz.
                int r = int.MaxValue;
                foreach (RemoteScanRange range in this)
                {
                    if (range.MinFreqHz < r)
                        r = range.MinFreqHz;
                }
                return r;
            }
        }
        public int MaxFreqHz
        {
            get
            {
                int r = int.MinValue;
                foreach (RemoteScanRange range in this)
                {
                    if (range.MaxFreqHz > r)
                        r = range.MaxFreqHz;
                }
                return r;
            }
        }
        public int FindGreaterFreq(int freq)
        {
            if (IsFreqInRange(freq))
                return freq;
            // Returns the first range minimum at or above freq: 250 gives 300. If none is found,
            // the last range's minimum is returned, so 450 gives 300. An empty list throws.
            foreach (RemoteScanRange range in this)
            {
                if (range.MinFreqHz >= freq)
                    return range.MinFreqHz;
            }
            return this[Count - 1].MinFreqHz;
        }
        public int FindLesserFreq(int freq)
        {
            if (IsFreqInRange(freq))
                return freq;
            // Returns the maximum of the last range that lies below freq: 250 gives 200. If none
            // is found, it falls back to the first range's maximum, so 50 gives 200.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (freq > this[i].MaxFreqHz)
                    return this[i].MaxFreqHz;
            }
            return this[0].MaxFreqHz;
        }
        public int FindBestMaximum(int freq)
        {
            if (IsFreqInRange(freq))
                return freq;
            for (int i = 0; i < Count; i++)
            {
                // The first range is never chosen inside the loop: 450 gives 400, while 250 and 50
                // fall back to 200.
                if (freq > this[i].MaxFreqHz && i > 0)
                    return this[i].MaxFreqHz;
            }
            return this[0].MaxFreqHz;
        }
        public int FindBestMinimum(int freq)
        {
            if (IsFreqInRange(freq))
                return freq;
            // Returns the minimum of the range after the first gap above freq: 250 gives 300 and
            // 50 gives 100.
            for (int i = 1; i < Count; i++)
            {
                if (freq > this[i - 1].MaxFreqHz)
                    return this[i].MinFreqHz;
            }
            return this[0].MinFreqHz;
        }
    }
}
