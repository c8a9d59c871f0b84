using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MTP60
{
    #region Enums

    /// <summary>
    /// The numeric values are fixed from zero because they are exchanged with the device as
    /// integers.
    /// </summary>
    public enum LedColor : int { Off = 0, Red, Green, Blue }
    public enum Modband : int { Narrow = 0, Wide }
    public enum PresetType : int { User = 0, Preset }
    public enum BatteryRecMode : int { RecNow = 0, RecOnReboot }
    public enum BatteryType : int { Alkaline = 0, NiMh, Lithium }
    /// <summary>
    /// Data list IDs named by the processor; PWR_PROFILE is the selected power profile index.
    /// </summary>
    public enum ReqID : int { PWR_PROFILE = 208, RX_FREEZE = 1034, FUNCTION_BUTTON = 1041, SPECIAL_FUNCTIONS = 1042 }
    /// <summary>
    /// Data list IDs of the transmitter's tuning parameters.
    /// </summary>
    public enum TransmitterParameterIndex : int { Name = 0, TuneGroup = 1, TuneChannel = 2, FreqMHz = 3 }
    /// <summary>
    /// Data list IDs of the RF settings: the tuned group/channel/frequency and power of the
    /// transmitter, the selected power profile of the processor.
    /// </summary>
    public enum ParameterListMTP : int { TUNED_CHANNEL_GR = 1, TUNED_CHANNEL_CH = 2, TUNED_CHANNEL_FREQ_HZ = 3, POWER_SET_IDX = 4, POWER_PROFILE_IDX = 208 }

    #endregion Enums
}
