using System;
using System.Linq;
using Norberio.Common.Data;

namespace SeldeVo.MATF.Data
{
    /// <summary>
    /// Full status message, parsed as a series of chunks. Chunk 0 is main, 1 is the connection
    /// board, 2 to 9 are inputs 1 to 8, and 10 to 11 are outputs.
    /// </summary>
    public class Status : DeviceData, ISetFromPayload
    {
        // The chunk system for MATF completely differs from the default one.

        /*
         * Status update (if there is changes i.e.):
         * >> 78 01 80 60 03 10 00 D7
         * 
         *  Status Update command: 78 01 80 60 03 10 00 D7 0000000D0100CC01CE00CA000C0100CC01CE00CA000C0100CC01CE00CA000C0200CD00C900C900E6
         *  Status payload: 
         *  0000 00 0D 01 00            CHUNK_0 MAIN   len: 12 bytes: State:0x0001; AC LED Orange; DC LED Red; IA LED Orange; IB LED Red; IC LED Orange; ID - IE - IF LED Empty;
         *                                                                                        IG LED Empty; IH LED Empty.
         *  000D 00 0E 04 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_2, IA len 14 bytes: Events, OL ChA = -49..-54; LL ChA = -26..-30; MinTh = 0.2..1.0; OL ChB = -49..54; LL ChB = -26..30;MinTh = 0.2..1.0; OpState = 02;OpState ChB = 00;
         *  001B 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_3 IB
         *  0029 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_4 IC
         *  0037 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_5 ID
         *  0045 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_6 IE
         *  0053 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_7 IF
         *  0061 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_8 IG
         *  006F 00 0E 00 CC 01 CE 00 CA 00 0C 01 00 CC 01 CE 00 CA 00 0C 01   CHUNK_9 IH
         *  007D 00 0E 02 08 01 90 01 D0 01 B8 00 90 01 D0 01 B8 00 90 01 E9   CHUNK_10 OA len: 14 bytes: Events; OutA: 11dBm, 11dBm; RFOUT_L A = 11; B=1; RFOUT_L A = 11; R=1; RFOUT_H A = 12; B=1;
         *  008B 00 0E 00 08 01 90 01 D0 01 B8 00 90 01 D0 01 B8 00 90 01 E9   CHUNK_11 OB     
         */
        
        #region Data
        internal const int CHUNK_TYPE__MAIN = 0;
        internal const int CHUNK_TYPE__CB = CHUNK_TYPE__MAIN + 1;
        internal const int CHUNK_TYPE__IN_1 = CHUNK_TYPE__CB + 1;
        internal const int CHUNK_TYPE__IN_2 = CHUNK_TYPE__IN_1 + 1;
        internal const int CHUNK_TYPE__IN_3 = CHUNK_TYPE__IN_2 + 1;
        internal const int CHUNK_TYPE__IN_4 = CHUNK_TYPE__IN_3 + 1;
        internal const int CHUNK_TYPE__IN_5 = CHUNK_TYPE__IN_4 + 1;
        internal const int CHUNK_TYPE__IN_6 = CHUNK_TYPE__IN_5 + 1;
        internal const int CHUNK_TYPE__IN_7 = CHUNK_TYPE__IN_6 + 1;
        internal const int CHUNK_TYPE__IN_8 = CHUNK_TYPE__IN_7 + 1;
        internal const int CHUNK_TYPE__OUT_1 = CHUNK_TYPE__IN_8 + 1;
        internal const int CHUNK_TYPE__OUT_2 = CHUNK_TYPE__OUT_1 + 1;

        public MainStatus MainStatus { get; private set; }

        public ConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>
        /// Slots stay null until CreateInputStatus is called. Chunks for null slots are skipped.
        /// </summary>
        public InputStatus[] InputStatuses { get; private set; }

        internal void CreateInputStatus(int i)
        {
            InputStatuses[i] = new InputStatus(_endianness);
        }

        #endregion Data

        public Status(WDevice.Endianness endianness) : base(endianness)
        {
            MainStatus = new MainStatus(endianness);
            ConnectionStatus = new ConnectionStatus(endianness);
            InputStatuses = new InputStatus[8]
            {
                null,null,null,null,null,null,null,null
            };
        }

        /// <summary>
        /// Guards against reentry. A call made while a parse is running returns without doing
        /// anything, so that payload is dropped.
        /// </summary>
        private bool isParsing = false;

        public void SetFromPayload(byte[] data, int index)
        {
            if (isParsing)
                return;
            // Any exception, including a short buffer, stops parsing quietly. Chunks read before
            // it stay applied.
            try
            {
                isParsing = true;
                // Unlike other devices, for MATFs you must pass the whole status and extract
                // the chunks. This allows not to lose any of the transmitted info.
                while (true)
                {
                    var chunkHeader = ExtractChunkHeader(data, ref index);
                    if (chunkHeader == null) break;
                    switch (chunkHeader.Id)
                    {
                        case CHUNK_TYPE__MAIN:
                            MainStatus.ExtractChunkData(chunkHeader.Id, data, index, chunkHeader.Size);
                            break;
                        case CHUNK_TYPE__CB:
                            ConnectionStatus.ExtractChunkData(chunkHeader.Id, data, index, chunkHeader.Size);
                            break;
                        case CHUNK_TYPE__IN_1:
                        case CHUNK_TYPE__IN_2:
                        case CHUNK_TYPE__IN_3:
                        case CHUNK_TYPE__IN_4:
                        case CHUNK_TYPE__IN_5:
                        case CHUNK_TYPE__IN_6:
                        case CHUNK_TYPE__IN_7:
                        case CHUNK_TYPE__IN_8:
                            // Chunk ids 2 to 9 map to array slots 0 to 7.
                            var inputStatus = InputStatuses[chunkHeader.Id - 2]; //Array index 0, chunk 2.
                            inputStatus?.ExtractChunkData(chunkHeader.Id, data, index, chunkHeader.Size);
                            break;
                        // Output chunks 10 and 11 and unknown ids are skipped by size.
                        default:
                            // Not present so skip it.
                            break;
                    }
                    index += chunkHeader.Size;
                }
            }
            catch
            {
            }
            finally
            {
                isParsing = false;
            }
        }
    }
}
