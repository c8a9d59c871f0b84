/*
 * Holds only integer constants, nested by domain and scope, that the processor uses as lookup
 * keys. DOMAIN_ID selects the domain in the data list, Common ids index the unit's parameter set,
 * and Channeled ids index each receiver's set. Enums has its own numbering, so the same name in
 * different classes carries different values (COUNTRY is 6 in Enums and 3 in Common). An id the
 * loaded data list lacks is skipped wherever Proc checks ContainsKey before use.
 */
namespace SeldeVo.MCR54_Dual
{
    /// <summary>
    /// Parameter identifiers, grouped under a domain id and split by scope: per-receiver enum
    /// selectors, device-wide values and per-channel values.
    /// </summary>
    public class DataId
    {
        public class UserBasic
        {
            /// <summary>
            /// Proc looks up the user domain in DataList.Domains by this key, both for the unit's
            /// parameters and for each receiver's.
            /// </summary>
            public const int DOMAIN_ID = 0;

            /// <summary>
            /// Indexes of the enumerated user parameters, numbered densely from 0 to 22.
            /// </summary>
            public class Enums
            {
                public const int SQUELCH_UNIT = 0;
                public const int TSQ_SEL = 1;
                public const int RX_BW = 2;
                public const int SIG_PH = 3;
                public const int RSSI_DETECTOR = 4;
                public const int DIV_MODE = 5;
                public const int COUNTRY = 6;
                public const int RF_BAND_MODE = 7;
                public const int CH_SEL_MODE = 8;
                public const int OUT_MODE = 9;
                public const int LED_MODE = 10;
                public const int HP_SIG_SEL = 11;
                public const int DIG_OUT_ROUTE = 12;
                public const int SCAN_MODE = 13;
                public const int CAL_TONE = 14;
                public const int TSQ_ADV = 15;
                public const int SQ_MODE = 16;
                public const int BASE_OUT = 17;
                public const int CAL_TONE_ACTIVATION = 18;
                public const int SONY2_OUT_ATT = 19;
                public const int SONY_OUT_ATT = 20;
                public const int PTT_SEL = 21;
                public const int ROUTE_OUT_SEL = 22;
            }

            /// <summary>
            /// Device-wide parameter ids. The numbering has gaps (12, 27) and a second range from
            /// 512 upward, so ids cannot be assumed consecutive.
            /// </summary>
            public class Common
            {
                public const int DPY_BR = 0;
                public const int DPY_LOW_TIMEOUT = 1;
                public const int DPY_OFF_TIMEOUT = 2;
                public const int COUNTRY = 3;
                public const int RF_BAR_MODE = 4;
                public const int CH_SEL_MODE = 5;
                public const int AES3_MODE = 6;
                public const int LED_MODE = 7;
                public const int PANEL_LOCKED = 8;
                public const int HP_VOL = 9;
                public const int HP_SIG_SEL = 10;
                public const int HP_RX_SEL = 11;
                public const int AN_OUT_TOP1 = 13;
                public const int AN_OUT_TOP2 = 14;
                public const int CAMERA_SIGNALLING_AUDIO = 15;
                public const int CAMERA_SIGNALLING_TX_BATT_LOW = 16;
                public const int CAL_TONE_FREQ = 17;
                public const int LOCAL_SCAN_MODE = 18;
                public const int TOP_OUT1_GAIN = 19;
                public const int TOP_OUT2_GAIN = 20;
                /// <summary>
                /// Shares the value 20 with TOP_OUT2_GAIN, so a switch over these ids cannot hold
                /// both as separate cases.
                /// </summary>
                public const int BASE_OUT = 20;
                public const int BASE_OUT_SEL = 21;
                public const int CAL_TONE_LEVEL = 22;
                public const int CAL_TONE_ACTIVATION = 23;
                public const int SONY2_OUT_ATT = 24;
                public const int SONY_OUT_ATT = 25;
                public const int BASE1_SEL = 26;
                public const int TOP_SEL = 28;
                /// <summary>
                /// The range from 512 has its own gaps: 529 to 533, 535, 538 and 541 are unused.
                /// </summary>
                public const int EXPANDER_EN = 512;
                public const int RF_BOARD_ID = 513;
                public const int RF_BOARD_SERIAL = 514;
                public const int BASE_BOARD_ID = 515;
                public const int BASE_BOARD_SERIAL = 516;
                public const int PANEL_BOARD_ID = 517;
                public const int PANEL_BOARD_SERIAL = 518;
                /// <summary>
                /// VOLT_VBAT through VOLT_RF_1V8 take the eight consecutive values 519 to 526.
                /// ReadAllVoltages loops over that span by number, so an id inserted or renumbered
                /// inside it changes what is read.
                /// </summary>
                public const int VOLT_VBAT = 519;
                public const int VOLT_3V3 = 520;
                public const int VOLT_1V8 = 521;
                public const int VOLT_1V1 = 522;
                public const int VOLT_pV5 = 523;
                public const int VOLT_mV5 = 524;
                public const int VOLT_RF_3V3 = 525;
                public const int VOLT_RF_1V8 = 526;
                public const int BASE_NAME = 527;
                public const int BASE_OUT_NUM = 528;
                public const int BASE1_SEL_VISIBLE = 534;
                public const int TOP_SEL_VISIBLE = 536;
                public const int BASE1_SEL_EDITABLE = 537;
                public const int TOP_SEL_EDITABLE = 539;
                public const int OUT_MASK_ON_BASE1 = 540;
                public const int OUT_MASK_ON_TOP = 542;
            }

            /// <summary>
            /// Per-channel parameter ids start at 1024, which keeps them apart from the device-wide
            /// range.
            /// </summary>
            public class Channeled
            {
                /// <summary>
                /// RX_NAME is the only receiver setting that a show restore writes as text; the
                /// others are written as integers.
                /// </summary>
                public const int RX_NAME = 1024;
                public const int PWR_ON = 1025;
                public const int GROUP = 1026;
                public const int CHANNEL = 1027;
                /// <summary>
                /// TUNED_FREQ is the one id from RX_NAME to DIVERSITY_MODE that Proc leaves out of
                /// the receiver settings restored from a show.
                /// </summary>
                public const int TUNED_FREQ = 1028;
                public const int SQ_INDEX = 1029;
                public const int TSQ_SEL = 1030;
                public const int NOISE_SQ = 1031;
                public const int SQ_ON_DELAY = 1032;
                public const int TSQ_ON_DELAY = 1033;
                public const int RX_BAND = 1034;
                /// <summary>
                /// EnabledNR takes the offered companders from the enum behind this parameter, in
                /// the first receiver set that holds it.
                /// </summary>
                public const int COMPANDER = 1035;
                public const int TX_BATTERY_MONITOR = 1036;
                public const int DIVERSITY_MODE = 1037;
                public const int LINE_AN_GAIN = 1038;
                public const int LINE_DIG_GAIN = 1039;
                public const int SIG_PHASE = 1040;
                public const int RSSI_DETECTOR = 1041;
                /// <summary>
                /// 1042, 1049 and 1050 are unused, so code walking the per-channel ids by number
                /// has to skip absent keys.
                /// </summary>
                public const int ADV_TSQ = 1043;
                public const int SQ_MODE = 1044;
                public const int TOP_LEVEL = 1045;
                public const int PTT = 1046;
                public const int PTT_BASE = 1047;
                public const int PTT_TOP = 1048;
                public const int FORCE_MUTE = 1051;
            }
        }
    }
}
