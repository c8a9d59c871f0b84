/*
 * Builds the device power table over several payloads. SetSizeFromPayload reads the entry count,
 * resets the read position and clears Items. Each later SetFromPayload call appends one four-byte
 * entry with the next index. The size call must come first, because entries beyond Size are
 * dropped and Size starts at zero.
 */
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class PowerTable : DeviceData, ISetFromPayload
    {
        // ---------------------------------------
        // Mapping Class <-> Protocol.
        internal const int PAYLOAD_SIZE     = 4;
        // ---------------------------------------

        private int _rdIndex;

        public int Size { get; private set; }

        public List<PowerTableItem> Items { get; private set; }

        public PowerTable(WDevice.Endianness endianness) : base(endianness)
        {
            Items = new List<PowerTableItem>();
        }

        public void SetSizeFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("PowerTable Size: null payload data.");
            }

            if (data.Length - index < 1)
            {
                throw new MsgPayloadSizeException("PowerTable Size: invalid payload data length.");
            }

            Size = ExtractUInt8(data, ref index);
            // Resetting here lets a new size message restart the table from index 0.
            _rdIndex = 0;
            Items.Clear();
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("PowerTable: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("PowerTable: invalid payload data length.");
            }

            // Each item is a 3-character label followed by a 1-byte power level. ExtractString
            // stops at a NUL that ends a shorter label, so the power is read at its fixed place.
            int power = data[index + 3];
            string mnemoniq = ExtractString(data, ref index, 3);
            // For example, with Size 3, a fourth entry payload is read but not stored.
            if (_rdIndex < Size)
            {
                // The stored index is the order of arrival, not a value taken from the payload.
                Items.Add(new PowerTableItem(power, mnemoniq, _rdIndex));
                _rdIndex++;
            }
        }
    }
}
