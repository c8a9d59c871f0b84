/*
 * Decodes a one-byte power module configuration into a map of enabled supplies. Bits 0 to 4 set
 * SupplyExt, SupplyLead, SupplyLithium1, SupplyLithium2 and Supply48V. Supply24V starts true and
 * no bit changes it.
 */
using System.Collections.Generic;

using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MFLC.PowerModule
{
    public enum SupplyId : int
    {
        Supply24V = 0,
        Supply48V,
        SupplyLead,
        SupplyExt,
        SupplyLithium1,
        SupplyLithium2,
        SupplyPri,
        SupplySec,
        NUM
    }

    public class Config : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public Dictionary<SupplyId, bool> EnabledPowerSupplies { get; private set; }

        public Config(WDevice.Endianness endianness) : base(endianness)
        {
            // The map holds six of the eight SupplyId values; looking up SupplyPri or SupplySec
            // throws KeyNotFoundException.
            EnabledPowerSupplies = new Dictionary<SupplyId, bool>
            {
                { SupplyId.Supply24V, true },
                { SupplyId.SupplyExt, false },
                { SupplyId.SupplyLead, false },
                { SupplyId.SupplyLithium1, false },
                { SupplyId.SupplyLithium2, false },
                { SupplyId.Supply48V, false }
            };
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("Config: null payload data.");
            if (data.Length - index < PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("Config: invalid payload data length.");

            // Example: 0x11 enables SupplyExt and Supply48V and disables the other three mapped
            // supplies; bits 5 to 7 are ignored.
            byte status = ExtractUInt8(data, ref index);

            EnabledPowerSupplies[SupplyId.SupplyExt] = ((status & (1 << 0)) != 0);
            EnabledPowerSupplies[SupplyId.SupplyLead] = ((status & (1 << 1)) != 0);
            EnabledPowerSupplies[SupplyId.SupplyLithium1] = ((status & (1 << 2)) != 0);
            EnabledPowerSupplies[SupplyId.SupplyLithium2] = ((status & (1 << 3)) != 0);
            EnabledPowerSupplies[SupplyId.Supply48V] = ((status & (1 << 4)) != 0);
        }
    }
}
