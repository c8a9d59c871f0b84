/*
 * Decodes the device's configuration payload: a 16-bit word of expansion-board flags, followed by
 * a count of frequency bands and one FreqRange per band. Each block is read only when enough bytes
 * remain after the current index. When the band block is absent, a single default range is
 * installed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common;
/**
	@file   Config.cs
	@brief  Implmentation of ModularNetwork configuration class.
**/
namespace SeldeVo.MRK16
{
    // =========================================================================
    // Configuration class.
    // =========================================================================
    /*!
        @brief Describe the configuration capabilities of the device.

        This class provides and keeps updated the configuration capabilities of the device.
    */
    public class Config : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 11;

        public bool IsGpioBoardPresent { get; private set; }
        public bool IsPoeBoardPresent { get; private set; }
        public bool IsSfpBoardPresent { get; private set; }
        public bool IsSABoardPresent { get; private set; }
        public ExpBoardType ExpBoard { get; private set; }

        public int BandsNum { get; private set; }
        public List<FreqRange> Ranges;

        public Config(WDevice.Endianness endianness) : base(endianness)
        {
            Ranges = new List<FreqRange>();
        }

        //
        // Methods to Initialize the object fields from device payload.
        //
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Config: null payload data.");

            // The first block needs 2 bytes. Bits 0 to 3 are board-presence flags and bits 4 to 6
            // the expansion board type, e.g. 0x25 sets GPIO and SFP present and ExpBoard to 2.
            // With fewer bytes the flags keep their previous values and index is not advanced.
            if (data.Length - index >= 2)
            { // firmware compatibility
                uint val16 = ExtractUInt16(data, ref index);
                IsGpioBoardPresent = (val16 & 0x01) != 0;
                IsPoeBoardPresent = (val16 & 0x02) != 0;
                IsSfpBoardPresent = (val16 & 0x04) != 0;
                IsSABoardPresent = (val16 & 0x08) != 0;
                ExpBoard = (ExpBoardType)((val16 >> 4) & 0x7);
            }
            // Nine bytes cover the one-byte band count plus one range of two 32-bit limits. Each
            // band advances index by 8 bytes, e.g. two bands read 1 + 16 bytes.
            if (data.Length - index >= 9) // firmware compatibility
            { 
                Ranges.Clear();
                BandsNum = ExtractUInt8(data, ref index);
                for(int i = 0; i < BandsNum; i++)
                {
                    Ranges.Add(new FreqRange(_endianness, FreqRange.Unit.DEFAULT));
                    Ranges[i].SetFromPayload(data, index);
                    index += sizeof(UInt32) * 2;
                }
            }
            else
            {
                // This branch is also reached when the flags word was read but fewer than 9 bytes
                // follow it, so BandsNum becomes 1 in that case too.
                Ranges.Clear();
                BandsNum = 1;
                Ranges.Add(new FreqRange(_endianness, FreqRange.Unit.DEFAULT)
                {
                    Min = 470000000,     // minumum = 470.000 MHz
                    Max = 1260000000     // maximum = 1260.000 MHz
                });
            }
        }
    }
}
