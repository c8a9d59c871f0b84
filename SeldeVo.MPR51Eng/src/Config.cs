/*
 * Fills the receiver count and channel memory layout from a three-byte payload. SetFromPayload
 * checks for null and length before writing any property, so a rejected payload leaves earlier
 * values in place.
 */
using System;

using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MPR51Eng
{
    /// <summary>
    /// Receiver count and channel memory layout, from a three-byte payload: receiver count, groups,
    /// channels per group.
    /// </summary>
    public class Config : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 3;

        public int RxNum
        {
            get;
            private set;
        }

        public byte ChMemGroups
        {
            get;
            private set;
        }

        public Byte ChMemChannels
        {
            get;
            private set;
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Config: null payload data.");
            }

            // Counts the bytes left from index: with an 8-byte array, index 5 leaves 3 and passes,
            // index 6 leaves 2 and throws.
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Config: invalid payload data length.");
            }

            // Each byte is read unsigned, so RxNum runs 0 to 255.
            RxNum = (int)data[index + 0];
            ChMemGroups = data[index + 1];
            ChMemChannels = data[index + 2];
        }
    }
}
