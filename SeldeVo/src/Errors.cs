using System.Collections.Generic;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Holds the error codes decoded from a device payload. Each code is one byte on the wire, so
    /// every value fits in 0 to 255.
    /// </summary>
    public class Errors : ISetFromPayload
    {
        /// <summary>
        /// Values 74 to 79, 95 to 127 and 180 to 254 have no member. A byte in those ranges still
        /// casts to Code and is kept as a bare number. GetErrorDescr then sends it to its default
        /// branch.
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Unknown error.
            /// </summary>
            UNKWNOWN = 0,
            /// <summary>
            /// External E2 memory access error.
            /// </summary>
            XE2_ACCESS = 1,
            /// <summary>
            /// Error in Fan #1.
            /// </summary>
            FAN1_ERROR = 2,
            /// <summary>
            /// Error in Fan #2.
            /// </summary>
            FAN2_ERROR = 3,
            /// <summary>
            /// High internal temperature.
            /// </summary>
            TEMP_HIGH = 4,
            /// <summary>
            /// Transmitted power reduced.
            /// </summary>
            PWR_REDUCED = 5,
            /// <summary>
            /// Calibration data on internal E2 not valid.
            /// </summary>
            INT_E2_INVALID = 6,
            /// <summary>
            /// CRC on internal E2 eeprom not valid.
            /// </summary>
            INT_E2_CRC_DIFF = 7,
            /// <summary>
            /// Error during CRC update on internal E2.
            /// </summary>
            INT_E2_CRC_UPDATE = 8,
            /// <summary>
            /// Boot HW initialization error.
            /// </summary>
            HW_INIT = 9,
            /// <summary>
            /// No optical channels found.
            /// </summary>
            NO_LINKS = 10,
            /// <summary>
            /// Optical channel not found.
            /// </summary>
            NO_LINK_FOUND = 11,
            /// <summary>
            /// Power supply alarm.
            /// </summary>
            PWR_SUPPLY = 12,
            /// <summary>
            /// Communication error on I2C #0 bus.
            /// </summary>
            I2C0 = 13,
            /// <summary>
            /// Communication error on I2C #1 bus.
            /// </summary>
            I2C1 = 14,
            /// <summary>
            /// Communication error with temperature sensor.
            /// </summary>
            TEMP_SENS_COMMUNICATION = 15,
            /// <summary>
            /// Low battery.
            /// </summary>
            LOW_BATT = 16,
            /// <summary>
            /// Optical channel mismatch.
            /// </summary>
            LINK_MISMATCH = 17,
            /// <summary>
            /// Optical channel E2 memory not valid.
            /// </summary>
            LASER_E2_INVALID = 18,
            /// <summary>
            /// Optical channel E2 copy #1 calibration data not valid.
            /// </summary>
            LASER_E2_COPY1 = 19,
            /// <summary>
            /// Optical channel E2 copy #2 calibration data not valid.
            /// </summary>
            LASER_E2_COPY2 = 20,
            /// <summary>
            /// Optical channel calibration CRCs copies different.
            /// </summary>
            LASER_E2_CRC_DIFF = 21,
            /// <summary>
            /// Optical channel CRC update error.
            /// </summary>
            LASER_E2_CRC_UPDATE = 22,
            /// <summary>
            /// Band pass filter not found.
            /// </summary>
            RF_FIL_NOT_FOUND = 23,
            /// <summary>
            /// Band pass filter E2 memory not valid.
            /// </summary>
            RF_FIL_E2_INVALID = 24,
            /// <summary>
            /// Band pass filter E2 copy #1 calibration data not valid.
            /// </summary>
            RF_FIL_E2_COPY1 = 25,
            /// <summary>
            /// Band pass filter E2 copy #2 calibration data not valid.
            /// </summary>
            RF_FIL_E2_COPY2 = 26,
            /// <summary>
            /// Band pass filter not calibrated.
            /// </summary>
            RF_FIL_E2_UNCAL = 27,
            /// <summary>
            /// Band pass filter calibration CRCs copies different.
            /// </summary>
            RF_FIL_E2_CRC_DIFF = 28,
            /// <summary>
            /// Failsafe function activated.
            /// </summary>
            FAILSAFE = 29,
            /// <summary>
            /// Boost alarm.
            /// </summary>
            BOOSTER = 30,
            /// <summary>
            /// Optical channel end of life.
            /// </summary>
            LASER_EOF = 31,
            /// <summary>
            /// Optical channel activation error.
            /// </summary>
            LINK_ON_OFF = 32,
            /// <summary>
            /// Optical power lost.
            /// </summary>
            OPT_PWR_LOST = 33,
            /// <summary>
            /// Failsafe function activated on TX module.
            /// </summary>
            FAILSAFE_TX = 34,
            /// <summary>
            /// Alarm memory not valid.
            /// </summary>
            INVALID_ALARM_AREA = 35,
            /// <summary>
            /// Wavelengh declaration error.
            /// </summary>
            TX_WAVELENGTH = 36,
            /// <summary>
            /// External device not supported.
            /// </summary>
            EXT_DEV_NOT_SUPP = 37,
            /// <summary>
            /// Ethernet module busy.
            /// </summary>
            TIBBO_BUSY = 38,
            /// <summary>
            /// RF tx power setting failure.
            /// </summary>
            TX_MISMATCH = 39,
            /// <summary>
            /// Error on Antenna-A booster.
            /// </summary>
            ANT_A = 40,
            /// <summary>
            /// Error on Antenna-B booster.
            /// </summary>
            ANT_B = 41,
            /// <summary>
            /// External primary DC low level.
            /// </summary>
            PWR_SUPPLY_PRI = 42,
            /// <summary>
            /// External secondary DC low level.
            /// </summary>
            PWR_SUPPLY_SEC = 43,
            /// <summary>
            /// High SWR on Tx out.
            /// </summary>
            OUT_PROT1 = 44,
            /// <summary>
            /// Power reduced due external attenuation.
            /// </summary>
            PWR_REDUCED_EXT_ATT = 45,
            /// <summary>
            /// Bus error accessing frequency-measure.
            /// </summary>
            FREQ_MEAS_ACCESS = 46,
            /// <summary>
            /// Low level signal on frequency- measure input.
            /// </summary>
            FREQ_MEAS_LOW_SIG = 47,
            /// <summary>
            /// Signal at frequency-measure input lost.
            /// </summary>
            FREQ_MEAS_SIG_LOST = 48,
            /// <summary>
            /// High level signal at frequency-measure input.
            /// </summary>
            FREQ_MEAS_HIGH_SIG = 49,
            /// <summary>
            /// Frequency not stable. TX switched OFF.
            /// </summary>
            FREQ_MEAS_SIG_NOT_STABLE = 50,
            /// <summary>
            /// Frequency out of range.
            /// </summary>
            FREQ_MEAS_OUT_RANGE = 51,
            /// <summary>
            /// Frequency not allowed.
            /// </summary>
            FREQ_MEAS_NOT_ALLOWED = 52,
            /// <summary>
            /// Error in fan-3.
            /// </summary>
            FAN3_ERROR = 53,
            /// <summary>
            /// High temperature. TXs will be switched OFF.
            /// </summary>
            TX_OFF_HIGH_TEMP = 54,
            /// <summary>
            /// TXs switched OFF due to high internal temperature.
            /// </summary>
            TX_POWERED_DOWN_HIGH_TEMP = 55,
            /// <summary>
            /// Communication errors with fans module.
            /// </summary>
            ERC_FAN_MOD_CONN = 56,
            /// <summary>
            /// Alarms active on fan module.
            /// </summary>
            ERC_FAN_MOD_ALARM = 57,
            /// <summary>
            /// High optical power detected.
            /// </summary>
            OPT_PWR_HIGH = 58,
            /// <summary>
            /// Low optical power detected.
            /// </summary>
            OPT_PWR_LOW = 59,
            /// <summary>
            /// Supply diagnostic error.
            /// </summary>
            SUPPLY_DISAGNOSTIC_ERROR = 60,
            /// <summary>
            /// PLL supply voltage error.
            /// </summary>
            PLL_VOLT_ERROR = 61,
            /// <summary>
            /// High SWR.
            /// </summary>
            HIGH_SWR = 62,
            /// <summary>
            /// Master Slave board bus error.
            /// </summary>
            MS_BUS_ERROR = 63,
            /// <summary>
            /// Master Slave board No input signal.
            /// </summary>
            MS_NO_IN_SIG = 64,
            /// <summary>
            /// Master Slave board Low input signal.
            /// </summary>
            MS_LOW_IN_SIG = 65,
            /// <summary>
            /// Master Slave board High input signal.
            /// </summary>
            MS_HIGH_IN_SIG = 66,
            /// <summary>
            /// Master Slave board Frequency Unstable.
            /// </summary>
            MS_FREQ_UNSTABLE = 67,
            /// <summary>
            /// Master Slave board Frequency out of range.
            /// </summary>
            MS_FREQ_OUT_OF_RANGE = 68,
            /// <summary>
            /// Master Slave board Frequency not allowed.
            /// </summary>
            MS_FREQ_NOT_ALLOWED = 69,
            /// <summary>
            /// Run Time error.
            /// </summary>
            RUN_TIME_ERROR = 70,
            /// <summary>
            /// External DC low level.
            /// </summary>
            EXT_DC_LOW = 71,
            /// <summary>
            /// Transmitter board HW initialization error.
            /// </summary>
            RF_BOARD_HW_ERROR = 72,
            /// <summary>
            /// Frequency not allowed.
            /// </summary>
            FREQ_NOT_ALLOWED = 73,
            /// <summary>
            /// SD card almost full.
            /// </summary>
            SD_ALMOST_FULL = 80,
            /// <summary>
            /// Error in PLL step in power profile.
            /// </summary>
            PLL_STEP_ERROR_PWR_PROFILE = 81,
            /// <summary>
            /// BT not functional.
            /// </summary>
            BT_MODULE_NOT_FUNCTIONAL = 82,
            /// <summary>
            /// BT boot timeout.
            /// </summary>
            BT_BOOT_TIMEOUT = 83,
            /// <summary>
            /// BT boot failed.
            /// </summary>
            BT_BOOT_FAIL = 84,
            /// <summary>
            /// BT bad BL version.
            /// </summary>
            BT_BAD_BL_VER = 85,
            /// <summary>
            /// BT bad APP version.
            /// </summary>
            BT_BAD_APP_VER = 86,
            /// <summary>
            /// BT upgrade BL error.
            /// </summary>
            BT_UPGRADE_DFU_ERROR = 87,
            /// <summary>
            /// BT upgrade BL error.
            /// </summary>
            BT_UPGRADE_BL_ERROR = 88,
            /// <summary>
            /// BT upgrade APP error.
            /// </summary>
            BT_UPGRADE_APP_ERROR = 89,
            /// <summary>
            /// BT EEPROM error.
            /// </summary>
            BT_EEPROM_ERROR = 90,
            /// <summary>
            /// BT SPIF bad format.
            /// </summary>
            BT_SPIF_HDR_BAD_FORMAT = 91,
            /// <summary>
            /// BT SPIF checksum error.
            /// </summary>
            BT_SPIF_MD5_FAILED = 92,
            /// <summary>
            /// BT SPIF I/O error.
            /// </summary>
            BT_SPIF_IO_ERROR = 93,
            /// <summary>
            /// Battery charge failed.
            /// </summary>
            BATT_CHR_FAILED = 94,
            /// <summary>
            /// Internal E2 copy #1 calibration data not valid.
            /// </summary>
            INT_MEM_COPY1_CORRUPTED = 128,
            /// <summary>
            /// Internal E2 copy #2 calibration data not valid.
            /// </summary>
            INT_MEM_COPY2_CORRUPTED = 129,
            /// <summary>
            /// External E2 area header not valid.
            /// </summary>
            EXT_MEM_INVALID_HEADER = 130,
            /// <summary>
            /// DSP board not found.
            /// </summary>
            DSP_NOT_FOUND = 131,
            /// <summary>
            /// PLL lock error.
            /// </summary>
            PLL_LOCK = 132,
            /// <summary>
            /// Channel memory area header not valid.
            /// </summary>
            CH_MEM_INVALID_HEADER = 133,
            /// <summary>
            /// Receiver data memory area header not valid.
            /// </summary>
            RX_MEM_INVALID_HEADER = 134,
            /// <summary>
            /// External E2 copy #1 calibration data not valid.
            /// </summary>
            EXT_MEM_COPY1_CORRUPTED = 135,
            /// <summary>
            /// External E2 copy #2 calibration data not valid.
            /// </summary>
            EXT_MEM_COPY2_CORRUPTED = 136,
            /// <summary>
            /// RX1 copy #1 calibration data not valid.
            /// </summary>
            RX1_MEM_COPY1_CORRUPTED = 137,
            /// <summary>
            /// RX1 copy #2 calibration data not valid.
            /// </summary>
            RX1_MEM_COPY2_CORRUPTED = 138,
            /// <summary>
            /// RX2 copy #1 calibration data not valid.
            /// </summary>
            RX2_MEM_COPY1_CORRUPTED = 139,
            /// <summary>
            /// RX2 copy #2 calibration data not valid.
            /// </summary>
            RX2_MEM_COPY2_CORRUPTED = 140,
            /// <summary>
            /// Internal E2 formatted.
            /// </summary>
            INT_MEM_FORMATTED = 141,
            /// <summary>
            /// Preset memory area header not valid.
            /// </summary>
            PRESET_MEM_INVALID_HEADER = 142,
            /// <summary>
            /// 2W board power failed.
            /// </summary>
            B2W_PWR_FAILED = 143,
            /// <summary>
            /// 2W board not found.
            /// </summary>
            B2WB_NOT_FOUND = 144,
            /// <summary>
            /// 2W board bad connection.
            /// </summary>
            B2WB_BAD_CONN = 145,
            /// <summary>
            /// 2W board power activation error.
            /// </summary>
            PWR_NOT_RAISE = 146,
            /// <summary>
            /// Power profiles area header not valid.
            /// </summary>
            PWR_LIMIT_MEM_INVALID_HEADER = 147,
            /// <summary>
            /// DSP boot failed.
            /// </summary>
            DSP_BOOT_FAILED = 148,
            /// <summary>
            /// Device configuration data not valid.
            /// </summary>
            MEM_CONFIG_INVALID = 149,
            /// <summary>
            /// Device configuration data copy #1 not valid.
            /// </summary>
            MEM_CONFIG_COPY1_INVALID = 150,
            /// <summary>
            /// Device configuration data copy #2 not valid.
            /// </summary>
            MEM_CONFIG_COPY2_INVALID = 151,
            /// <summary>
            /// RF data not valid.
            /// </summary>
            RF_MEM_UNCAL = 152,
            /// <summary>
            /// RF data not calibrated.
            /// </summary>
            MEM_CONFIG_UNCAL = 153,
            /// <summary>
            /// RF data copy #1 not valid.
            /// </summary>
            RF_MEM_COPY1_INVALID = 154,
            /// <summary>
            /// RF data copy #2 not valid.
            /// </summary>
            RF_MEM_COPY2_INVALID = 155,
            /// <summary>
            /// RF data not valid.
            /// </summary>
            RF_MEM_INVALID = 156,
            /// <summary>
            /// Internal flash data copy #1 not valid.
            /// </summary>
            FLASH_MEM_COPY1_INVALID = 157,
            /// <summary>
            /// Internal flash data copy #2 not valid.
            /// </summary>
            FLASH_MEM_COPY2_INVALID = 158,
            /// <summary>
            /// Internal flash data not valid.
            /// </summary>
            FLASH_MEM_INVALID = 159,
            /// <summary>
            /// Internal flash data not calibrated.
            /// </summary>
            FLASH_MEM_UNCAL = 160,
            /// <summary>
            /// System data copy #1 not valid.
            /// </summary>
            SYS_MEM_COPY1_INVALID = 161,
            /// <summary>
            /// System data copy #2 not valid.
            /// </summary>
            SYS_MEM_COPY2_INVALID = 162,
            /// <summary>
            /// System data not valid.
            /// </summary>
            SYS_MEM_INVALID = 163,
            /// <summary>
            /// System data not calibrated.
            /// </summary>
            SYS_MEM_UNCAL = 164,
            /// <summary>
            /// Expansion board data copy #1 not valid.
            /// </summary>
            AUX_BOARD_MEM_COPY1_INVALID = 165,
            /// <summary>
            /// Expansion board data copy #2 not valid.
            /// </summary>
            AUX_BOARD_MEM_COPY2_INVALID = 166,
            /// <summary>
            /// Expansion board data not valid.
            /// </summary>
            AUX_BOARD_MEM_INVALID = 167,
            /// <summary>
            /// Expansion board data not calibrated.
            /// </summary>
            AUX_BOARD_MEM_UNCAL = 168,
            /// <summary>
            /// Expansion board unknown model.
            /// </summary>
            AUX_BOARD_MODEL_UNKNOWN = 169,
            /// <summary>
            /// One or more invalid parameter of out of range. Dump memories content and restore factory settings.
            /// </summary>
            USER_SETTING_OUT_OF_RANGE = 170,
            /// <summary>
            /// Compander and/or modulation bandwidth mismatch.
            /// </summary>
            COMP_MOD_MISMATCH = 171,
            /// <summary>
            /// RX board EEPROM SYS parameters copy 1 not valid or corrupted.
            /// </summary>
            RX_SYS_MEM_COPY1_INVALID = 172,
            /// <summary>
            /// RX board EEPROM SYS parameters copy 2 not valid or corrupted.
            /// </summary>
            RX_SYS_MEM_COPY2_INVALID = 173,
            /// <summary>
            /// RX board EEPROM SYS parameters not valid or corrupted.
            /// </summary>
            RX_SYS_MEM_INVALID = 174,
            /// <summary>
            /// RX board EEPROM SYS parameters not calibrated.
            /// </summary>
            RX_SYS_MEM_UNCAL = 175,
            /// <summary>
            /// RFRX board EEPROM TEST_RX parameters copy 1 not valid or corrupted.
            /// </summary>
            RX_TEST_MEM_COPY1_INVALID = 176,
            /// <summary>
            /// RFRX board EEPROM TEST_RX parameters copy 2 not valid or corrupted.
            /// </summary>
            RX_TEST_MEM_COPY2_INVALID = 177,
            /// <summary>
            /// RFRX board EEPROM TEST_RX parameters not valid or corrupted.
            /// </summary>
            RX_TEST_MEM_INVALID = 178,
            /// <summary>
            /// RFRX board EEPROM TEST_RX parameters not calibrated.
            /// </summary>
            RX_TEST_MEM_UNCAL = 179,
            /// <summary>
            /// Error code not valid
            /// </summary>
            NULL = 0xFF
        };

        /// <summary>
        /// Replaced on every SetFromPayload call. It is never null after construction, so callers
        /// can enumerate it without a check.
        /// </summary>
        public List<Code> Codes { get; private set; }

        public Errors()
        {
            // Created once here and only cleared and refilled afterwards. References to the list
            // therefore see later decodes.
            Codes = new List<Code>();
        }

        /// <summary>
        /// Turns every byte from index to the end of data into one code, in payload order.
        /// Duplicate bytes give duplicate entries. Bytes outside the enum are kept as their numeric
        /// value.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            // A null buffer is reported as a payload size error, not as a null argument error, so
            // callers only need to catch one exception type.
            if (data == null) 
            {
                throw new MsgPayloadSizeException("Errors: null payload data.");
               
            }

            // Cleared before filling, so codes from an earlier payload never mix with the new
            // ones. If the loop throws partway through, the list keeps only the codes added before
            // the failure.
            Codes.Clear();
            // An index equal to data.Length gives zero, and a larger index gives a negative count.
            // In both cases the loop never runs and Codes stays empty. A negative index is not
            // guarded and fails on the first array access.
            int nLines = data.Length - index;
            for (int i = 0; i < nLines; ++i)
            {
                // The byte is widened to int before the cast, so 0xFF becomes Code.NULL. For
                // example, payload { 0x04, 0x0C } with index 0 gives TEMP_HIGH, PWR_SUPPLY.
                Codes.Add((Code)((int)data[index + i]));
            }
        }

        /// <summary>
        /// Returns "[HH] - text." where HH is the code as two uppercase hex digits. The optional
        /// getter is consulted only for values that have no case below. Its text is used unchanged.
        /// </summary>
        public static string GetErrorDescr(Code code, IAlarmGetter deviceAlarmGetter = null)
        {
            // Stays empty when no case matches and no getter is supplied. The output is then only
            // the hex prefix, for example "[4A] - ." for value 74.
            string result = "";

            // These texts are what users see. Several differ from the enum summaries above, so
            // keep the two in step only where that is intended. Some texts contain "\n", and
            // callers that show one line must handle the break.
            switch (code)
            {
                case Errors.Code.UNKWNOWN:
                    result = "Unknown error";
                    break;
                case Errors.Code.XE2_ACCESS:
                    result = "External E2 memory access error";
                    break;
                case Errors.Code.FAN1_ERROR:
                    result = "Error in Fan #1";
                    break;
                case Errors.Code.FAN2_ERROR:
                    result = "Error in Fan #2";
                    break;
                case Errors.Code.TEMP_HIGH:
                    result = "High internal temperature";
                    break;
                case Errors.Code.PWR_REDUCED:
                    result = "Transmitted power reduced";
                    break;
                case Errors.Code.INT_E2_INVALID:
                    result = "Calibration data on internal E2 not valid";
                    break;
                case Errors.Code.INT_E2_CRC_DIFF:
                    result = "CRC on internal E2 not valid";
                    break;
                case Errors.Code.INT_E2_CRC_UPDATE:
                    result = "Error during CRC update on internal E2";
                    break;
                case Errors.Code.HW_INIT:
                    result = "Boot HW initialization error";
                    break;
                case Errors.Code.NO_LINKS:
                    result = "No optical channels found";
                    break;
                case Errors.Code.NO_LINK_FOUND:
                    result = "Optical channel not found";
                    break;
                case Errors.Code.PWR_SUPPLY:
                    result = "Power supply alarm";
                    break;
                case Errors.Code.I2C0:
                    result = "Communication error on I2C #0 bus";
                    break;
                case Errors.Code.I2C1:
                    result = "Communication error on I2C #1 bus";
                    break;
                case Errors.Code.TEMP_SENS_COMMUNICATION:
                    result = "Communication error with temperature sensor";
                    break;
                case Errors.Code.LOW_BATT:
                    result = "Low battery";
                    break;
                case Errors.Code.LINK_MISMATCH:
                    result = "Optical channel mismatch";
                    break;
                case Errors.Code.LASER_E2_INVALID:
                    result = "Optical channel E2 memory not valid";
                    break;
                case Errors.Code.LASER_E2_COPY1:
                    result = "Optical channel E2 copy #1 calibration data not valid";
                    break;
                case Errors.Code.LASER_E2_COPY2:
                    result = "Optical channel E2 copy #2 calibration data not valid";
                    break;
                case Errors.Code.LASER_E2_CRC_DIFF:
                    result = "Optical channel calibration CRCs copies different";
                    break;
                case Errors.Code.LASER_E2_CRC_UPDATE:
                    result = "Optical channel CRC update error";
                    break;
                case Errors.Code.RF_FIL_NOT_FOUND:
                    result = "Band pass filter not found";
                    break;
                case Errors.Code.RF_FIL_E2_INVALID:
                    result = "Band pass filter E2 memory not valid";
                    break;
                case Errors.Code.RF_FIL_E2_COPY1:
                    result = "Band pass filter E2 copy #1 calibration data not valid";
                    break;
                case Errors.Code.RF_FIL_E2_COPY2:
                    result = "Band pass filter E2 copy #2 calibration data not valid";
                    break;
                case Errors.Code.RF_FIL_E2_UNCAL:
                    result = "Band pass filter not calibrated";
                    break;
                case Errors.Code.RF_FIL_E2_CRC_DIFF:
                    result = "Band pass filter calibration CRCs copies different";
                    break;
                case Errors.Code.FAILSAFE:
                    result = "Failsafe function activated";
                    break;
                case Errors.Code.BOOSTER:
                    result = "Boost alarm";
                    break;
                case Errors.Code.LASER_EOF:
                    result = "Optical channel end of life";
                    break;
                case Errors.Code.LINK_ON_OFF:
                    result = "Optical channel activation error";
                    break;
                case Errors.Code.OPT_PWR_LOST:
                    result = "Optical power lost";
                    break;
                case Errors.Code.FAILSAFE_TX:
                    result = "Failsafe function activated on TX module";
                    break;
                case Errors.Code.INVALID_ALARM_AREA:
                    result = "Alarm memory not valid";
                    break;
                case Errors.Code.TIBBO_BUSY:
                    result = "Ethernet module busy";
                    break;
                case Errors.Code.TX_MISMATCH:
                    result = "RF tx power setting failure";
                    break;
                case Errors.Code.ANT_A:
                    result = "Error on Antenna-A booster";
                    break;
                case Errors.Code.ANT_B:
                    result = "Error on Antenna-B booster";
                    break;
                case Errors.Code.PWR_SUPPLY_PRI:
                    result = "External primary DC low level";
                    break;
                case Errors.Code.PWR_SUPPLY_SEC:
                    result = "External secondary DC low level";
                    break;
                case Errors.Code.OUT_PROT1:
                    // The embedded line break splits the title from the detail, and the final
                    // period is still added by the format below.
                    result = "Antenna mismatch!\nHigh SWR on Tx out";
                    break;
                case Errors.Code.PWR_REDUCED_EXT_ATT:
                    result = "Power reduced due external attenuation";
                    break;
                case Errors.Code.TX_WAVELENGTH:
                    result = "Wavelengh declaration error";
                    break;
                case Errors.Code.EXT_DEV_NOT_SUPP:
                    result = "External device not supported";
                    break;
                case Errors.Code.FREQ_MEAS_ACCESS:
                    result = "Bus error accessing frequency measure";
                    break;
                case Errors.Code.FREQ_MEAS_LOW_SIG:
                    result = "Low level signal at frequency measure input";
                    break;
                case Errors.Code.FREQ_MEAS_SIG_LOST:
                    result = "Signal at frequency measure input lost";
                    break;
                case Errors.Code.FREQ_MEAS_HIGH_SIG:
                    result = "High level signal at frequency measure input";
                    break;
                case Errors.Code.FREQ_MEAS_SIG_NOT_STABLE:
                    result = "Frequency not stable. TX switched OFF";
                    break;
                case Errors.Code.FREQ_MEAS_OUT_RANGE:
                    // Two-line text; the second line tells the operator what to check.
                    result = "Frequency out of range.\nCheck frequencies limits";
                    break;
                case Errors.Code.FREQ_MEAS_NOT_ALLOWED:
                    // Two-line text pointing the operator to the power profile.
                    result = "Frequency not allowed.\nCheck selected power profile";
                    break;
                case Errors.Code.FAN3_ERROR:
                    result = "Error in Fan #3";
                    break;
                case Errors.Code.TX_OFF_HIGH_TEMP:
                    result = "High temperature. TXs will be switched OFF";
                    break;
                case Errors.Code.TX_POWERED_DOWN_HIGH_TEMP:
                    result = "TXs switched OFF due to high internal temperature";
                    break;
                case Errors.Code.ERC_FAN_MOD_CONN:
                    result = "Communication errors with fans module";
                    break;
                case Errors.Code.ERC_FAN_MOD_ALARM:
                    result = "Alarms active on fan module";
                    break;
                case Errors.Code.OPT_PWR_HIGH:
                    result = "High optical power";
                    break;
                case Errors.Code.OPT_PWR_LOW:
                    result = "Low optical power";
                    break;
                case Errors.Code.SUPPLY_DISAGNOSTIC_ERROR:
                    result = "Supply diagnostic error";
                    break;
                case Errors.Code.PLL_VOLT_ERROR:
                    result = "PLL supply voltage error";
                    break;
                case Errors.Code.HIGH_SWR:
                    result = "High SWR";
                    break;
                case Errors.Code.MS_BUS_ERROR:
                    result = "Master/Slave board: communication bus error";
                    break;
                case Errors.Code.MS_NO_IN_SIG:
                    result = "Master/Slave board: no input signal";
                    break;
                case Errors.Code.MS_LOW_IN_SIG:
                    result = "Master/Slave board: low RF input signal";
                    break;
                case Errors.Code.MS_HIGH_IN_SIG:
                    result = "Master/Slave board: high RF input signal";
                    break;
                case Errors.Code.MS_FREQ_UNSTABLE:
                    result = "Master/Slave board: input RF frequency unstable";
                    break;
                case Errors.Code.MS_FREQ_OUT_OF_RANGE:
                    result = "Master/Slave board: input RF frequency out of range";
                    break;
                case Errors.Code.MS_FREQ_NOT_ALLOWED:
                    // Two-line text; the hex prefix and trailing period still wrap the whole
                    // string.
                    result = "Master/Slave board: input RF frequency not allowed.\nCheck power profile limit";
                    break;
                case Errors.Code.RUN_TIME_ERROR:
                    result = "Run time error";
                    break;
                case Errors.Code.EXT_DC_LOW:
                    result = "External DC low level";
                    break;
                case Errors.Code.RF_BOARD_HW_ERROR:
                    result = "RF board HW initialization error";
                    break;
                case Errors.Code.FREQ_NOT_ALLOWED:
                    result = "Frequency not allowed by RF power profile";
                    break;
                case Errors.Code.SD_ALMOST_FULL:
                    result = "SD card almost full";
                    break;
                case Errors.Code.PLL_STEP_ERROR_PWR_PROFILE:
                    result = "Error in PLL step in power profile";
                    break;
                case Errors.Code.BT_MODULE_NOT_FUNCTIONAL:
                    result = "BT not functional";
                    break;
                case Errors.Code.BT_BOOT_TIMEOUT:
                    result = "BT boot timeout";
                    break;
                case Errors.Code.BT_BOOT_FAIL:
                    result = "BT boot failed";
                    break;
                case Errors.Code.BT_BAD_BL_VER:
                    result = "BT bad BL version";
                    break;
                case Errors.Code.BT_BAD_APP_VER:
                    result = "BT bad APP version";
                    break;
                case Errors.Code.BT_UPGRADE_DFU_ERROR:
                    // Shares its text with BT_UPGRADE_BL_ERROR, so the two codes can only be told
                    // apart by the hex prefix.
                    result = "BT upgrade BL error";
                    break;
                case Errors.Code.BT_UPGRADE_BL_ERROR:
                    result = "BT upgrade BL error";
                    break;
                case Errors.Code.BT_UPGRADE_APP_ERROR:
                    result = "BT upgrade APP error";
                    break;
                case Errors.Code.BT_EEPROM_ERROR:
                    result = "BT EEPROM error";
                    break;
                case Errors.Code.BT_SPIF_HDR_BAD_FORMAT:
                    result = "BT SPIF bad format";
                    break;
                case Errors.Code.BT_SPIF_MD5_FAILED:
                    result = "BT SPIF checksum error";
                    break;
                case Errors.Code.BT_SPIF_IO_ERROR:
                    result = "BT SPIF I/O error";
                    break;
                case Errors.Code.BATT_CHR_FAILED:
                    result = "Battery charge failed";
                    break;
                case Errors.Code.INT_MEM_COPY1_CORRUPTED:
                    result = "Internal E2 copy #1 calibration data not valid";
                    break;
                case Errors.Code.INT_MEM_COPY2_CORRUPTED:
                    result = "Internal E2 copy #2 calibration data not valid";
                    break;
                case Errors.Code.EXT_MEM_INVALID_HEADER:
                    result = "External E2 area header not valid";
                    break;
                case Errors.Code.DSP_NOT_FOUND:
                    result = "DSP board not found";
                    break;
                case Errors.Code.PLL_LOCK:
                    result = "PLL lock error";
                    break;
                case Errors.Code.CH_MEM_INVALID_HEADER:
                    result = "Channel memory area header not valid";
                    break;
                case Errors.Code.RX_MEM_INVALID_HEADER:
                    result = "Receiver data memory area header not valid";
                    break;
                case Errors.Code.EXT_MEM_COPY1_CORRUPTED:
                    result = "External E2 copy #1 calibration data not valid";
                    break;
                case Errors.Code.EXT_MEM_COPY2_CORRUPTED:
                    result = "External E2 copy #2 calibration data not valid";
                    break;
                case Errors.Code.RX1_MEM_COPY1_CORRUPTED:
                    result = "RX1 copy #1 calibration data not valid";
                    break;
                case Errors.Code.RX1_MEM_COPY2_CORRUPTED:
                    result = "RX1 copy #2 calibration data not valid";
                    break;
                case Errors.Code.RX2_MEM_COPY1_CORRUPTED:
                    result = "RX2 copy #1 calibration data not valid";
                    break;
                case Errors.Code.RX2_MEM_COPY2_CORRUPTED:
                    result = "RX2 copy #2 calibration data not valid";
                    break;
                case Errors.Code.INT_MEM_FORMATTED:
                    result = "Internal E2 formatted";
                    break;
                case Errors.Code.PRESET_MEM_INVALID_HEADER:
                    result = "Preset memory area header not valid";
                    break;
                case Errors.Code.B2W_PWR_FAILED:
                    result = "2W board power failed";
                    break;
                case Errors.Code.B2WB_NOT_FOUND:
                    result = "2W board not found";
                    break;
                case Errors.Code.B2WB_BAD_CONN:
                    result = "2W board bad connection";
                    break;
                case Errors.Code.PWR_NOT_RAISE:
                    result = "2W board power activation error";
                    break;
                case Errors.Code.PWR_LIMIT_MEM_INVALID_HEADER:
                    result = "Power profiles area header not valid";
                    break;
                case Errors.Code.DSP_BOOT_FAILED:
                    result = "DSP boot failed";
                    break;
                case Errors.Code.MEM_CONFIG_INVALID:
                    result = "Device configuration memory not valid";
                    break;
                case Errors.Code.MEM_CONFIG_COPY1_INVALID:
                    result = "Device configuration memory copy #1 not valid";
                    break;
                case Errors.Code.MEM_CONFIG_COPY2_INVALID:
                    result = "Device configuration memory copy #2 not valid";
                    break;
                case Errors.Code.RF_MEM_UNCAL:
                    // Shares its text with RF_MEM_INVALID; the hex prefix is what distinguishes
                    // them.
                    result = "RF memory not valid";
                    break;
                case Errors.Code.MEM_CONFIG_UNCAL:
                    result = "RF memory not calibrated";
                    break;
                case Errors.Code.RF_MEM_COPY1_INVALID:
                    result = "RF memory copy #1 not valid";
                    break;
                case Errors.Code.RF_MEM_COPY2_INVALID:
                    result = "RF memory copy #2 not valid";
                    break;
                case Errors.Code.RF_MEM_INVALID:
                    result = "RF memory not valid";
                    break;
                case Errors.Code.FLASH_MEM_COPY1_INVALID:
                    result = "Flash memory copy #1 not valid";
                    break;
                case Errors.Code.FLASH_MEM_COPY2_INVALID:
                    result = "Flash memory copy #2 not valid";
                    break;
                case Errors.Code.FLASH_MEM_INVALID:
                    result = "Flash memory not valid";
                    break;
                case Errors.Code.FLASH_MEM_UNCAL:
                    result = "Flash memory not calibrated";
                    break;
                case Errors.Code.SYS_MEM_COPY1_INVALID:
                    result = "System memory copy #1 not valid";
                    break;
                case Errors.Code.SYS_MEM_COPY2_INVALID:
                    result = "System memory copy #2 not valid";
                    break;
                case Errors.Code.SYS_MEM_INVALID:
                    result = "System memory not valid";
                    break;
                case Errors.Code.SYS_MEM_UNCAL:
                    result = "System memory not calibrated";
                    break;
                case Errors.Code.AUX_BOARD_MEM_COPY1_INVALID:
                    result = "Expansion board memory copy #1 not valid";
                    break;
                case Errors.Code.AUX_BOARD_MEM_COPY2_INVALID:
                    result = "Expansion board memory copy #2 not valid";
                    break;
                case Errors.Code.AUX_BOARD_MEM_INVALID:
                    result = "Expansion board memory not valid";
                    break;
                case Errors.Code.AUX_BOARD_MEM_UNCAL:
                    result = "Expansion board memory not calibrated";
                    break;
                case Errors.Code.AUX_BOARD_MODEL_UNKNOWN:
                    result = "Expansion board unknown model";
                    break;
                case Errors.Code.USER_SETTING_OUT_OF_RANGE:
                    result = "One or more invalid parameter of out of range. Dump memories content and restore factory settings";
                    break;
                case Errors.Code.COMP_MOD_MISMATCH:
                    result = "Compander and/or modulation bandwidth mismatch";
                    break;
                case Errors.Code.RX_SYS_MEM_COPY1_INVALID:
                    result = "RX board EEPROM SYS area 1 not valid";
                    break;
                case Errors.Code.RX_SYS_MEM_COPY2_INVALID:
                    result = "RX board EEPROM SYS area 2 not valid";
                    break;
                case Errors.Code.RX_SYS_MEM_INVALID:
                    result = "RX board EEPROM SYS not valid";
                    break;
                case Errors.Code.RX_SYS_MEM_UNCAL:
                    result = "RX board EEPROM SYS not calibrated";
                    break;
                case Errors.Code.RX_TEST_MEM_COPY1_INVALID:
                    result = "RX board EEPROM TEST_RX area 1 not valid";
                    break;
                case Errors.Code.RX_TEST_MEM_COPY2_INVALID:
                    result = "RX board EEPROM TEST_RX area 2 not valid";
                    break;
                case Errors.Code.RX_TEST_MEM_INVALID:
                    result = "RX board EEPROM TEST_RX not valid";
                    break;
                case Errors.Code.RX_TEST_MEM_UNCAL:
                    result = "RX board EEPROM TEST_RX not calibrated";
                    break;
                // 0xFF has its own text, so it never reaches the device-specific getter.
                case Errors.Code.NULL:
                    result = "Error code not valid";
                    break;
                // Only codes with no named case arrive here. That covers both gaps in the enum and
                // any byte cast from the wire. Device-specific alarm tables can therefore fill
                // those values without touching this switch.
                default:
                    if (deviceAlarmGetter != null)
                    {
                        // The getter receives the raw numeric value, not the enum name. A null
                        // return from it yields the same output as an empty string.
                        result = deviceAlarmGetter.GetAlarmDescription((int)code);
                    }
                    break;
            }
            // X2 pads to two digits, so code 4 prints "[04] - High internal temperature." and 0xFF
            // prints "[FF] - Error code not valid.".
            return string.Format("[{0:X2}] - {1}.", (int)code, result);
        }
    }

    /// <summary>
    /// Decodes errors sent as a 256-bit flag field instead of a list of code bytes. Each set bit
    /// stands for one active code.
    /// </summary>
    public class ErrorFlags : Errors
    {
        /// <summary>
        /// 32 bytes times 8 bits gives 256 flags, one for every possible byte-sized code from 0 to
        /// 255.
        /// </summary>
        private const int PAYLOAD_SIZE = 32;
        /// <summary>
        /// This hides, rather than overrides, the base method. A call through an Errors or
        /// ISetFromPayload reference runs the per-byte decoding, not this bit decoding. Call it
        /// through an ErrorFlags reference.
        /// </summary>
        public new void SetFromPayload(byte[] data, int index)
        {
            // Null is checked first so the length check below never dereferences it.
            if (data == null)
            {
                throw new MsgPayloadSizeException("ErrorFlags: null payload data.");

            }

            // The length must be exact, and the flags must end at the end of the buffer. For
            // example, with a 40-byte buffer, index must be 8.
            if ((data.Length - index) != PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("ErrorFlags: invalid payload data length.");
            }

            // Cleared only after both checks pass, so a rejected payload leaves the previous codes
            // in place.
            Codes.Clear();

            // Bytes are walked in order and bits from least to most significant. The resulting
            // list is therefore in ascending code order with no duplicates.
            for (int i = 0; i < PAYLOAD_SIZE; ++i)
            {
                byte k, d, b = data[index + i];
                // A zero byte carries no flags, so the inner bit loop is skipped for it.
                if (b != 0)
                {
                    
                    for (int j = 0; j < 8; j++)
                    {
                        // Bit j of byte i maps to code i*8+j. For example, byte 1 equal to 0x11
                        // sets bits 0 and 4, which gives codes 8 and 12 (INT_E2_CRC_UPDATE and
                        // PWR_SUPPLY).
                        k = (byte)(1 << j);
                        if ((b & k) != 0)
                        {
                            // The highest value is 31*8+7 = 255, so the byte cast never wraps. Bit
                            // 7 of the last byte maps to Code.NULL.
                            d = (byte)((i * 8) + j);
                            Codes.Add((Code)((int)d));
                        }
                    }
                }
            }
        }
    }
}
