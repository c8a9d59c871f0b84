using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Operating mode of an MPR50 unit, in-ear monitor or IFB, read from one byte.
    /// </summary>
    public class IemIfb : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        /// <summary>
        /// A is the in-ear (IEM) mode.
        /// </summary>
        public enum Mode
        {
            IEM = 0,
            A = IEM,
            IFB = 1,
        }

        public Mode Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("IemIfb: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("IemIfb: invalid payload data length.");
            }

            Value = (Mode)data[index];
        }
    }
}
