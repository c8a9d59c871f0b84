/*
 * Decodes a one-byte payload into a BatteryDataMode, the mode type that Battery uses to choose its
 * percentage table.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class BatteryData : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 1;
        // ---------------------------

        public BatteryDataMode Value { get; private set; }

        public BatteryData(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Battery: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Battery: invalid payload data length.");
            }

            // The raw byte is cast directly, so a value with no named BatteryDataMode member is
            // stored as it is.
            Value  = (BatteryDataMode)ExtractUInt8(data, ref index);
        }
    }
}
