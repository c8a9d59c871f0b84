/*
 * Defines the numeric IDs for the device's data items, grouped by domain, with each nested class
 * holding its domain number and the item IDs within it. UserBasic is domain 0x0000, with settings
 * at 0x0000–0x000D and status values starting at 0x0400.
 */
namespace SeldeVo.SPL22xx
{
    public class DataId
    {
        public class UserBasic
        {
            public const int DOMAIN = 0x0000;

            /*
             * Settings IDs
             */
            public const int DEVICE_NAME = 0x0000;
            /// <summary>
            /// The four antennas follow the fixed order A1, B1, A2, B2 in every settings group, so
            /// each group takes four consecutive IDs.
            /// </summary>
            public const int ANT_NAME_A1 = 0x0001;
            public const int ANT_NAME_B1 = 0x0002;
            public const int ANT_NAME_A2 = 0x0003;
            public const int ANT_NAME_B2 = 0x0004;
            public const int ANT_IN_A1 = 0x0005;
            public const int ANT_IN_B1 = 0x0006;
            public const int ANT_IN_A2 = 0x0007;
            public const int ANT_IN_B2 = 0x0008;
            public const int ANT_BIAS_A1 = 0x0009;
            public const int ANT_BIAS_B1 = 0x000A;
            public const int ANT_BIAS_A2 = 0x000B;
            public const int ANT_BIAS_B2 = 0x000C;
            public const int LOCK = 0x000D;

            /*
             * Status IDs
             */
            public const int ANT_V_A1 = 0x0400;
            /// <summary>
            /// Voltage and current readings use the same A1, B1, A2, B2 order as the settings,
            /// followed by the three supply voltages.
            /// </summary>
            public const int ANT_V_B1 = 0x0401;
            public const int ANT_V_A2 = 0x0402;
            public const int ANT_V_B2 = 0x0403;
            public const int ANT_I_A1 = 0x0404;
            public const int ANT_I_B1 = 0x0405;
            public const int ANT_I_A2 = 0x0406;
            public const int ANT_I_B2 = 0x0407;
            public const int VOL_5VA = 0x0408;
            public const int VOL_5VB = 0x0409;
            public const int VOL_12V = 0x040A;
        }
    }
}
