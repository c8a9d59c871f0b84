/*
 * Channel operating modes ANT and IFB; NUM counts them and bounds received mode values.
 */
namespace SeldeVo.MFLC
{
    public enum Mode
    {
        ANT = 0,
        IFB,
        NUM
    }
}
