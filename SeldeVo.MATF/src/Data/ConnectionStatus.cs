/*
 * Decodes one connection-board status chunk, 14 bytes in all: a UInt16 flag word whose bits 0 and
 * 1 mark pending events and errors, two Int16 values each for RF outputs A and B, then four single
 * bytes for the output groups. Each call overwrites the previous values in place, and index is a
 * local copy, so the caller's position does not move.
 */
using Norberio.Common.Data;

namespace SeldeVo.MATF.Data
{
    public class ConnectionStatus : DeviceData, IExtractChunkData
    {
        public ConnectionStatus(WDevice.Endianness endianness) : base(endianness) { }

        #region Data
        public bool EventsPending { get; private set; }
        public bool ErrorsPending { get; private set; }

        public int[] Rf_Out_A = new int[] { 0, 0 };
        public int[] Rf_Out_B = new int[] { 0, 0 };

        private byte _outA_14;
        public byte OutA_14 { get { return _outA_14; } private set { Set(ref _outA_14, value); } }
        private byte _outA_58;
        public byte OutA_58 { get { return _outA_58; } private set { Set(ref _outA_58, value); } }
        private byte _outB_14;
        public byte OutB_14 { get { return _outB_14; } private set { Set(ref _outB_14, value); } }
        private byte _outB_58;
        public byte OutB_58 { get { return _outB_58; } private set { Set(ref _outB_58, value); } }
        #endregion Data

        public void ExtractChunkData(int chunkId, byte[] data, int index, int chunkSize)
        {
            ushort flags = ExtractUInt16(data, ref index);
            EventsPending = (flags & (1 << 0)) != 0;
            ErrorsPending = (flags & (1 << 1)) != 0;

            for (int i = 0; i < Rf_Out_A.Length; i++) Rf_Out_A[i] = ExtractInt16(data, ref index);
            for (int i = 0; i < Rf_Out_B.Length; i++) Rf_Out_B[i] = ExtractInt16(data, ref index);
            // These four bytes are taken straight from the array without the endianness-aware
            // helpers, since a single byte has no byte order.
            OutA_14 = data[index++];
            OutA_58 = data[index++];
            OutB_14 = data[index++];
            OutB_58 = data[index++];
        }
    }
}
