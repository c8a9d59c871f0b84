using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// RF power profile currently loaded on a transmitter: its index byte followed by its name,
    /// which takes the rest of the payload.
    /// </summary>
    public class PowerProfileInfo : DeviceData, ISetFromPayload
    {
        private const int MIN_PAYLOAD_SIZE = 1;

        public int Index { get; private set; }
        public string Name { get; private set; } = "";

        public PowerProfileInfo(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("PowerProfileInfo: null payload data.");
            }
            if ((data.Length - index) < MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("PowerProfileInfo: invalid payload data length.");
            }

            Index = ExtractUInt8(data, ref index);
            Name = ExtractString(data, ref index, data.Length - index);
        }
    }
}
