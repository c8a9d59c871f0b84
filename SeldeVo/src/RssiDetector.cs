using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// RSSI detector selected on a receiver channel, read from a single byte.
    /// </summary>
    public class RssiDetector : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        /// <summary>
        /// UA880 and UHF come last: a receiver that lacks a detector falls back to a lower one.
        /// </summary>
        public enum Detector
        {
            None = 0,
            Peak = 1,
            RMS = 2,
            True_Avarage = 3,
            UA880 = 4,
            UHF = 5,
        };

        public Detector Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("RssiDetector: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("RssiDetector: invalid payload data length.");
            }

            Value = (Detector)data[index];
        }
    }
}
