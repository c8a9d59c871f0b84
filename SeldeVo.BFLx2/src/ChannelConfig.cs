/*
 * Parses a configuration response payload into a `Config` and one channel object per channel. Each
 * object starts with a tag byte and a length byte, and its body is read only when the tag matches:
 * 0x01 for `Config`, 0x02 for a channel. `Config` reads the RF type and channel count, creates
 * that many Tx or Rx channel configs, and, when the body is longer than two bytes, reads the
 * hardware revision, option slots and SFP strings. Each channel is then parsed in turn starting at
 * the end of the `Config` object. The shared index is passed by reference and reset to each
 * object's end, so every object starts right after the previous one.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo.BFLx2
{
    public abstract class ChannelConfig : DeviceData
    {
        /// <summary>
        /// `Wavelength`, `OpticalPower_uW` and `OpticalPower_mW` are two-element arrays.
        /// `OpticalPower_mW` mirrors the microwatt values.
        /// </summary>
        public int[] Wavelength { get; private set; }

        public int[] OpticalPower_uW { get; private set; }
        public double[] OpticalPower_mW { get; private set;}

        /// <summary>
        /// Matches the four 16-bit fields read by `SetFromPayload`: two wavelengths and two power
        /// values, 4 × 2 = 8 bytes.
        /// </summary>
        public const int PAYLOAD_SIZE = 0x8;

        protected ChannelConfig(WDevice.Endianness endianness) : base(endianness) 
        {
            Wavelength = new int[2];
            OpticalPower_uW = new int[2];
            OpticalPower_mW = new double[2];
        }

        public virtual void SetFromPayload(byte[] data, ref int index)
        {
            Wavelength[0] = ExtractUInt16(data, ref index);
            Wavelength[1] = ExtractUInt16(data, ref index);

            OpticalPower_uW[0] = ExtractUInt16(data, ref index);
            OpticalPower_uW[1] = ExtractUInt16(data, ref index);

            // Converts microwatts to milliwatts rounded to one decimal. For example, 1234 µW gives
            // 1.234, which rounds to 1.2 mW.
            for (int i = 0; i < OpticalPower_uW.Length; i++) OpticalPower_mW[i] = Math.Round((OpticalPower_uW[i] / 1000.0), 1);
        }
    }

    public class TxChannelConfig : ChannelConfig
    {
        public RfFilter IfbFilter { get; private set; }
        public System.Collections.Generic.List<RfFilter> Filters { get; private set; }
        /// <summary>
        /// A 2×2 table whose entries stay at -1 unless the payload is long enough to carry the
        /// limits.
        /// </summary>
        public int[][] LaserCurrentLimits { get; private set; }

        public TxChannelConfig(WDevice.Endianness endianness) : base(endianness)
        {
            IfbFilter = new RfFilter(_endianness);
            Filters = new System.Collections.Generic.List<RfFilter>();

            LaserCurrentLimits = new int[2][];

            for (int i = 0; i < 2; i++)
            {
                LaserCurrentLimits[i] = new int[2];
            }

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    LaserCurrentLimits[i][j] = -1;
                }
            }
        }

        /// <summary>
        /// Body layout: the base 8 bytes, a filter count, that many fixed-size `RfFilter` records,
        /// a current-filter byte, the IFB filter, then optionally four 16-bit current limits.
        /// </summary>
        public override void SetFromPayload(byte[] data, ref int index)
        {
            //object is received from Tx version
            int idxObjStart = index;
            byte isTx = ExtractUInt8(data, ref index);
            byte dataLen = ExtractUInt8(data, ref index);
            // The end is the start plus the 2 header bytes plus the body length. For example,
            // start 10 and `dataLen` 30 give an end of 42.
            int idxObjEnd = idxObjStart + 2 + dataLen;

            if (isTx == 0x02)
            {
                base.SetFromPayload(data, ref index);

                byte filtersCount = ExtractUInt8(data, ref index);

                for (int i = 0; i < filtersCount; i++)
                {
                    RfFilter filter = new RfFilter(_endianness) { SelectionIndex = (i) };
                    // `RfFilter.SetFromPayload` takes the index by value, so the index is advanced
                    // by `RfFilter.PAYLOAD_SIZE` by hand right after.
                    filter.SetFromPayload(data, index);
                    Filters.Add(filter);
                    index += RfFilter.PAYLOAD_SIZE;
                }

                //current filter
                ExtractUInt8(data, ref index);

                IfbFilter.SetFromPayload(data, index);
                index += RfFilter.PAYLOAD_SIZE;

                // The condition simplifies to index < end - 2. With end 42, the limits are read
                // only while the index is below 40.
                if (index < idxObjEnd - 0x04 + 0x02)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            LaserCurrentLimits[i][j] = ExtractUInt16(data, ref index);
                        }
                    }
                }
            }

            //Assering that next channel object starts at next byte
            index = idxObjEnd;
        }
    }

    public class RxChannelConfig : ChannelConfig
    {

        public RxChannelConfig(WDevice.Endianness endianness) : base(endianness) { }
        /// <summary>
        /// Rx channels carry only the base wavelength and power fields, and any extra bytes are
        /// skipped through the length byte.
        /// </summary>
        public override void SetFromPayload(byte[] data, ref int index)
        {
            //object is received from Tx version
            int idxObjStart = index;
            byte isTx = ExtractUInt8(data, ref index);
            byte dataLen = ExtractUInt8(data, ref index);
            
            if (isTx == 0x02)
            {
                base.SetFromPayload(data, ref index);

            }

            //Assering that next channel object starts at next byte
            index = idxObjStart + 2 + dataLen;
        }
    }

    public class Config : DeviceData, ISetFromPayload
    {
        /// <summary> The number of option fields available </summary>
        public const int OPTION_NUM = 10;

        private const int OPT_SIZE = 4;

        private const int SFP_DATA_SIZE = 16;  

        /// <summary>
        /// Stays 2 until a payload with tag 0x01 sets it.
        /// </summary>
        public int ChannelsNum { get; private set; } = 2;
        public List<String> Options { get; private set; } = new List<string>();

        public Config (WDevice.Endianness endianness)
            : base(endianness)
        {
        }

        public RfType RfType { get; private set; }
        public byte HwRevBoard { get; private set; }
        public String SfpModel { get; private set; }
        public String SfpType { get; private set; }
        public String SfpWavelength { get; private set; }

        /// <summary>
        /// This public list is cleared and rebuilt only when the tag is 0x01. With any other tag,
        /// the channels from an earlier call are parsed again.
        /// </summary>
        public List<ChannelConfig> ChannelsConfig = new List<ChannelConfig>();

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                return;
            }

            try
            {
                int idxObjStart = index;
                //object is received from Tx version
                byte isTx = ExtractUInt8(data, ref index);
                byte dataLen = ExtractUInt8(data, ref index);
                // Channel objects begin at this offset, not wherever the header parsing stopped.
                int idxObjEnd = 2 + idxObjStart + dataLen;

                if (isTx == 0x01)
                {
                    RfType = (RfType)ExtractUInt8(data, ref index);
                    ChannelsNum = ExtractUInt8(data, ref index);

                    ChannelsConfig.Clear();

                    switch (RfType)
                    {
                        case RfType.TX:
                            for (int i = 0; i < ChannelsNum; i++) ChannelsConfig.Add(new TxChannelConfig(_endianness));
                            break;

                        case RfType.RX:
                            for (int i = 0; i < ChannelsNum; i++) ChannelsConfig.Add(new RxChannelConfig(_endianness));
                            break;

                        default:
                            // An RF type other than `TX` or `RX` leaves the list empty, so no
                            // channels are parsed.
                            ChannelsNum = 0;
                            break;
                    }

                    // The first 2 body bytes hold the RF type and channel count. The extended
                    // fields are read only when the body is longer than that.
                    if (dataLen > 0x02)
                    {
                        //hw_rev_board_rf_opt_revb:U8,
                        HwRevBoard = ExtractUInt8(data, ref index);

                        Options.Clear();

                        for (int idx = 0; idx < OPTION_NUM; idx++)
                        {
                            // Each option sits in a fixed 4-byte slot, and only non-empty strings
                            // are kept.
                            String opt = ExtractString(data, ref index, OPT_SIZE);
                            if (!string.IsNullOrEmpty(opt))
                            {
                                Options.Add(opt);
                            }
                            // Adds the rest of the slot after the string. For example, for "AB"
                            // the index moves 4 - 2 = 2 more bytes, assuming `ExtractString`
                            // advanced it by the string length.
                            index += OPT_SIZE - opt.Length;
                        }

                        //sfp_model:str
                        SfpModel = ExtractString(data, ref index, SFP_DATA_SIZE);
                        // Each SFP string has a fixed 16-byte slot, and the index is padded the
                        // same way as for options.
                        index += (SFP_DATA_SIZE - SfpModel.Length);

                        //sfp_type:str
                        SfpType = ExtractString(data, ref index, SFP_DATA_SIZE);
                        index += (SFP_DATA_SIZE - SfpType.Length);

                        //sfp_waveL:str
                        SfpWavelength = ExtractString(data, ref index, SFP_DATA_SIZE);
                        index += (SFP_DATA_SIZE - SfpWavelength.Length);
                    }
                }

                foreach (ChannelConfig channel in ChannelsConfig)
                {
                    // `idxObjEnd` is passed by reference, so each channel leaves it at the start
                    // of the next one.
                    channel.SetFromPayload(data, ref idxObjEnd);
                }
            }
            catch (Exception ex)
            {
                // Any parsing failure, such as reading past the buffer, is rethrown with the
                // original as the inner exception.
                throw new Exception("Error occurred extracting data from Config response payload.", ex);
            }
        }
    }
}
