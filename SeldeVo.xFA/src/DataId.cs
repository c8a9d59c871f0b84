namespace SeldeVo.xFA
{
    /// <summary>
    /// Header of the message DataList Get Data Answer (in /Physical/PLProcessor/PLDevices/DataListsPLxfA/userBasic.xml)
    /// </summary>
    public class DataId
    {
        /// <summary>
        /// Filter type enum id.
        /// </summary>
        public const int ENUM_FILTER_TYPE = 0;

        /// <summary>
        /// Gain mode enum id.
        /// </summary>
        public const int ENUM_GAIN_MODE = 1;

        /// <summary>
        /// Display rotation enum id.
        /// </summary>
        public const int ENUM_DPY_ROTATION = 2;

        /// <summary>
        /// Tunable filter string.
        /// </summary>
        public const string FILT_TUNABLE = "Tunable";

        /// <summary>
        /// Narrow band string.
        /// </summary>
        public const string FILT_NB = "NB";

        /// <summary>
        /// Wide band string.
        /// </summary>
        public const string FILT_WB = "WB";

        /// <summary>
        /// Gain mode off string.
        /// </summary>
        public const string GAIN_MODE_OFF = "OFF";

        /// <summary>
        /// Gain mode bypass string.
        /// </summary>
        public const string GAIN_MODE_BYPASS = "Bypass";

        /// <summary>
        /// Gain mode normal string.
        /// </summary>
        public const string GAIN_MODE_NORMAL = "Normal";

        /// <summary>
        /// User basic data list.
        /// </summary>
        public class UserBasic
        {
            /// <summary>
            /// DOMAIN and NAME are both 0: the first is the domain id and the second is the first
            /// parameter id inside that domain.
            /// </summary>
            public const int DOMAIN = 0;
            public const int NAME = 0;
            public const int TUN_FILT_FREQ = 1;
            public const int FIXED_FILT_FREQ = 2;
            public const int FILT_TYPE = 3;
            public const int GAIN_MODE = 4;
            public const int GAIN = 5;
            public const int BOOST = 6;
            public const int REMOTE = 7;
            public const int LED = 8;
            public const int DPY_BR = 9;
            public const int DPY_TIMEOUT = 10;
            public const int DPY_COLOR_MODE = 11;
            public const int DC_IN = 12;
            public const int DC_OUT = 13;
            /// <summary>
            /// IDs 14 to 17 and 19 are binary parameters, decoded by TIProc into FilterId,
            /// FiltersInfo, TunableInfo, GainInfo and FilterTypeNames.
            /// </summary>
            public const int FILTER_ID = 14;
            public const int FILTERS_INFO = 15;
            public const int TUN_INFO = 16;
            public const int GAIN_INFO = 17;
            public const int DPY_ROTATION = 18;
            /// <summary>
            /// Each ID has to match the parameter ID declared in the data list XML, for example
            /// 0x13 for "Filter type name".
            /// </summary>
            public const int FILTER_TYPE_NAME = 19;
        }

        /// <summary>
        /// SD1 data list.
        /// </summary>
        public class SD1xx
        {
            /// <summary>
            /// This domain id is hexadecimal, while the UserBasic ids are decimal.
            /// </summary>
            public const int DOMAIN = 0x08;
            public const int NAME = 3;
        }
    }
}
