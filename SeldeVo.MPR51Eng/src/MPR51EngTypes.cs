#pragma warning disable 1591

namespace SeldeVo.MPR51Eng
{ 
    public enum OutSel
    {
        Line,
        Count,
    }

    public enum LedColor
    { 
        /// <summary>
        /// Off comes first, so it is zero and the default LedColor.
        /// </summary>
        Off,
        Red,
        Green,
        Blue,
        White,
    }

}
