/*
 * Decodes a six-byte device clock reading into separate integer fields, with no range check on any
 * component.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class DeviceDateTime : ISetFromPayload
    {
        public const int PAYLOAD_SIZE = 6;

        public int Years { get; private set; }
        public int Months { get; private set; }
        public int Days { get; private set; }
        public int Hours { get; private set; }
        public int Minutes { get; private set; }
        public int Seconds { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("DeviceDateTime: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("DeviceDateTime: invalid payload data length.");
            }

            // Wire order runs from the smallest unit to the largest: seconds, minutes, hours, day,
            // month, then the year offset.
            Seconds = data[index];
            Minutes = data[index + 1];
            Hours = data[index + 2];
            Days = data[index + 3];
            Months = data[index + 4];
            // The year byte is an offset from 2000, so only years 2000 through 2255 can be
            // expressed.
            Years = 2000 + data[index + 5];
        }
    }
}
