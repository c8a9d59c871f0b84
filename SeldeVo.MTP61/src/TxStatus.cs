using Norberio.Common;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Tx transmitter status.
    /// </summary>
    public class TxStatus : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// One status byte followed by one reserved byte.
        /// </summary>
        internal const int PAYLOAD_SIZE = 2;
        /// <summary>
        /// True if Synth PLL locked.
        /// </summary>
        public bool PllLocked { get; private set; }
        /// <summary>
        /// True if switching tuning band.
        /// </summary>
        public bool IsBusy { get; private set; }
        /// <summary>
        /// True if unit is on AIR.
        /// </summary>
        public bool IsOnAir { get; private set; }
        /// <summary>
        /// Sub carrier index (Tx only).
        /// </summary>
        public int SubCarrierIndex { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="endianness">Device endianness.</param>
        public TxStatus(WDevice.Endianness endianness) : base(endianness) { }

        /// <summary>
        /// Fill TxStatus from the raw payload.
        /// </summary>
        /// <param name="data"> Byte array containing the raw payload data, coherent with the endianness.</param>
        /// <param name="index"> Index of the first payload data in byte array.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "TxStatus: null payload data.");
            DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "TxStatus: invalid payload data length.");

            // Bits 0 to 2 are flags. Bits 3 to 5 carry the sub carrier index (0 to 7). For
            // example, 0x2C gives on air and index 5.
            byte status = data[index];
            PllLocked = (status & 0x1) != 0;
            IsBusy = (status & 0x2) != 0;
            IsOnAir = (status & 0x4) != 0;
            SubCarrierIndex = (status & 0x38) >> 3;

            index = index + 2; //1st byte is reserved
        }
    }
}
