/*
 * Decodes a fixed 12-byte MTK952 configuration payload into the properties inherited from Config.
 * Multi-byte fields arrive most significant byte first. They are swapped in place on little-endian
 * hosts, then read at fixed offsets from 0. The board word goes through Boards.Set, which runs
 * Board.SetFlags to mark each option present or absent. The MHz limits become a single Hz range in
 * Ranges.
 */
using System;
using System.Collections.Generic;
using Norberio.Common.Exceptions;

namespace SeldeVo.MTK952
{
    public class MTK952Config : Config
    {
        #region [Constants]

        /// <summary>
        /// SetFromPayload requires exactly this many bytes, not a minimum.
        /// </summary>
        internal const int PAYLOAD_SIZE = 12;

        #endregion

        #region [Init methods]

        public MTK952Config(WDevice.Endianness endiannes) : base(endiannes)
        {
            // Created here because SetFromPayload calls Boards.Set without a null check.
            Boards = new Board();
        }

        #endregion

        #region [Protocol communication methods]

        /// <summary>
        /// The index argument is not read: fields come from offsets 0 to 11, and the swaps below
        /// change the caller's array.
        /// </summary>
        public override void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("Config: null payload data.");

            if (data.Length != PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("Config: invalid payload data length.");

            // Example: bytes 0x01 0xF4 at offsets 4 and 5 are swapped, so ToUInt16 on a
            // little-endian host yields 0x01F4, or 500 MHz.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data, 1, sizeof(ushort));
                Array.Reverse(data, 4, sizeof(ushort));
                Array.Reverse(data, 6, sizeof(ushort));
                Array.Reverse(data, 8, sizeof(ushort));
            }

            HWType = data[0];
            Boards.Set(BitConverter.ToUInt16(data, 1));
            Out = data[3];

            MinFreqMHz = BitConverter.ToUInt16(data, 4);
            MaxFreqMHz = BitConverter.ToUInt16(data, 6);
            PllStepHz = BitConverter.ToUInt16(data, 8);

            ChMemGroups = data[10];
            ChMemChannels = data[11];

            if (Ranges == null)
                Ranges = new List<FreqRange>();

            Ranges.Clear();
            // A MinFreqMHz of 500 gives Min = 500,000,000 Hz.
            Ranges.Add(new FreqRange(_endianness, FreqRange.Unit.Hz) { Min = MinFreqMHz * 1000000, Max = MaxFreqMHz * 1000000 });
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
            /// Available boards for MTK952 module
            /// </summary>
            public enum BoardId
            {
                MasterSlave = 0,
                DcConnector
            }

            #endregion

            /// <summary>
            /// Class constructor, add all boards present and not present (UI)
            /// </summary>
            public Board() : base()
            {
                Options.Add((int)BoardId.MasterSlave, new HwBoardOption { Name = "Master/Slave board", IsPresent = false });
                Options.Add((int)BoardId.DcConnector, new HwBoardOption { Name = "DC connector", IsPresent = false });
            }

            protected override void SetFlags()
            {
                // Bit 0 marks the Master/Slave board and bit 1 the DC connector; a Value of 0x0002
                // leaves only the DC connector present.
                Options[(int)BoardId.MasterSlave].IsPresent = (Value & 0x01) != 0;
                Options[(int)BoardId.DcConnector].IsPresent = (Value & 0x02) != 0;
            }
        }

        #endregion
    }
}
