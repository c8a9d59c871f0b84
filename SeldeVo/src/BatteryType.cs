using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Battery type of a receiver (BATTERY type reply, one byte), with the codes the transmitters
    /// use too (0 alkaline, 1 NiMH, 2 lithium).
    /// </summary>
    public class BatteryType : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public enum Type
        {
            NI_MH = 1,
            LIION = 2,
        }

        public Type Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("BatteryType: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("BatteryType: invalid payload data length.");
            }

            Value = (Type)data[index];
        }
    }
}
