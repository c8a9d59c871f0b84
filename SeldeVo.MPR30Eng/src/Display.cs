/*
 * Decodes a two-byte payload into contrast and low-timeout values, and declares the limits and
 * steps for these and the off timeout; SetFromPayload stores each byte as read.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR30Eng
{
	public class Display : ISetFromPayload
	{
		internal const int PAYLOAD_SIZE = 2;

		public const int OFF_TIMEOUT_UNIT_SEC = 10;
		public const int OFF_TIMEOUT_SEC_MIN = 0;       // Display always on
		public const int OFF_TIMEOUT_SEC_MAX = 120;
		public const int LOW_TIMEOUT_MIN = 5;
		public const int LOW_TIMEOUT_MAX = 60;
		public const int LOW_TIMEOUT_STEP = 5;
		public const int CONTRAST_MIN = 0;
		public const int CONTRAST_MAX = 5;
		public const int CONTRAST_STEP = 1;

		public int Contrast { get; private set; }
		public int LowTimeout { get; private set; }
		/// <summary>
		/// OffTimeout is not filled from the payload; only code in the same assembly can set it.
		/// </summary>
		public int OffTimeout { get; internal set; }

		public void SetFromPayload(byte[] data, int index)
		{
			if (data == null)
			{
				throw new MsgPayloadSizeException("Display: null payload data.");
			}
			if (data.Length - index < PAYLOAD_SIZE)
			{
				throw new MsgPayloadSizeException("Display: invalid payload data length.");
			}
			Contrast = data[index];
			LowTimeout = data[index + 1];
		}
	}
}
