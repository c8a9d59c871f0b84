/*
 * Defines the numeric identifiers for parameters in the device data list: a domain number, group
 * label strings, and the UserId enum. The channel classes cast UserId values to uint and use them
 * as keys into their UserParameters map. The members fall into blocks, and each block starts at an
 * explicit value (0, 100, 200, 300 and so on up to 858).
 */
namespace SeldeVo.BFLx2
{
    public static class DataId
    {
        public static class UserBasic
        {
            /// <summary>
            /// Has the same value, 0, as DomainId.USER below.
            /// </summary>
            public const int DOMAIN_ID = 0;

            /// <summary>
            /// Label strings, one for each name from MISC to LORA_RMT.
            /// </summary>
            public static class GroupNames
            {
                public static string MISC = "MISC";
                public static string BT = "BT";
                public static string TR = "TR";
                public static string TX = "TX";
                public static string RX = "RX";
                public static string DIAGNOSTIC = "DIAGNOSTIC";
                public static string DIAGNOSTIC_TX = "DIAGNOSTIC_TX";
                public static string DIAGNOSTIC_RX = "DIAGNOSTIC_RX";
                public static string LORA_RMT = "LORA_RMT";
            }

            /// <summary>
            /// Members without a value take the previous value plus one, so LED_STYLE is 1 and
            /// VIN_USER_THRESHOLD_LOW is 18. Inserting or reordering a member renumbers every
            /// member after it up to the next explicit value, which changes the keys the channels
            /// look up.
            /// </summary>
            public enum UserId : int
            {
                //misc group
                //0x0000~ 
                LED_BRIGHTNESS = 0,
                LED_STYLE,
                DPY_BRIGHTNESS,
                DPY_DIR,
                DPY_LOW_TIMEOUT,
                DPY_OFF_TIMEOUT,
                DPY_LOCK_TIMEOUT,
                PANEL_LOCKED,
                MAC_ADDR,
                SFP_ENABLE,
                SFP_MODEL,
                SFP_TYPE,
                SFP_WAVELENGTH,
                SFP_USER_MODEL,
                SFP_USER_TYPE,
                SFP_USER_WAVELENGTH,
                SFP_DETECT,
                VIN_USER_ALARM_EN,
                VIN_USER_THRESHOLD_LOW,
                //bt group
                //0x0064~
                BT_ENABLE = 100,
                BT_MAC,
                BT_MODE,
                BT_PASSCODE_ENABLE,
                BT_PASSCODE_VALUE,
                //tx group
                NAME = 200,
                BOOST_DC,
                GAIN,
                MODE,//for tx
                /// <summary>
                /// Starts a second tx block: TX_TUNE_FREQ is 301, TX_LINK_ENABLE 302, TX_TUNE_BAND
                /// 303, TX_AGC_ENABLE 304 and TX_LINK_PWR 305.
                /// </summary>
                TX_FILTER_IDX = 300,
                TX_TUNE_FREQ,
                TX_LINK_ENABLE,
                TX_TUNE_BAND,
                TX_AGC_ENABLE,
                TX_LINK_PWR,
                //rx group
                //0x0190~
                RX_IFB_AMPL_SEL = 400,
                RX_IFB_AMPL_CUSTOM_GAIN,
                RX_IFB_AMPL_GAIN,
                RX_IFB_AMPL_POWER,
                RX_IFB_GAIN,
                //diagnos group
                //0x01F4~
                VIN = 500,
                DIAGNO_P1V1,
                DIAGNO_P3V3,
                DIAGNO_P5V,
                DIAGNO_M5V,
                DIAGNO_P12V6,
                DIAGNO_ANT_V,
                DIAGNO_ANT_I,
                DIAGNO_TEMP_MAIN,
                //diagno tx
                DIAGNO_TX_RF_DET_V = 600,
                DIAGNO_TX_LAS_DET_I,
                DIAGNO_TX_TEMP,
                //diagno rx
                DIAGNO_RX_PD_MON_W = 700,
                DIAGNO_RX_TEMP,
                //lora rmt
                LORA_RMT_MASTER_SEND_CMD = 858
            }
        }

        public enum DomainId : int
        {
            USER = 0x00,
        }

    }
}
