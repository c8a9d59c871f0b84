/*
 * Decodes a filter payload into flag bits and a frequency range in MHz, and exposes the tunable
 * and IFB states straight from those flags.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo.BFLx2
{
    public class RfFilter : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Minimum number of bytes SetFromPayload needs from the start index.
        /// </summary>
        internal const int PAYLOAD_SIZE = 0x05;

        public FreqRange Range { get; private set; }
        public int SelectionIndex { get; internal set; }
        public FilterFlags Flags { get; private set; }

        /// <summary>
        /// Range is built with this unit's endianness, so it decodes with the same byte order.
        /// </summary>
        public RfFilter(WDevice.Endianness endianness) : base(endianness)
        {
            Flags = new FilterFlags();
            Range = new FreqRange(_endianness, FreqRange.Unit.MHz);
        }

        /// <summary>
        /// Throws when fewer than PAYLOAD_SIZE bytes remain from index; for example, a 6-byte array
        /// read at index 2 leaves 4 bytes and is rejected.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            // Layout is one flag byte followed by the frequency range read by FreqRange.
            if (data.Length - index < PAYLOAD_SIZE) throw new ArgumentOutOfRangeException("Invalid payload size for RfFilter");

            Flags.SetFromPayload(data, index);
            // The range starts one byte after the flags.
            index++;
            Range.SetFromPayload(data, index);
        }

        public bool IsTunable { get { return Flags.IsTunable; } }
        public bool IsIfb { get { return Flags.IsIfbMode; } }


    }
}
