/*
 * Decodes a three-byte payload into RxNum, ChMemGroups and ChMemChannels, one unsigned byte each,
 * read in that order starting at the given index.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR30Eng
{
	public class Config : ISetFromPayload
	{
		internal const int PAYLOAD_SIZE = 3;

		public int RxNum {get; private set; }
		public byte ChMemGroups { get; private set; }
		public byte ChMemChannels { get; private set; }

		public void SetFromPayload(byte[] data, int index)
		{
			if (data == null)
			{
				throw new MsgPayloadSizeException("Config: null payload data.");
			}
			// The reads at index, index + 1 and index + 2 need three bytes; with a 4-byte array
			// and index 2, only two remain, so this throws.
			if (data.Length - index < PAYLOAD_SIZE)
			{
				throw new MsgPayloadSizeException("Config: invalid payload data length.");
			}
			RxNum = data[index];
			ChMemGroups = data[index + 1];
			ChMemChannels = data[index + 2];
		}
	}
}
