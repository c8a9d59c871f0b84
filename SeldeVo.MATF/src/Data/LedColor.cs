/*
 * LED colors numbered 0 for Off through 5 for White, in declaration order.
 */
namespace SeldeVo.MATF.Data
{
    public enum LedColor
    {
        Off = 0,
        Red,
        Green,
        Blue,
        Orange,
        White
    }
}
