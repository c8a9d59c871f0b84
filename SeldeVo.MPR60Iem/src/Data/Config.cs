using System;
using System.Collections.Generic;

using Norberio.Common;
using Norberio.Common.Data;

namespace SeldeVo.MPR60Iem.Data
{
    /// <summary>Contains the general configuration of the Receiver.</summary>
    public class Config : DeviceData, ISetFromPayload
    {
        #region Attributes and Properties
        internal const int MIN_PAYLOAD_SIZE = 6;
        #endregion

        #region Constructors and Init
        /// <summary>Creates an instance of Config class.</summary>
        public Config(WDevice.Endianness endianness)
           : base(endianness) {}
        #endregion

        #region Attributes and Properties
        /// <summary>Number of RF groups.</summary>
        public int GrNum { get; private set; }
        /// <summary>Number of Channels per RF group.</summary>
        public int ChNum { get; private set; }
        /// <summary>RF processor PLL step in Hz.</summary>
        public int PllStep { get; private set; }
        /// <summary>Number of allowed TX bands.</summary>
        public int BandsNum { get; private set; }
        /// <summary>List of TX available bands.</summary>
        public List<FreqRange> Ranges;
        #endregion

        #region Methods
        /// <summary>
        /// Sets model properties values from the given payload data.
        /// </summary>
        /// <param name="data">Payload data byte array.</param>
        /// <param name="index">Index of payload data to start reading.</param>
        /// <exception cref="Exceptions.MsgPayloadSizeException">
        /// when payload data does not have the minimum required size.
        /// </exception>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Config: null payload data.");
            DebugAssert.Assert((data.Length - index >= MIN_PAYLOAD_SIZE),
                "Config: invalid payload data length.");

            // Fields are read in wire order, so the index advances after each one: group count,
            // channel count, a 4-byte PLL step, then the band count. With the two count bytes, the
            // step and the band count, the header totals 7 bytes.
            GrNum = ExtractUInt8(data, ref index);
            ChNum = ExtractUInt8(data, ref index);
            PllStep = ExtractInt32(data, ref index);
            BandsNum = ExtractUInt8(data, ref index);

            // The list is kept and cleared rather than replaced, so any holder of the same Ranges
            // instance sees the new contents.
            if (Ranges == null)
            {
                Ranges = new List<FreqRange>();
            }

            Ranges.Clear();

            // Each band takes a fixed 8 bytes after the header. Three bands, for example, start at
            // offsets 7, 15 and 23 from the first byte.
            for (int i = 0; i < BandsNum; i++)
            {
                // Each band is added before it is filled, so Ranges[i] is always the entry just
                // created for this pass.
                Ranges.Add(new FreqRangeBw(_endianness, FreqRange.Unit.MHZ_0_1));
                Ranges[i].SetFromPayload(data, index);
                // SetFromPayload takes the index by value, so it must be advanced here by hand or
                // every band would read the same bytes.
                index += 8;
            }
        }
        #endregion
    }
}
