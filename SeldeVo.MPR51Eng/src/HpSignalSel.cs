using Norberio.Common.Exceptions;

namespace SeldeVo.MPR51Eng
{
    /// <summary>
    /// Headphone signal selection (HPCONFIG signal select reply, one byte). Codes below Both
    /// select a single signal and can be written; Both is only reported by the device.
    /// </summary>
    public class HpSignalSel : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public enum Mode
        {
            Both = 2,
        }

        public Mode Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("HpSignalSel: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("HpSignalSel: invalid payload data length.");
            }

            Value = (Mode)data[index];
        }
    }
}
