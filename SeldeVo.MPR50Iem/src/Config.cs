/*
 * Decodes a unit configuration payload into a receiver count and the numbers of channel-memory
 * groups and channels. Each value is one unsigned byte, read in order from the caller's offset.
 */
using Norberio.Protocol;

using ArgException = Norberio.Common.Exceptions.InvalidParamException;
using LenException = Norberio.Common.Exceptions.MsgPayloadSizeException;

namespace SeldeVo.MPR50Iem {
    public class Config : ISetFromPayload {
        internal const int PAYLOAD_SIZE = 4;

        public int RxNum { get; private set; }
        public byte ChMemGroups { get; private set; }
        public byte ChMemChannels { get; private set; }

        #region ISetFromPayload
        public void SetFromPayload(byte[] data, int index) {
            if (data == null) {
                throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Config: null payload data.");
            }
            // Length is counted from index, so a 4-byte array with index 1 leaves 3 bytes and
            // throws. A null array throws the same payload-size exception.
            if (data.Length - index < PAYLOAD_SIZE) {
                throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Config: invalid payload data length.");
            }

            RxNum = data[index];
            ChMemGroups = data[index + 1];
            ChMemChannels = data[index + 2];
        }
        #endregion
    }
}
