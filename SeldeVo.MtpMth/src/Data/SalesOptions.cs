/*
 * Holds seven sales option labels, filled in one per payload. Each payload carries an option id
 * byte followed by a three-character label, which replaces the label in that slot.
 */
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class SalesOptions : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 4;
        public const int OPTIONS_NUM = 7;
        // ---------------------------

        public List<string> Options;

        public SalesOptions(WDevice.Endianness endianness) : base(endianness)
        {
            // Every slot starts as an empty string, so indexing by any id below seven works before
            // any payload arrives.
            Options = new List<string>(OPTIONS_NUM);
            for (int i = 0; i < OPTIONS_NUM; ++i)
            {
                Options.Add(string.Empty);
            }
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("SalesOptions: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("SalesOptions: invalid payload data length.");
            }

            int optId = ExtractUInt8(data, ref index);
            // An id of seven or more is dropped silently, and its label bytes are not read.
            if (optId < OPTIONS_NUM)
            {
                Options[optId] = ExtractString(data, ref index, 3);
            }
        }
    }
}
