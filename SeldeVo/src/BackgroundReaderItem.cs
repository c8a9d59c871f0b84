/*
 * Holds one periodic read request and counts down in 100 ms ticks to tell BackgroundReader when
 * the request is due.
 */
using System;

namespace SeldeVo
{
    public class BackgroundReaderItem
    {
        /// <summary>
        /// Number of ticks per period: the period in milliseconds divided by 100 and rounded.
        /// Math.Round sends halves to the even number, so 250 gives 2 and 350 gives 4.
        /// </summary>
        readonly int PRESCALER;
        int _prescaler;

        public byte Group { get; internal set; }

        public byte Code { get; internal set; }

        public byte[] Params { get; internal set; }

        public int ReadPeriod { get; internal set; }

        public BackgroundReaderItem(byte group, byte code, int period, byte[] param = null)
        {
            Group = group;
            Code = code;
            ReadPeriod = period;
            Params = param;
            PRESCALER = (int)Math.Round((ReadPeriod/100.0), 0);
            _prescaler = PRESCALER;
        }

        /// <summary>
        /// Items created without a group get group 0xFF.
        /// </summary>
        public BackgroundReaderItem(byte code, int period, byte[] param = null) : this(0xFF, code, period, param) { }

        internal bool IsElapsed
        {
            get
            {
                // Periods of 50 ms or less give a prescaler of 0, which is never decremented, so
                // such an item is never reported as due.
                if (_prescaler > 0)
                {
                    if (--_prescaler == 0)
                    {
                        _prescaler = PRESCALER;
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
