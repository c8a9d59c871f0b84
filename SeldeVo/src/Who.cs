/*
 * Decodes a two-byte node description: the first byte gives the node type and the second is a bit
 * field of capability flags.
 */
using System;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class Who
    {
        public enum NodeType : int
        {
            Generic = 0,
            Rack,
            Receiver,
            Transmitter,
            Antenna
        }

        public NodeType Type { get; private set; }
        public bool IsBlSupported { get; internal set; }
        public bool IsBLRunning { get; internal set; }
        public bool IsVirtualNode { get; private set; }
        public bool NetCmdSupported { get; private set; }

        private const int WHO_SIZE = 2;

        public void SetFromPayload(byte[] payload, int index)
        {
            if (payload == null)
            {
                throw new MsgPayloadSizeException("Can't create Who from null data payload.");
            }
            else if (payload.Length - index < WHO_SIZE)
            {
                throw new MsgPayloadSizeException("Invalid payload data length for Who creation.");
            }
            // Fields are read from payload positions index and index + 1, the bytes the
            // length check covers.
            Type = (NodeType)payload[index];
            // Bits 0 to 3 map to bootloader supported, bootloader running, virtual node and
            // network commands; for example, 0x05 sets IsBlSupported and IsVirtualNode, and higher
            // bits are ignored.
            IsBlSupported = ((payload[index + 1] & 0x1) != 0);
            IsBLRunning = ((payload[index + 1] & 0x2) != 0);
            IsVirtualNode = ((payload[index + 1] & 0x4) != 0);
            NetCmdSupported = ((payload[index + 1] & 0x8) != 0);
        }

        public Who()
        {
        }
    }
}
