/*
 * Decodes the device's accumulated working time into days, hours and minutes, swapping the day
 * counter into host order when the device byte order requires it.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class DeviceWorkTime : DeviceData, ISetFromPayload
    {
        public const int PAYLOAD_SIZE = 6;

        public int Days { get; private set; }
        public int Hours { get; private set; }
        public int Minutes { get; private set; }

        public DeviceWorkTime(WDevice.Endianness endianness) :
            base(endianness)
        {
            Days = 0;
            Hours = 0;
            Minutes = 0;
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("DeviceWorkTime: null payload data.");
            }

            // The payload must end exactly six bytes after index, so longer buffers are rejected
            // as well as shorter ones.
            if (data.Length - index != PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("DeviceWorkTime: invalid payload data length.");
            }

            if (WDevice.NeedArrayReverse(_endianness))
            {
                // Only the 4-byte day count is reversed, in place in the caller's array; hours and
                // minutes are single bytes.
                Array.Reverse(data, index, 4);
            }

            Days = BitConverter.ToInt32(data, index);
            Hours = data[index + 4];
            Minutes = data[index + 5];
        }
    }
}
