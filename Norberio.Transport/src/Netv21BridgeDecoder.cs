using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// Unwraps what a bridge device relays: the payload of its NETv21 Net/Net_Bridge answer is
    /// the far device's own frame, NETv2 or NETv1.
    /// </summary>
    public class Netv21BridgeDecoder
    {
        /// <summary>
        /// Returns null when msg is no bridge answer or its payload is no whole frame.
        /// </summary>
        public Msg Extract(NETv21Msg msg)
        {
            if (msg == null ||
                msg.Header.Group != (byte)NETv21Msg.Group.Net ||
                msg.Header.Command != (byte)NETv21Msg.Command.Net_Bridge ||
                msg.PayloadSize < NETv1Msg.Hdr.SIZE)
                return null;

            // NETv2 is tried first: its size and checksum must match, while NETv1 takes any frame
            // of a fitting length.
            Msg bridged = NETv2Msg.CreateFromStream(msg.Payload, msg.PayloadSize);
            if (bridged == null)
                bridged = NETv1Msg.CreateFromStream(msg.Payload, msg.PayloadSize);
            return bridged;
        }
    }
}
