/*
 * Decodes a device identity record from a byte payload starting at a given offset, in one of two
 * layouts. NETv1 carries a space-padded 7-character model, an option character and a hardware
 * revision written as two ASCII digits. NETv2 carries the model, the option, raw hardware class
 * and revision bytes, and optionally a two-character localization. Each setter writes only the
 * properties its layout carries, so the others keep their defaults or earlier values.
 */
using System;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo
{
    public class ID
    {
        public const int ID_MODEL_LENGTH = 7;
        internal const int NETv1_MSG_SIZE = 10;
        internal const int NETv2_MSG_MIN_SIZE = 10;
        public const int NETv2_MSG_FULL_SIZE = NETv2_MSG_MIN_SIZE + 2 + 2;
        internal const int NETv2_MSG_LOC_SIZE = NETv2_MSG_MIN_SIZE + 2;
        private const string DEFAULT_LOCALIZATION = "Eu";

        public string Model { get; private set; } = "";
        public char Option { get; private set; }
        public byte HWClass { get; private set; }
        public byte HWRev { get; private set; }
        public string Localization { get; private set; }

        public byte HwRevOffset { get; set; }

        /// <summary>
        /// Needs at least 10 bytes from index: bytes 0–6 are the model with trailing whitespace
        /// trimmed, byte 7 is the option, and bytes 8–9 form the revision.
        /// </summary>
        public void SetFromNetv1Payload(byte[] payload, int index)
        {
            if (payload == null)
            {
                throw new MsgPayloadSizeException("Can't create ID from null data payload.");
            }
            else if (payload.Length - index < NETv1_MSG_SIZE)
            {
                throw new MsgPayloadSizeException("Invalid payload data length for ID.");
            }

            string tmp = "";
            for (int i = 0; i < ID_MODEL_LENGTH; i++)
                tmp += ((char)payload[index + i]);
            Model = tmp.TrimEnd();

            Option = (char)payload[index + ID_MODEL_LENGTH];
            byte tens;
            tens = payload[index + ID_MODEL_LENGTH + 1];
            // A digit becomes its value and any byte below '0' counts as 0, so '1','2' gives 12
            // and ' ','7' gives 7.
            if (tens >= (byte)'0')
                tens -= (byte)'0'; // convert digit to number.
            else
                tens = 0;
            byte dec;
            dec = payload[index + ID_MODEL_LENGTH + 2];
            if (dec >= (byte)'0')
                dec -= (byte)'0'; // convert digit to number.
            else
                dec = 0;

            HWRev = (byte)(tens * 10 + dec);
        }

        public void SetFromNetv2Payload(byte[] payload, int index)
        {
            if (payload == null)
            {
                throw new MsgPayloadSizeException("Can't create ID from null data payload.");
            }
            else if (payload.Length - index < NETv2_MSG_MIN_SIZE)
            {
                throw new MsgPayloadSizeException("Invalid payload data length for ID.");
            }

            string tmp = "";
            for (int i = 0; i < ID_MODEL_LENGTH; i++)
                tmp += ((char)payload[index + i]);
            // Unlike NETv1, trailing NUL padding is trimmed as well as spaces.
            Model = tmp.TrimEnd('\0',' ');

            Option = (char)payload[index + ID_MODEL_LENGTH];

            HWClass = payload[index + ID_MODEL_LENGTH + 1];
            // The raw revision byte is reduced by HwRevOffset, which has to be set before this
            // call; for example, raw 5 with offset 2 gives 3.
            HWRev = (byte)(payload[index + ID_MODEL_LENGTH + 2] - HwRevOffset);

            // Localization is set only when two more bytes follow the 10-byte minimum, and falls
            // back to the default if either byte is zero; with a shorter payload it keeps its
            // previous value.
            if (payload.Length - index >= NETv2_MSG_LOC_SIZE)
            {
                if ((payload[index + ID_MODEL_LENGTH + 3] != 0) && (payload[index + ID_MODEL_LENGTH + 4] != 0))
                {
                    Localization = "";
                    Localization = Localization + ((char)payload[index + ID_MODEL_LENGTH + 3]);
                    Localization = Localization + ((char)payload[index + ID_MODEL_LENGTH + 4]);
                }
                else
                {
                    Localization = DEFAULT_LOCALIZATION;
                }
            }
        }

        public ID()
        {
        }
    }
}
