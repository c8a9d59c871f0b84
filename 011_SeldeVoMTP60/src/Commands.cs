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

    #endregion Enums
}
