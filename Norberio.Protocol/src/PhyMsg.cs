/*
 * Wraps a raw buffer and size as a Msg through the base constructor.
 */
using Norberio.Common;
using Norberio.Protocol;

namespace Norberio.Protocol
{
    public class PhyMsg : Msg
    {
        public PhyMsg(byte[] data, int size) : base(data, size)
        {
        }
    }
}
