using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Calibration tone of an analog receiver channel; the first payload byte is the tone mode,
    /// where None means the tone is off.
    /// </summary>
    public class CalTone : ISetFromPayload
    {
        private const int MIN_PAYLOAD_SIZE = 1;

        public enum Mode
        {
            None = 0,
        }

        public enum ToneLevel
        {
            Minus20 = 0,
        }

        public Mode Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("CalTone: null payload data.");
            }
            if ((data.Length - index) < MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("CalTone: invalid payload data length.");
            }

            Value = (Mode)data[index];
        }
    }
}
