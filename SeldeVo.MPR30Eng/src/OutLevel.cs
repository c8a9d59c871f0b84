/*
 * Decodes a one-byte line-out level from a message payload.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR30Eng
{
	public class OutLevel : ISetFromPayload
	{
		private const int PAYLOAD_SIZE = 1;

		public int Level { get; private set; }

		public void SetFromPayload(byte[] data, int index)
		{
			if (data == null)
			{
				throw new MsgPayloadSizeException("OutLevel: null payload data.");
			}
			if (data.Length - index < PAYLOAD_SIZE)
			{
				throw new MsgPayloadSizeException("OutLevel: invalid payload data length.");
			}
			// The byte is cast to sbyte, so values above 127 become negative; for example, 0xF6
			// gives -10.
			Level = (sbyte)data[index];
		}
	}
}
