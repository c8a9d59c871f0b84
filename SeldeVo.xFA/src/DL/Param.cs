/*
 * String constants holding data-list parameter names, such as "Gain" or "DisplayTimeout", so code
 * that refers to a parameter by name can use one shared constant instead of retyping the literal.
 */
namespace SeldeVo.xFA.DL
{
    /// <summary>
    /// Data list parameter names.
    /// </summary>
    public class Param
    {
        public const string NAME = "Name";
        public const string TUNABLE_FILTER_FREQ = "TunableFilterFreq";
        public const string FIXED_FILTER_FREQ = "FixedFilterFreq";
        public const string FILTER_TYPE = "FilterType";
        public const string GAIN_MODE = "GainMode";
        public const string GAIN = "Gain";
        public const string BOOST = "Boost";
        public const string REMOTE = "Remote";
        public const string LED = "Led";
        public const string DISPLAY_BRIGHTNESS = "DisplayBrightness";
        public const string DISPLAY_TIMIEOUT = "DisplayTimeout";
        public const string DISPLAY_COLOR_MODE = "DisplayColorMode";
    }
}
