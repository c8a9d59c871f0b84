/*
 * Decodes a battery voltage reply into MilliVolt: SetFromPayload checks that two bytes remain from
 * index, then reads them with ExtractUInt16 in the byte order passed to the constructor.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Battery voltage in mV (BATTERY millivolt reply, 16 bits in the device byte order).
    /// </summary>
    public class BatteryVoltage : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 2;

        public int MilliVolt { get; private set; }

        public BatteryVoltage(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("BatteryVoltage: null payload data.");
            }
            // Fewer than two bytes from index throws; bytes beyond the first two are ignored.
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("BatteryVoltage: invalid payload data length.");
            }

            MilliVolt = ExtractUInt16(data, ref index);
        }
    }
}
