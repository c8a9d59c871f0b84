/*
 * Holds a device serial number read from a fixed 10-byte payload field.
 */
using System;
namespace SeldeVo
{
    using Norberio.Common.Exceptions;

    public class Serial
    {
        public const int SERIAL_SIZE = 10;
        internal const int SERIAL_FULL_SIZE = SERIAL_SIZE + 2 + 2;
        public string Value { get; set; } = "";

        public void SetFromPayload(byte[] payload, int index)
        {
            if (payload == null)
                throw new MsgPayloadSizeException("Can't create Serial from null data payload.");
            else if (payload.Length - index < SERIAL_SIZE)
                throw new MsgPayloadSizeException("Invalid payload data length for Serial creation.");

            string tmp = "";
            // Zero bytes are dropped wherever they appear, not only at the end, and trailing
            // whitespace is then trimmed, so 'AB\0C' followed by zero padding gives 'ABC'.
            for (int i = 0; i < SERIAL_SIZE; i++)
            {
                if (payload[index + i] != 0)
                    tmp += ((char)payload[index + i]);
            }
            Value = tmp.TrimEnd();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
