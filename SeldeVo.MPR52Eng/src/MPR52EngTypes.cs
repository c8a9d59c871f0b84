/*
 * Plain enums; OutSel and RX each end with a member that counts the ones before it.
 */
namespace SeldeVo.MPR52Eng
{
    public enum LedColor
    {
        Off,
        Red,
        Green,
        Blue,
        White,
    }

    public enum OutSel
    {
        Line = 0,
        Com,
        /// <summary>
        /// Count is 2 here, the number of real selections.
        /// </summary>
        Count
    };

    public enum RX
    {
        RX1 = 0,
        RX2,
        RX_NUM
    }
}
