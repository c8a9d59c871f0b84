/*
 * Turns a two-byte battery charge reply into minutes. The byte order comes from the endianness
 * given to the constructor and is applied by the DeviceData base class. Minutes keeps its default
 * until SetFromPayload succeeds.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Remaining battery charge time in minutes (BATTERY charge reply, 16 bits in the device byte
    /// order).
    /// </summary>
    public class BatteryChargeTime : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 2;

        public int Minutes { get; private set; }

        public BatteryChargeTime(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("BatteryChargeTime: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("BatteryChargeTime: invalid payload data length.");
            }

            // The ref advance of index only changes this method's copy of it, so callers see no
            // moved offset.
            Minutes = ExtractUInt16(data, ref index);
        }
    }
}
