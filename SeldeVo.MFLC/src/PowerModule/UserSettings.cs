/*
 * Decodes a settings reply that carries one parameter at a time: a parameter id byte followed by
 * its value. Only the field named by the id changes and the others keep their earlier values. An
 * unknown id changes nothing.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MFLC.PowerModule
{
    public enum SupplyOutSelection : int
    {
        Pri = 0,
        Sec
    }

    public class UserSettings : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 2;

        public enum Param : int
        {
            ExtOutSel,
            LeadOutSel,
            ShareLithium
        };

        public SupplyOutSelection ExternalOutSel { get; private set; }
        public SupplyOutSelection LeadOutSel { get; private set; }
        public bool ShareLithium { get; private set; }

        public UserSettings(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("Data: null payload data.");
            if (data.Length - index < PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("Data: invalid payload data length.");

            // Example: bytes 1, 1 set LeadOutSel to Sec; bytes 2, 0 clear ShareLithium.
            Param param = (Param)ExtractUInt8(data, ref index);
            switch (param)
            {
                case Param.ExtOutSel:
                    ExternalOutSel = (SupplyOutSelection)ExtractUInt8(data, ref index);
                    break;
                case Param.LeadOutSel:
                    LeadOutSel = (SupplyOutSelection)ExtractUInt8(data, ref index);
                    break;
                case Param.ShareLithium:
                    ShareLithium = ExtractBool(data, ref index);
                    break;
                default:
                    break;
            }
        }
    }
}
