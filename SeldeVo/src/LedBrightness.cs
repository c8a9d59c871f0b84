using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// LED brightness of a receiver panel (PANEL_CFG LED brightness reply, one byte). The level
    /// travels as one byte, so Min and Max are the byte range; the device answers a level it does
    /// not take with a negative response.
    /// </summary>
    public class LedBrightness : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public const int Min = byte.MinValue;
        public const int Max = byte.MaxValue;

        public int Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("LedBrightness: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("LedBrightness: invalid payload data length.");
            }

            Value = data[index];
        }
    }
}
