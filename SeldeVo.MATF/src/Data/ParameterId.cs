namespace SeldeVo.MATF.Data
{
    /// <summary>
    /// Each id keeps the parameter number in the upper 16 bits and a sub-index in the lower 16
    /// bits. Most ids have a sub-index of 0. Groups start at multiples of 100 in the upper word.
    /// For example, 0x012C is 300, so CONFIG starts at 300 &lt;&lt; 16. Parameters inside a group
    /// step the upper word by 1.
    /// </summary>
    public enum ParameterId : uint
    {
        /// <summary>
        /// Many names share one value: the group bounds and the first member, or a base id and its
        /// _0 entry. Enum.ToString and Enum.GetName may return any of the aliases for such a value.
        /// Switch statements cannot list two aliases as separate cases.
        /// </summary>
        DPY__GROUP_FIRST = 0,
        DPY_BACKLIGHT_MODE = 0x00000000,
        DPY_OFF_TIMEOUT = 0x00010000, // DPY OFF Time out
        DPY_SCREENSAVER = 0x00020000, // Wallpaper
        DPY_TOUCHSCREEN_DISABLE = 0x00030000, // Touch Screen Lock
        DPY_LOCK_MODE = 0x00040000, // Lockout Mode
        /// <summary>
        /// Both __GROUP_FIRST and __GROUP_LAST are inclusive. LAST equals the last member, not one
        /// past it.
        /// </summary>
        DPY__GROUP_LAST = 0x00040000,

        LED__GROUP_FIRST = 0x00640000,
        LED_BRIGHTNESS = 0x00640000, // LED Brightness
        LED__GROUP_LAST = 0x00640000,

        BT__GROUP_FIRST = 0x00C80000,
        BT_ENABLE = 0x00C80000, // Bluetooth
        BT_MODE = 0x00C90000, // Bluetooth Mode
        BT_PASSCODE_ENABLE = 0x00CA0000,
        BT_PASSCODE_VALUE = 0x00CB0000, // Pairing Password
        BT__GROUP_LAST = 0x00CB0000,

        CONFIG__GROUP_FIRST = 0x012C0000,
        CONFIG_NAME_8TO4 = 0x012C0000, // NB_MD_MATF: IB8_OB4 : Display name
        CONFIG_NAME_4TO2_1ST = 0x012D0000, // NB_MD_MATF: IB4_OB2 : Display name #1
        CONFIG_NAME_4TO2_2ND = 0x012E0000, // NB_MD_MATF: IB4_OB2 : Display name #2
        CONFIG_CONFIG = 0x012F0000, // NB_MD_MATF: Actual configuration
        CONFIG_CONFIG_STR = 0x01300000, // NB_MD_MATF: Actual configuration string
        CONFIG__GROUP_LAST = 0x01300000,

        /// <summary>
        /// MB starts at 350 (0x015E), between the 100-step group starts.
        /// </summary>
        MB__GROUP_FIRST = 0x015E0000,
        MB_OL_BOARD = 0x015E0000, // Connection board's IO slot connections
        MB_HW_REV_BOARD = 0x015F0000, // LFBOX's connection board's method of connecting to Pioneer board
        MB_OPTION = 0x01600000, // LFBOX's connection board's option detection status
        /// <summary>
        /// MB_OPTION_0 to _9 keep the MB_OPTION upper word and use the lower word as the index 0 to
        /// 9.
        /// </summary>
        MB_OPTION_0 = 0x01600000,
        MB_OPTION_1 = 0x01600001,
        MB_OPTION_2 = 0x01600002,
        MB_OPTION_3 = 0x01600003,
        MB_OPTION_4 = 0x01600004,
        MB_OPTION_5 = 0x01600005,
        MB_OPTION_6 = 0x01600006,
        MB_OPTION_7 = 0x01600007,
        MB_OPTION_8 = 0x01600008,
        MB_OPTION_9 = 0x01600009,
        MB__GROUP_LAST = 0x01600009,

        /// <summary>
        /// IB1XX slot n starts at (400 + 100 * n) &lt;&lt; 16. For example, slot 3 gives 700 =
        /// 0x02BC. Each slot has the same 11 parameters at offsets 0 to 10 in the upper word.
        /// </summary>
        IB1XX_0__GROUP_FIRST = 0x01900000,
        IB1XX_0_NAME = 0x01900000, // General
        IB1XX_0_ON = 0x01910000, // Enable/Disable
        IB1XX_0_RF = 0x01920000, // Status [not used after REV3]
        IB1XX_0_DC = 0x01930000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_0_GAIN_A = 0x01940000, // DC A Gain
        IB1XX_0_GAIN_B = 0x01950000, // DC B Gain
        IB1XX_0_VOLTAGE_A = 0x01960000, // DC A Voltage for Display
        IB1XX_0_CURRENT_A = 0x01970000, // DC A Current for Display
        IB1XX_0_VOLTAGE_B = 0x01980000, // DC B Voltage for Display
        IB1XX_0_CURRENT_B = 0x01990000, // DC B Current for Display
        IB1XX_0_TEMPERATURE = 0x019A0000, // Temperature
        IB1XX_0__GROUP_LAST = 0x019A0000,

        IB1XX_1__GROUP_FIRST = 0x01F40000,
        IB1XX_1_NAME = 0x01F40000, // General
        IB1XX_1_ON = 0x01F50000, // Enable/Disable
        IB1XX_1_RF = 0x01F60000, // Status [not used after REV3]
        IB1XX_1_DC = 0x01F70000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_1_GAIN_A = 0x01F80000, // DC A Gain
        IB1XX_1_GAIN_B = 0x01F90000, // DC B Gain
        IB1XX_1_VOLTAGE_A = 0x01FA0000, // DC A Voltage for Display
        IB1XX_1_CURRENT_A = 0x01FB0000, // DC A Current for Display
        IB1XX_1_VOLTAGE_B = 0x01FC0000, // DC B Voltage for Display
        IB1XX_1_CURRENT_B = 0x01FD0000, // DC B Current for Display
        IB1XX_1_TEMPERATURE = 0x01FE0000, // Temperature
        IB1XX_1__GROUP_LAST = 0x01FE0000,

        IB1XX_2__GROUP_FIRST = 0x02580000,
        IB1XX_2_NAME = 0x02580000, // General
        IB1XX_2_ON = 0x02590000, // Enable/Disable
        IB1XX_2_RF = 0x025A0000, // Status [not used after REV3]
        IB1XX_2_DC = 0x025B0000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_2_GAIN_A = 0x025C0000, // DC A Gain
        IB1XX_2_GAIN_B = 0x025D0000, // DC B Gain
        IB1XX_2_VOLTAGE_A = 0x025E0000, // DC A Voltage for Display
        IB1XX_2_CURRENT_A = 0x025F0000, // DC A Current for Display
        IB1XX_2_VOLTAGE_B = 0x02600000, // DC B Voltage for Display
        IB1XX_2_CURRENT_B = 0x02610000, // DC B Current for Display
        IB1XX_2_TEMPERATURE = 0x02620000, // Temperature
        IB1XX_2__GROUP_LAST = 0x02620000,

        IB1XX_3__GROUP_FIRST = 0x02BC0000,
        IB1XX_3_NAME = 0x02BC0000, // General
        IB1XX_3_ON = 0x02BD0000, // Enable/Disable
        IB1XX_3_RF = 0x02BE0000, // Status [not used after REV3]
        IB1XX_3_DC = 0x02BF0000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_3_GAIN_A = 0x02C00000, // DC A Gain
        IB1XX_3_GAIN_B = 0x02C10000, // DC B Gain
        IB1XX_3_VOLTAGE_A = 0x02C20000, // DC A Voltage for Display
        IB1XX_3_CURRENT_A = 0x02C30000, // DC A Current for Display
        IB1XX_3_VOLTAGE_B = 0x02C40000, // DC B Voltage for Display
        IB1XX_3_CURRENT_B = 0x02C50000, // DC B Current for Display
        IB1XX_3_TEMPERATURE = 0x02C60000, // Temperature
        IB1XX_3__GROUP_LAST = 0x02C60000,

        IB1XX_4__GROUP_FIRST = 0x03200000,
        IB1XX_4_NAME = 0x03200000, // General
        IB1XX_4_ON = 0x03210000, // Enable/Disable
        IB1XX_4_RF = 0x03220000, // Status [not used after REV3]
        IB1XX_4_DC = 0x03230000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_4_GAIN_A = 0x03240000, // DC A Gain
        IB1XX_4_GAIN_B = 0x03250000, // DC B Gain
        IB1XX_4_VOLTAGE_A = 0x03260000, // DC A Voltage for Display
        IB1XX_4_CURRENT_A = 0x03270000, // DC A Current for Display
        IB1XX_4_VOLTAGE_B = 0x03280000, // DC B Voltage for Display
        IB1XX_4_CURRENT_B = 0x03290000, // DC B Current for Display
        IB1XX_4_TEMPERATURE = 0x032A0000, // Temperature
        IB1XX_4__GROUP_LAST = 0x032A0000,

        IB1XX_5__GROUP_FIRST = 0x03840000,
        IB1XX_5_NAME = 0x03840000, // General
        IB1XX_5_ON = 0x03850000, // Enable/Disable
        IB1XX_5_RF = 0x03860000, // Status [not used after REV3]
        IB1XX_5_DC = 0x03870000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_5_GAIN_A = 0x03880000, // DC A Gain
        IB1XX_5_GAIN_B = 0x03890000, // DC B Gain
        IB1XX_5_VOLTAGE_A = 0x038A0000, // DC A Voltage for Display
        IB1XX_5_CURRENT_A = 0x038B0000, // DC A Current for Display
        IB1XX_5_VOLTAGE_B = 0x038C0000, // DC B Voltage for Display
        IB1XX_5_CURRENT_B = 0x038D0000, // DC B Current for Display
        IB1XX_5_TEMPERATURE = 0x038E0000, // Temperature
        IB1XX_5__GROUP_LAST = 0x038E0000,

        IB1XX_6__GROUP_FIRST = 0x03E80000,
        IB1XX_6_NAME = 0x03E80000, // General
        IB1XX_6_ON = 0x03E90000, // Enable/Disable
        IB1XX_6_RF = 0x03EA0000, // Status [not used after REV3]
        IB1XX_6_DC = 0x03EB0000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_6_GAIN_A = 0x03EC0000, // DC A Gain
        IB1XX_6_GAIN_B = 0x03ED0000, // DC B Gain
        IB1XX_6_VOLTAGE_A = 0x03EE0000, // DC A Voltage for Display
        IB1XX_6_CURRENT_A = 0x03EF0000, // DC A Current for Display
        IB1XX_6_VOLTAGE_B = 0x03F00000, // DC B Voltage for Display
        IB1XX_6_CURRENT_B = 0x03F10000, // DC B Current for Display
        IB1XX_6_TEMPERATURE = 0x03F20000, // Temperature
        IB1XX_6__GROUP_LAST = 0x03F20000,

        IB1XX_7__GROUP_FIRST = 0x044C0000,
        IB1XX_7_NAME = 0x044C0000, // General
        IB1XX_7_ON = 0x044D0000, // Enable/Disable
        IB1XX_7_RF = 0x044E0000, // Status [not used after REV3]
        IB1XX_7_DC = 0x044F0000, // NB_MD_MATF: IB1_0 : DC type value
        IB1XX_7_GAIN_A = 0x04500000, // DC A Gain
        IB1XX_7_GAIN_B = 0x04510000, // DC B Gain
        IB1XX_7_VOLTAGE_A = 0x04520000, // DC A Voltage for Display
        IB1XX_7_CURRENT_A = 0x04530000, // DC A Current for Display
        IB1XX_7_VOLTAGE_B = 0x04540000, // DC B Voltage for Display
        IB1XX_7_CURRENT_B = 0x04550000, // DC B Current for Display
        IB1XX_7_TEMPERATURE = 0x04560000, // Temperature
        IB1XX_7__GROUP_LAST = 0x04560000,

        /// <summary>
        /// IB2XX slot n starts at (1200 + 100 * n) &lt;&lt; 16. For example, slot 7 gives 1900 =
        /// 0x076C. There are 6 parameters per slot, offsets 0 to 5.
        /// </summary>
        IB2XX_0__GROUP_FIRST = 0x04B00000,
        IB2XX_0_NAME = 0x04B00000, // General
        IB2XX_0_ON = 0x04B10000, // Enable/Disable
        IB2XX_0_RF = 0x04B20000, // Status
        IB2XX_0_GAIN_A = 0x04B30000, // Gain
        IB2XX_0_GAIN_B = 0x04B40000, // Gain for DC_AB
        IB2XX_0_TEMPERATURE = 0x04B50000, // Temperature
        IB2XX_0__GROUP_LAST = 0x04B50000,

        IB2XX_1__GROUP_FIRST = 0x05140000,
        IB2XX_1_NAME = 0x05140000, // General
        IB2XX_1_ON = 0x05150000, // Enable/Disable
        IB2XX_1_RF = 0x05160000, // Status
        IB2XX_1_GAIN_A = 0x05170000, // Gain
        IB2XX_1_GAIN_B = 0x05180000, // Gain for DC_AB
        IB2XX_1_TEMPERATURE = 0x05190000, // Temperature
        IB2XX_1__GROUP_LAST = 0x05190000,

        IB2XX_2__GROUP_FIRST = 0x05780000,
        IB2XX_2_NAME = 0x05780000, // General
        IB2XX_2_ON = 0x05790000, // Enable/Disable
        IB2XX_2_RF = 0x057A0000, // Status
        IB2XX_2_GAIN_A = 0x057B0000, // Gain
        IB2XX_2_GAIN_B = 0x057C0000, // Gain for DC_AB
        IB2XX_2_TEMPERATURE = 0x057D0000, // Temperature
        IB2XX_2__GROUP_LAST = 0x057D0000,

        IB2XX_3__GROUP_FIRST = 0x05DC0000,
        IB2XX_3_NAME = 0x05DC0000, // General
        IB2XX_3_ON = 0x05DD0000, // Enable/Disable
        IB2XX_3_RF = 0x05DE0000, // Status
        IB2XX_3_GAIN_A = 0x05DF0000, // Gain
        IB2XX_3_GAIN_B = 0x05E00000, // Gain for DC_AB
        IB2XX_3_TEMPERATURE = 0x05E10000, // Temperature
        IB2XX_3__GROUP_LAST = 0x05E10000,

        IB2XX_4__GROUP_FIRST = 0x06400000,
        IB2XX_4_NAME = 0x06400000, // General
        IB2XX_4_ON = 0x06410000, // Enable/Disable
        IB2XX_4_RF = 0x06420000, // Status
        IB2XX_4_GAIN_A = 0x06430000, // Gain
        IB2XX_4_GAIN_B = 0x06440000, // Gain for DC_AB
        IB2XX_4_TEMPERATURE = 0x06450000, // Temperature
        IB2XX_4__GROUP_LAST = 0x06450000,

        IB2XX_5__GROUP_FIRST = 0x06A40000,
        IB2XX_5_NAME = 0x06A40000, // General
        IB2XX_5_ON = 0x06A50000, // Enable/Disable
        IB2XX_5_RF = 0x06A60000, // Status
        IB2XX_5_GAIN_A = 0x06A70000, // Gain
        IB2XX_5_GAIN_B = 0x06A80000, // Gain for DC_AB
        IB2XX_5_TEMPERATURE = 0x06A90000, // Temperature
        IB2XX_5__GROUP_LAST = 0x06A90000,

        IB2XX_6__GROUP_FIRST = 0x07080000,
        IB2XX_6_NAME = 0x07080000, // General
        IB2XX_6_ON = 0x07090000, // Enable/Disable
        IB2XX_6_RF = 0x070A0000, // Status
        IB2XX_6_GAIN_A = 0x070B0000, // Gain
        IB2XX_6_GAIN_B = 0x070C0000, // Gain for DC_AB
        IB2XX_6_TEMPERATURE = 0x070D0000, // Temperature
        IB2XX_6__GROUP_LAST = 0x070D0000,

        IB2XX_7__GROUP_FIRST = 0x076C0000,
        IB2XX_7_NAME = 0x076C0000, // General
        IB2XX_7_ON = 0x076D0000, // Enable/Disable
        IB2XX_7_RF = 0x076E0000, // Status
        IB2XX_7_GAIN_A = 0x076F0000, // Gain
        IB2XX_7_GAIN_B = 0x07700000, // Gain for DC_AB
        IB2XX_7_TEMPERATURE = 0x07710000, // Temperature
        IB2XX_7__GROUP_LAST = 0x07710000,

        /// <summary>
        /// OB4XX slot n starts at (2000 + 100 * n) &lt;&lt; 16 and has only a temperature
        /// parameter.
        /// </summary>
        OB4XX_0__GROUP_FIRST = 0x07D00000,
        OB4XX_0_TEMPERATURE = 0x07D00000, // Temperature
        OB4XX_0__GROUP_LAST = 0x07D00000,

        OB4XX_1__GROUP_FIRST = 0x08340000,
        OB4XX_1_TEMPERATURE = 0x08340000, // Temperature
        OB4XX_1__GROUP_LAST = 0x08340000,

        /// <summary>
        /// OB7XX slot n starts at (2200 + 100 * n) &lt;&lt; 16. LINK_ENABLE and LINK_PWR carry a
        /// lower-word index of 0 or 1, one for each link.
        /// </summary>
        OB7XX_0__GROUP_FIRST = 0x08980000,
        OB7XX_0_LINK_ENABLE = 0x08980000, // Enable/Disable
        OB7XX_0_LINK_ENABLE_0 = 0x08980000,
        OB7XX_0_LINK_ENABLE_1 = 0x08980001,
        OB7XX_0_LINK_PWR = 0x08990000, // Link Power switch
        OB7XX_0_LINK_PWR_0 = 0x08990000,
        OB7XX_0_LINK_PWR_1 = 0x08990001,
        OB7XX_0_LASER_I_DET_1_4 = 0x089A0000, // Laser power I_Det 1 - 4
        OB7XX_0_LASER_I_DET_5_8 = 0x089B0000, // Laser power I_Det 5 - 8
        OB7XX_0_TEMPERATURE = 0x089C0000, // Temperature
        OB7XX_0__GROUP_LAST = 0x089C0000,

        OB7XX_1__GROUP_FIRST = 0x08FC0000,
        OB7XX_1_LINK_ENABLE = 0x08FC0000, // Enable/Disable
        OB7XX_1_LINK_ENABLE_0 = 0x08FC0000,
        OB7XX_1_LINK_ENABLE_1 = 0x08FC0001,
        OB7XX_1_LINK_PWR = 0x08FD0000, // Link Power switch
        OB7XX_1_LINK_PWR_0 = 0x08FD0000,
        OB7XX_1_LINK_PWR_1 = 0x08FD0001,
        OB7XX_1_LASER_I_DET_1_4 = 0x08FE0000, // Laser power I_Det 1 - 4
        OB7XX_1_LASER_I_DET_5_8 = 0x08FF0000, // Laser power I_Det 5 - 8
        OB7XX_1_TEMPERATURE = 0x09000000, // Temperature
        OB7XX_1__GROUP_LAST = 0x09000000,

        /// <summary>
        /// MAT3XX starts at 2350 (0x092E), between the OB7XX and SA_IN groups.
        /// </summary>
        MAT3XX__GROUP_FIRST = 0x092E0000,
        MAT3XX_HW_REV = 0x092E0000, // HW Revision
        MAT3XX_SN = 0x092F0000, // S/N
        MAT3XX__GROUP_LAST = 0x092F0000,

        /// <summary>
        /// A2B sits at 2600 (0x0A28), numerically after VIN_ALARM (2500) even though it is declared
        /// earlier. Code that walks groups in declaration order does not follow numeric order.
        /// </summary>
        A2B__GROUP_FIRST = 0x0A280000,
        A2B_HW_REV = 0x0A280000, // HW Revision
        A2B_SN = 0x0A290000, // S/N
        A2B__GROUP_LAST = 0x0A290000,

        SA_IN__GROUP_FIRST = 0x09600000,
        SA_IN_SEL = 0x09600000, // IN AS1 CONN = IN_SEL
        SA_IN__GROUP_LAST = 0x09600000,

        VIN_ALARM__GROUP_FIRST = 0x09C40000,
        VIN_ALARM_ENABLE = 0x09C40000, // Enable/Disable
        VIN_ALARM_TH = 0x09C50000, // Threshold
        VIN_ALARM__GROUP_LAST = 0x09C50000,

        DIAGNOSTICS__GROUP_FIRST = 0x0BB80000,
        DIAGNOSTICS_12V = 0x0BB80000, // 12V
        DIAGNOSTICS_5V = 0x0BB90000, // 5V
        DIAGNOSTICS_3V3 = 0x0BBA0000, // 3.3V
        DIAGNOSTICS_1V8 = 0x0BBB0000, // 1.8V
        DIAGNOSTICS_12V_MEAS = 0x0BBC0000, // 12V Measured
        DIAGNOSTICS_12V_XLR = 0x0BBD0000, // 12V XLR
        DIAGNOSTICS_TEMP_CB = 0x0BBE0000, // Temp CB
        DIAGNOSTICS_TEMP_DCDC = 0x0BBF0000, // Temp DC/DC
        DIAGNOSTICS_FAN_DCDC = 0x0BC00000, // Fan DC/DC
        DIAGNOSTICS_FAN_RF = 0x0BC10000, // Fan RF
        DIAGNOSTICS_TEMP_PANEL = 0x0BC20000, // Temp Panel
        DIAGNOSTICS__GROUP_LAST = 0x0BC20000,

        /// <summary>
        /// This group has no __GROUP_LAST, so range checks against it need another bound.
        /// </summary>
        E2_CMD__GROUP_FIRST = 0x0FA00000,
        E2_CMD_USER_DEFAULTS = 0x0FA00000, // User Defaults
        E2_CMD_USER_SAVE_ALL = 0x0FA10000, // User Save All
    };

}
