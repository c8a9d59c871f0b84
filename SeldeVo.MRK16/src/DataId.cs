/*
 * Defines the numeric identifiers of the device's parameters, grouped into ranges by base value:
 * common fields from 0x00, per-antenna fields from 0x100, diagnostics from 0x200, expansion-board
 * fields from 0x400 and PTT routing from 0x500, plus a separate SaId set. Antenna and MRK16 cast
 * these values to int or uint to look parameters up by ID.
 */
namespace SeldeVo.MRK16
{
    public class DataId
    {
        public enum DomainId
        {
            USER = 0x00,
            SA = 0x02,
        }

        public class UserBasic
        {
            internal const string GROUP_COMMON = "COMMON";       // All fields primarily common
            internal const string GROUP_ANTENNA = "ANTENNAS";     // All fields primarily for antennas
            internal const string GROUP_DIAGNOSTIC = "DIAGNOSTIC";  // All fields primarily for diagnostics
            internal const string GROUP_EXP2_BOARD = "EXP2_BOARD";    // All fields primarily for EXP2 board
            internal const string GROUP_PTT = "PTT";        // All fields primarily for PTT

            public enum UserId
            {
                // Common Fields
                // ---------------------------------------
                DEVICE_NAME = 0x00,
                SLOT_DEVICE = 0x01,
                MAC_AD = 0x02,
                DANTE1_MAC_AD = 0x03,
                DANTE2_MAC_AD = 0x04,
                AUX_BOARD_TYPE = 0x05,
                SA_ENABLED = 0x06,
                PTT_EN = 0x07,
                DHCP = 0x08,
                STATIC_IP = 0x09,
                NETMASK = 0x0A,


                // Each antenna has its own copy:
                // ---------------------------------------
                ANTENNA_NAME = 0x100,
                /// <summary>
                /// The per-antenna IDs repeat for every antenna, so a parameter is identified by ID
                /// together with its Index; Antenna filters on Index before keying by these values.
                /// </summary>
                ANTENNA_ON = 0x101,
                BOOSTER = 0x102,
                V_MEAS_A = 0x103,
                V_MEAS_B = 0x104,
                I_MEAS_A = 0x105,
                I_MEAS_B = 0x106,
                RF = 0x107,


                // Diagnostic parameters
                // ---------------------------------------
                DIAGNO_1V1 = 0x200,
                /// <summary>
                /// Diagnostic IDs are fixed offsets from DIAGNO_1V1, e.g. DIAGNO_TEMP_MB is 0x200 +
                /// 0x0C = 0x20C, so reordering the members does not change their values.
                /// </summary>
                DIAGNO_1V2 = DIAGNO_1V1 + 0x01,
                DIAGNO_1V8 = DIAGNO_1V1 + 0x02,
                DIAGNO_3V3 = DIAGNO_1V1 + 0x03,
                DIAGNO_12V_A = DIAGNO_1V1 + 0x04,
                DIAGNO_12V_RAW = DIAGNO_1V1 + 0x05,
                DIAGNO_MINUS_12V_A = DIAGNO_1V1 + 0x06,
                DIAGNO_1V8_A = DIAGNO_1V1 + 0x07,
                DIAGNO_V_XLR_SENSE = DIAGNO_1V1 + 0x08,
                DIAGNO_5V_HP = DIAGNO_1V1 + 0x09,
                DIAGNO_VREF = DIAGNO_1V1 + 0x0A,
                DIAGNO_XLR_BATT_SENSE = DIAGNO_1V1 + 0x0B,
                DIAGNO_TEMP_MB = DIAGNO_1V1 + 0x0C,

                // EXP 2 parameters
                // ---------------------------------------
                EXP2_ID = 0x400,
                EXP2_SERIAL = 0x401,
                EXP2_OPT_ACTIVATION = 0x402,
                EXP2_OPT_LEV_A = 0x403,         // Optical level for cannel A
                EXP2_OPT_LEV_B = 0x404,
                EXP2_RF_LEV_A = 0x405,          // RF level for cannel A
                EXP2_RF_LEV_B = 0x406,
                EXP2_VOLT_3V3 = 0x407,          // Module power supply voltage
                EXP2_VOLT_VAMP = 0x408,         // VAMP power supply voltage
                EXP2_TEMP_PWR_SUPPLY = 0x409,   // Module power supply temperature
                EXP2_TEMP_OPT_AMP = 0x40A,      // Optical amplifier temperature

                // PTT
                // ---------------------------------------
                RX_1_PTT_EN = 0x500,
                /// <summary>
                /// PTT IDs come in blocks of four per receiver, EN then AN_OUT, DANTE_OUT and
                /// DIG_OUT, so receiver n starts at 0x500 + 4 × (n − 1); e.g. receiver 3 starts at
                /// 0x508 and its DIG_OUT is 0x50B.
                /// </summary>
                RX_1_PTT_AN_OUT = 0x501,
                RX_1_PTT_DANTE_OUT = 0x502,
                RX_1_PTT_DIG_OUT = 0x503,
                RX_2_PTT_EN = 0x504,
                RX_2_PTT_AN_OUT = 0x505,
                RX_2_PTT_DANTE_OUT = 0x506,
                RX_2_PTT_DIG_OUT = 0x507,
                RX_3_PTT_EN = 0x508,
                RX_3_PTT_AN_OUT = 0x509,
                RX_3_PTT_DANTE_OUT = 0x50A,
                RX_3_PTT_DIG_OUT = 0x50B,
                RX_4_PTT_EN = 0x50C,
                RX_4_PTT_AN_OUT = 0x50D,
                RX_4_PTT_DANTE_OUT = 0x50E,
                RX_4_PTT_DIG_OUT = 0x50F,

            }

            /// <summary>
            /// These values are decimal, so MODE is 0x193 and MEASURE_TIME 0x196, which do not
            /// coincide with the hexadecimal EXP2 IDs 0x403 and 0x406.
            /// </summary>
            public enum SaId
            {
                MODE = 403,
                MEASURE_TIME = 406,
            }
        }
    }
}
