/*
 * Decodes the variable-length MTK982 configuration payload, reading fields in sequence from index
 * with the inherited Extract helpers, each of which advances index. A fixed header is followed by
 * BandsNum pairs of 32-bit minimum and maximum frequencies, which are stored in Ranges in payload
 * order. MinFreqMHz and MaxFreqMHz are then derived from the first and last band. Board presence
 * bits are decoded by the nested Board class through Boards.Set.
 */
using Norberio.Common.Exceptions;
using System;
using System.Collections.Generic;

namespace SeldeVo.MTK952
{
    public class MTK982Config : Config
    {
        #region [Constants]

        /// <summary>
        /// Only a minimum: longer arrays are accepted, and the check uses the whole array length
        /// regardless of index.
        /// </summary>
        internal const int PAYLOAD_SIZE = 16;

        #endregion

        #region [Init methods]

        public MTK982Config(WDevice.Endianness endiannes) : base(endiannes)
        {
            Boards = new Board();
        }

        #endregion

        #region [Protocol communication methods]

        public override void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("Config: null payload data.");

            if (data.Length < PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("Config: invalid payload data length.");

            // Header order: one byte hardware type, two bytes board bits, one byte output, one
            // byte groups, one byte channels, two bytes PLL step, one byte band count.
            HWType = ExtractUInt8(data, ref index);
            Boards.Set(ExtractUInt16(data, ref index));
            Out = ExtractUInt8(data, ref index);

            ChMemGroups = ExtractUInt8(data, ref index);
            ChMemChannels = ExtractUInt8(data, ref index);

            PllStepHz = ExtractUInt16(data, ref index);
            // Replaces the default of 1 set by the Config constructor and decides how many
            // frequency pairs the loop reads.
            BandsNum = ExtractUInt8(data, ref index);

            if (Ranges == null)
                Ranges = new List<FreqRange>();

            Ranges.Clear();
            for (int i = 0; i < BandsNum; i++)
            {
                Ranges.Add(new FreqRange(_endianness, FreqRange.Unit.Hz) { Min = ExtractInt32(data, ref index), Max = ExtractInt32(data, ref index) });
            }

            // Rounded to the nearest MHz: a first band starting at 470,000,000 Hz gives 470, and a
            // last band ending at 862,400,000 Hz gives 862.
            MinFreqMHz = (ushort)Math.Round(Ranges[0].Min / 1e6);
            MaxFreqMHz = (ushort)Math.Round(Ranges[BandsNum - 1].Max / 1e6);
        }

        #endregion

        #region [Inner classes]

        /// <summary>
        /// Config wich contains the final board configuration
        /// </summary>
        public class Board : HwBoardOptions
        {
            #region [Enumerations]

            /// <summary>
            /// Available boards for MTK982 module
            /// </summary>
            public enum BoardId
            {
                Board300 = 0, // 300 MHz xcvr
                Board400 = 1, // 400 MHz x2 out
                NewEthIf = 2  // eth if rev. C
            }

            #endregion

            public Board() : base()
            {
                Options.Add((int)BoardId.Board300, new HwBoardOption { Name = "Board 300", IsPresent = false });
                Options.Add((int)BoardId.Board400, new HwBoardOption { Name = "Board 400", IsPresent = false });
                Options.Add((int)BoardId.NewEthIf, new HwBoardOption { Name = "New ETH IF", IsPresent = false });
            }

            protected override void SetFlags()
            {
                // Bit 0 is Board300, bit 1 Board400 and bit 2 NewEthIf; a Value of 0x05 marks
                // Board300 and NewEthIf present.
                Options[(int)BoardId.Board300].IsPresent = (Value & 0x01) != 0;
                Options[(int)BoardId.Board400].IsPresent = (Value & 0x02) != 0;
                Options[(int)BoardId.NewEthIf].IsPresent = (Value & 0x04) != 0;
            }
        }

        #endregion
    }
}
