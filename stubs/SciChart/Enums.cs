// Stand-in for SciChart (Abt.Controls.SciChart), written for this project: enumerations shared by
// axes, series, annotations and modifiers.
namespace Abt.Controls.SciChart
{
    public enum ScientificNotation
    {
        None,
        Normalized,
        E,
        LogarithmicBase
    }

    public enum XyDirection
    {
        XDirection,
        YDirection,
        XYDirection
    }

    public enum SearchMode
    {
        Exact,
        Nearest,
        RoundDown,
        RoundUp
    }

    public enum MouseButtons
    {
        None,
        Left,
        Middle,
        Right
    }
}
