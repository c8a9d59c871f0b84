/*
 * Holds the fixed filters that a band-pass unit reports, keyed by slot number. Each slot's reply
 * is decoded into a FixedFilter and stored only when its frequency range passes IsRangeValid. Num
 * caps which slot numbers are accepted, and it starts at 0, so nothing is stored until Num is
 * raised. GetFromActivationCode searches the stored filters by their code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using static SeldeVo.WDevice;

namespace SeldeVo.MFLC
{
    public class FixedFilter
    {
        public int MinFreq { get; internal set; }

        public int MaxFreq { get; internal set; }

        public double Attenuation { get; internal set; }

        public int Code { get; internal set; }

        /// <summary>
        /// A range is valid only when 0 &lt; MinFreq &lt; MaxFreq &lt; 5000. For example, 100 to
        /// 200 passes, while 200 to 200, 0 to 200 and 100 to 5000 all fail.
        /// </summary>
        public bool IsRangeValid()
        {
            if (MinFreq <= 0)
            {
                return false;
            }

            // Maximum Frequency is invalid
            if (MaxFreq >= 5000)
            {
                return false;
            }

            //IF the minimum frequency is larger or equal to the maximum frequency
            //return false as the range is not valid.
            if (MinFreq >= MaxFreq)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Keys are the slot numbers read from byte 0 of each reply. Values are the decoded filters.
    /// </summary>
    public class FixedFilters : Dictionary<int, FixedFilter>, ISetFromPayload
    {
        protected Endianness _endianness;


        #region "Properties"

        /// <summary>
        /// Upper bound on accepted slot numbers. A reply for slot key is parsed only when key &lt;
        /// Num.
        /// </summary>
        internal int Num { get; set; }

        #endregion

        #region "Initialization"

        public FixedFilters(Endianness endianness)
        {
            _endianness = endianness;
            this.Num = 0;
        }

        #endregion


        #region "Public Methods"

        /// <summary>
        /// Linear scan of the values. Returns the first filter with a matching Code in dictionary
        /// enumeration order, or null if none matches.
        /// </summary>
        public FixedFilter GetFromActivationCode(int code)
        {
            foreach (var item in this.Values)
            {
                if (item.Code == code)
                {
                    return item;
                }
            }

            return null;
        }

        #endregion

        #region "ISetFromPayload implementation"

        /// <summary>
        /// Payload layout: slot byte, signed code byte, MinFreq and MaxFreq as 16-bit values, then
        /// a signed attenuation byte in tenths of a dB. index is advanced past each field as it is
        /// read.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            //Get the control code from the first byte of the payload.
            int key = data[index++];


            if (key < Num)
            {
                var filter = new FixedFilter();

                filter.Code = (sbyte)(data[index++]);

                // When a swap is needed, both 16-bit fields are reversed in the caller's array
                // itself. The payload bytes therefore differ after this call.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                }

                filter.MinFreq = BitConverter.ToUInt16(data, index);
                index += 2;

                filter.MaxFreq = BitConverter.ToUInt16(data, index);
                // For example, an attenuation byte of 0xF6 is read as -10 and gives -1.0 dB.
                index += 2;

                //Attenuation in dB.
                filter.Attenuation = Math.Round((sbyte)(data[index]) / 10.0, 1);

                //Validate the range, as it is possible two of the filters are faulty a good filter might be available.
                var isRangeValid = filter.IsRangeValid();
                // A filter with an invalid range is dropped and leaves any earlier entry for that
                // slot unchanged. A valid one adds the slot or replaces the existing entry.
                if (isRangeValid)
                {
                    if (this.ContainsKey(key))
                    {
                        this[key] = filter;
                    }
                    else
                    {
                        this.Add(key, filter);
                    }
                }
            }
        }

        #endregion
    }
}
