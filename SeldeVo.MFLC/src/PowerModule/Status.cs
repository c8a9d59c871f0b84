/*
 * Decodes the power module's 30-byte status block into flags, temperature, LED colors, supply
 * voltages and currents. SetFromPayload reads fields through the base Extract helpers, which
 * advance index, so the order of the reads fixes the wire layout: a 16-bit flag word, a signed
 * temperature byte, five LED bytes, eight 16-bit voltages and three 16-bit currents. The
 * constructor fills every dictionary with all its keys, so parsing only overwrites existing
 * entries.
 */
using System.Collections.Generic;

using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MFLC.PowerModule
{
    public enum LedColor
    {
        Off = 0,
        Red,
        Green,
        Blue,
        Orange,
    }

    public enum LedId : int
    {
        Led1 = 0,
        Led2,
        Led3,
        Led4,
        Led5,
        Led6,
        Led7,
        Led8,
        Led9
    }

    public enum CurrentId : int
    {
        Primary = 0,
        Secondary,
        Lead,
        NUM
    }

    public class Status : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// 2 flag bytes, 1 temperature byte, 5 LED bytes, 16 voltage bytes and 6 current bytes add
        /// up to 30; longer buffers are accepted.
        /// </summary>
        private const int PAYLOAD_SIZE = 30;

        public bool FanIsActive { get; private set; }

        public bool FanIsOnAlarm { get; private set; }
        public bool OverTempAlarm { get; private set; }

        public EepromStatus Eeprom;

        public bool IsBatteryCharging { get; private set; }

        public int Temperature { get; private set; }

        /// <summary>
        /// Led color per led
        /// </summary>
        public Dictionary<LedId, LedColor> Leds;

        /// <summary>
        /// Voltage per supply
        /// </summary>
        public Dictionary<SupplyId, double> Voltages { get; private set; }

        /// <summary>
        /// Current per supply
        /// </summary>
        public Dictionary<CurrentId, int> Currents { get; private set; }

        public Status(WDevice.Endianness endianness) : base(endianness)
        {
            Leds = new Dictionary<LedId, LedColor>()
            {
                { LedId.Led1, LedColor.Off },
                { LedId.Led2, LedColor.Off },
                { LedId.Led3, LedColor.Off },
                { LedId.Led4, LedColor.Off },
                { LedId.Led5, LedColor.Off },
                { LedId.Led6, LedColor.Off },
                { LedId.Led7, LedColor.Off },
                { LedId.Led8, LedColor.Off },
                { LedId.Led9, LedColor.Off }
            };

            Voltages = new Dictionary<SupplyId, double>()
            {
                { SupplyId.Supply24V, 0.0 },
                { SupplyId.Supply48V, 0.0 },
                { SupplyId.SupplyLead, 0.0 },
                { SupplyId.SupplyExt, 0.0 },
                { SupplyId.SupplyLithium1, 0.0 },
                { SupplyId.SupplyLithium2, 0.0 },
                { SupplyId.SupplyPri, 0.0 },
                { SupplyId.SupplySec, 0.0 }
            };

            Currents = new Dictionary<CurrentId, int>()
            {
                { CurrentId.Primary, 0 },
                { CurrentId.Secondary, 0 },
                { CurrentId.Lead, 0 }
            };
        }

        public enum EepromStatus
        {
            OK = 0,
            Uncal,
            InvalidVer,
            InvalidCrc,
            Error,
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("Status: null payload data.");
            if (data.Length - index < PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("Status: invalid payload data length.");

            ushort sts = ExtractUInt16(data, ref index);

            // The low three bits hold the EEPROM state and bits 3 to 6 hold the fan, alarm and
            // charging flags; the higher bits are ignored.
            Eeprom = (EepromStatus)(sts & 0x0007);
            FanIsActive = (sts & 0x0008) != 0;
            FanIsOnAlarm = (sts & 0x0010) != 0;
            OverTempAlarm = (sts & 0x0020) != 0;
            IsBatteryCharging = (sts & 0x0040) != 0;

            /* temperature */
            Temperature = ExtractInt8(data, ref index);

            /* leds */
            sts = ExtractUInt8(data, ref index);
            // Each LED byte packs two colors, low nibble first; for example, 0x21 gives Led1 Red
            // and Led2 Green. The high nibble of the fifth LED byte is not read.
            Leds[LedId.Led1] = (LedColor)(sts & 0x0F);
            Leds[LedId.Led2] = (LedColor)((sts & 0xF0) >> 4);

            sts = ExtractUInt8(data, ref index);
            Leds[LedId.Led3] = (LedColor)(sts & 0x0F);
            Leds[LedId.Led4] = (LedColor)((sts & 0xF0) >> 4);

            sts = ExtractUInt8(data, ref index);
            Leds[LedId.Led5] = (LedColor)(sts & 0x0F);
            Leds[LedId.Led6] = (LedColor)((sts & 0xF0) >> 4);

            sts = ExtractUInt8(data, ref index);
            Leds[LedId.Led7] = (LedColor)(sts & 0x0F);
            Leds[LedId.Led8] = (LedColor)((sts & 0xF0) >> 4);

            sts = ExtractUInt8(data, ref index);
            Leds[LedId.Led9] = (LedColor)(sts & 0x0F);

            /* voltages */
            for (SupplyId id = SupplyId.Supply24V; id < SupplyId.NUM; id++)
            {
                // Voltages come as unsigned millivolts in SupplyId order, Supply24V through
                // SupplySec, eight values; for example, 24000 becomes 24.0 V.
                Voltages[id] = ExtractUInt16(data, ref index) / 1000.0; // mV to V
            }

            /* currents */
            for (CurrentId id = CurrentId.Primary; id < CurrentId.NUM; ++id)
            {
                // Currents are signed and stored as raw integers in CurrentId order: Primary,
                // Secondary, Lead.
                Currents[id] = ExtractInt16(data, ref index);
            }
        }
    }
}
