using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Display direction of a receiver panel (PANEL_CFG display direction reply, one byte). The
    /// codes are the device's own; the value is kept as read and written back as a byte.
    /// </summary>
    public class DisplayDirection : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public enum Dir
        {
        }

        public Dir Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("DisplayDirection: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("DisplayDirection: invalid payload data length.");
            }

            Value = (Dir)data[index];
        }
    }
}
