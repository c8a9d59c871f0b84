/*
 * Event arguments pairing a byte buffer with an index, and a message type that hands a whole byte
 * array, with its full length, to the Msg base class.
 */
using System;

namespace Norberio.Protocol
{
    public class SetFromPayloadEventEventArgs : EventArgs
    {
        public byte[] Data{ get; private set; }
        public int Index { get; private set; }

        public SetFromPayloadEventEventArgs(byte[] data, int index)
        {
            Data = data;
            Index = index;
        }
    }

	public class RawMsg: Msg
	{
        public RawMsg(byte[] data): base(data, data.Length)
        {

        }
    }
}
