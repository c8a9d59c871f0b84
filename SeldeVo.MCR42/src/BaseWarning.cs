/*
 * Decodes and re-encodes one warning byte whose four low bits flag audio and battery warnings for
 * two receiver/transmitter pairs. SetFromPayload reads the bits into properties, and Value
 * rebuilds the byte from them.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    public class BaseWarning : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;
        public bool AudioRx1 { get; set; }
        public bool BattTx1 { get; set; }
        public bool AudioRx2 { get; set; }
        public bool BattTx2 { get; set; }

        #region ISetFromPayload
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null) throw new MsgPayloadSizeException("BaseWarning: null payload data.");
            // Only the single byte at index is read, so trailing bytes are allowed. For 0x05,
            // AudioRx1 and AudioRx2 become true and both battery flags false.
            if ((data.Length - index) < PAYLOAD_SIZE) throw new MsgPayloadSizeException("BaseWarning: invalid payload data length.");
            AudioRx1 = ((data[index] & 0x01) != 0);
            BattTx1 = ((data[index] & 0x02) != 0);
            AudioRx2 = ((data[index] & 0x04) != 0);
            BattTx2 = ((data[index] & 0x08) != 0);
        }
        #endregion

        #region Internal Methods
        internal byte Value
        {
            // Higher bits of the received byte are not kept, so 0xF3 decodes and comes back as
            // 0x03.
            get
            {
                byte tmp = 0;
                if (AudioRx1) tmp = (byte)(tmp | 0x01);
                if (BattTx1) tmp = (byte)(tmp | 0x02);
                if (AudioRx2) tmp = (byte)(tmp | 0x04);
                if (BattTx2) tmp = (byte)(tmp | 0x08);
                return tmp;
            }
        }
        #endregion
    }
}
