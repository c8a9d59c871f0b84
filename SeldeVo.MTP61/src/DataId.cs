namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 DataId definitions
    /// </summary>
    public class DataId
    {
        /// <summary>
        /// User Basic DataId List
        /// </summary>
        public class UserBasic
        {
            /// <summary>
            /// Domain ID
            /// </summary>
            public const int DOMAIN_ID = 0;
            /// <summary>
            /// Name
            /// </summary>
            public const int NAME = 0;
            /// <summary>
            /// Group
            /// </summary>
            public const int GROUP = 1;
            /// <summary>
            /// Channel
            /// </summary>
            public const int CHANNEL = 2;
            /// <summary>
            /// Tuned Frequency
            /// </summary>
            public const int TUNED_FREQ = 3;
            /// <summary>
            /// RF Power
            /// </summary>
            public const int RF_POWER = 4;
            /// <summary>
            /// Mod Band
            /// </summary>
            public const int MOD_BAND = 5;
            /// <summary>
            /// Power Table value
            /// </summary>
            public const int POWER_TAB_VALUE = 6;
            /// <summary>
            /// Power Table label
            /// </summary>
            public const int POWER_TAB_LABEL = 7;
            /// <summary>
            /// Compander
            /// </summary>
            public const int COMPANDER = 100;
            /// <summary>
            /// Limiter
            /// </summary>
            public const int LIMITER = 101;
            /// <summary>
            /// Mic Mode
            /// </summary>
            public const int MIC_MODE = 102;
            /// <summary>
            /// Mic Gain
            /// </summary>
            public const int MIC_GAIN = 103;
            /// <summary>
            /// Tone Mode
            /// </summary>
            public const int TONE_MODE = 104;
            /// <summary>
            /// PTT Mode
            /// </summary>
            public const int PTT_MODE = 105;
            /// <summary>
            /// Ph.Inv.
            /// </summary>
            public const int PH_INV = 106;
            /// <summary>
            /// LP Filter
            /// </summary>
            public const int LP_FILTER = 107;
            /// <summary>
            /// HP Filter
            /// </summary>
            public const int HP_FILTER = 108;
            /// <summary>
            /// Battery Data
            /// </summary>
            public const int BATTERY_DATA = 109;
            /// <summary>
            /// Calibration Tone Control
            /// </summary>
            public const int CAL_TONE_CTRL = 110;
            /// <summary>
            /// Calibration Tone Frequency
            /// </summary>
            public const int CAL_TONE_FREQ = 111;
            /// <summary>
            /// Calibration Tone Level
            /// </summary>
            public const int CAL_TONE_LEVEL = 112;
            /// <summary>
            /// LED Style
            /// </summary>
            public const int LED_STYLE = 200;
            /// <summary>
            /// LED Brightness level
            /// </summary>
            public const int LED_BRIGHTNESS = 201;
            /// <summary>
            /// Display Brightness
            /// </summary>
            public const int DPY_BRIGHTNESS = 202;
            /// <summary>
            /// Display Low Timeout
            /// </summary>
            public const int DPY_LOW_TIMEOUT = 203;
            /// <summary>
            /// Display Off Timeout
            /// </summary>
            public const int DPY_OFF_TIMEOUT = 204;
            /// <summary>
            /// Display Direction
            /// </summary>
            public const int DPY_DIR = 205;
            /// <summary>
            /// Display Lock Timeout
            /// </summary>
            public const int DPY_LOCK_TIMEOUT = 206;
            /// <summary>
            /// Panel losked
            /// </summary>
            public const int PANEL_LOCKED = 207;
            /// <summary>
            /// Power Profile
            /// </summary>
            public const int PWR_PROFILE = 208;
            /// <summary>
            /// Bt Enable
            /// </summary>
            public const int BT_ENABLE = 209;
            /// <summary>
            /// Bt Available
            /// </summary>
            public const int BT_AVAILABLE = 210;
            /// <summary>
            /// Bt Mac
            /// </summary>
            public const int BT_MAC = 211;
            /// <summary>
            /// Bt Mode
            /// </summary>
            public const int BT_MODE = 212;
            /// <summary>
            /// Haptic Mode
            /// </summary>
            public const int HAPTIC_MODE = 212;
            /// <summary>
            /// Bt Passcode Enable
            /// </summary>
            public const int BT_PASSCODE_ENABLE = 213;
            /// <summary>
            /// Bt Passcode value
            /// </summary>
            public const int BT_PASSCODE_VALUE = 214;
            /// <summary>
            /// Battery remaining level (%).
            /// </summary>
            public const int BAT_LEVEL = 215;
            /// <summary>
            /// Battery remaining time (min).
            /// </summary>
            public const int BAT_TIME = 216;
            /// <summary>
            /// Battery voltage (mV).
            /// </summary>
            public const int BAT_V = 217;
            /// <summary>
            /// Battery current (mA).
            /// </summary>
            public const int BAT_I = 218;
            /// <summary>
            /// Battery charging status.
            /// </summary>
            public const int BAT_CHR = 219;
            /// <summary>
            /// Recording naming.
            /// </summary>
            public const int REC_NAMING = 220;
            /// <summary>
            /// Recording progressive number.
            /// </summary>
            public const int REC_PROGRESSIVE = 221;
            /// <summary>
            /// Recording scene name.
            /// </summary>
            public const int REC_SCENE = 222;
            /// <summary>
            /// Recording take name.
            /// </summary>
            public const int REC_TAKE = 223;
            /// <summary>
            /// Battery level to show the alert icon on display
            /// </summary>
            public const int BATTERY_SHOW_MODE = 224;
            /// <summary>
            /// Battery temperature (cel).
            /// </summary>
            public const int BAT_TEMP = 225;
            /// <summary>
            /// Recording sound quality.
            /// </summary>
            public const int REC_BITS = 226;
            /// <summary>
            /// Configure the time code output format
            /// </summary>
            public const int LTC_DATE_FORMAT = 227;
            /// <summary>
            /// Configure the time code fps.
            /// </summary>
            public const int LTC_FPS = 228;
            /// <summary>
            /// Recording shot name.
            /// </summary>
            public const int REC_SHOT = 229;
            /// <summary>
            /// Configure the time code source
            /// </summary>
            public const int TC_SOURCE = 230;
            /// <summary>
            /// Charge mode.
            /// </summary>
            public const int RUN_BATT_CHARGE_MODE = 231;
            /// <summary>
            /// MTP Options.
            /// </summary>
            public const int OPTIONS = 232;
            /// <summary>
            /// Daypart active.
            /// </summary>
            public const int OPT_DP_ACTIVE = 233;
            /// <summary>
            /// Battery model.
            /// </summary>
            public const int BATTERY_MODEL = 234;
            /// <summary>
            /// Power Profile item
            /// </summary>
            public const int PWR_PROFILE_ITEM = 300;

            /// <summary>
            /// Enumerated DataId List
            /// </summary>
            public class Enums
            {
                /// <summary>
                /// Battery type
                /// </summary>
                public const int BAT_TYPE = 109;
            }
        }
    }
}
