/*
 * Holds the tuned frequency, decoded through ChMem.GetFreqFromMsgPayload from a payload of at
 * least three bytes.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class TunedFreq : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 3;

        private int _freqHz;
        public int FreqHz
        {
            get { return _freqHz; }
            set { Set(ref _freqHz, value); }
        }

        public TunedFreq(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("TunedFreq: null payload data.");

            }

            // Only a minimum length is checked, unlike the exact five bytes TunedChannel requires,
            // so a longer payload is accepted.
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("TunedFreq: invalid payload data length.");
            }

            FreqHz = ChMem.GetFreqFromMsgPayload(data, index, 250, _endianness);
        }
    }
}
