/*
 * Holds the tuned group, channel and frequency, filled from a fixed five-byte payload: one byte
 * for the group, one for the channel, then the frequency decoded by ChMem.GetFreqFromMsgPayload
 * from the remaining three bytes.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class TunedChannel : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 5;

        private int _group;
        public int Group
        {
            get { return _group; }
            set { Set(ref _group, value); }
        }
        private int _channel;
        public int Channel
        {
            get { return _channel; }
            set { Set(ref _channel, value); }
        }
        private int freqHz;
        public int FreqHz
        {
            get { return freqHz; }
            set { Set(ref freqHz, value); }
        }

        public TunedChannel(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("TunedChannel: null payload data.");

            }

            // The length must match exactly, so a payload with extra trailing bytes is rejected
            // rather than truncated.
            if ((data.Length - index) != PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("TunedChannel: invalid payload data length.");
            }

            Group = data[index];
            Channel = data[index + 1];
            // The frequency starts at offset 2 and is decoded with the same 250 argument that
            // TunedFreq passes, so both classes report tuned frequency the same way.
            FreqHz = ChMem.GetFreqFromMsgPayload(data, index + 2, 250, _endianness);
        }
    }
}
