using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Remote scan settings echoed by a receiver: start, stop and step frequency, then the
    /// timeout. NETv2 receivers send the frequencies as 24-bit values in 250 Hz units (as channel
    /// frequencies), NETv21 ones as 32-bit values in Hz; the timeout is 16-bit in both.
    /// </summary>
    public class RemoteScanData : DeviceData, ISetFromPayload
    {
        private const int NETV2_FREQ_UNIT_HZ = 250;
        private const int NETV2_PAYLOAD_SIZE = 3 * 3 + 2;
        private const int NETV21_PAYLOAD_SIZE = 3 * 4 + 2;

        private readonly bool _isNetV2;

        public int StartHz { get; private set; }
        public int StopHz { get; private set; }
        public int StepHz { get; private set; }
        public int Timeout { get; private set; }

        public RemoteScanData(WDevice.Endianness endianness, bool isNetV2 = false)
            : base(endianness)
        {
            _isNetV2 = isNetV2;
        }

        public void SetFromPayload(byte[] data, int index = 0)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("RemoteScanData: null payload data.");
            }
            if ((data.Length - index) < (_isNetV2 ? NETV2_PAYLOAD_SIZE : NETV21_PAYLOAD_SIZE))
            {
                throw new MsgPayloadSizeException("RemoteScanData: invalid payload data length.");
            }

            if (_isNetV2)
            {
                StartHz = ChMem.GetFreqFromMsgPayload(data, index, NETV2_FREQ_UNIT_HZ, _endianness);
                StopHz = ChMem.GetFreqFromMsgPayload(data, index + 3, NETV2_FREQ_UNIT_HZ, _endianness);
                StepHz = ChMem.GetFreqFromMsgPayload(data, index + 6, NETV2_FREQ_UNIT_HZ, _endianness);
                index += 9;
            }
            else
            {
                StartHz = ExtractInt32(data, ref index);
                StopHz = ExtractInt32(data, ref index);
                StepHz = ExtractInt32(data, ref index);
            }
            Timeout = ExtractUInt16(data, ref index);
        }
    }
}
