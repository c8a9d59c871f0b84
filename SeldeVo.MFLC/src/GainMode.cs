/*
 * Gain control modes, numbered from Manual at 0 through Low, Normal and High.
 */
namespace SeldeVo.MFLC
{
    public enum GainMode
    {
        Manual = 0,
        Low,
        Normal,
        High,
    }
}
