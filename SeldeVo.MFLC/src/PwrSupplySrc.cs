/*
 * Primary or secondary power supply source; NUM counts them.
 */
namespace SeldeVo.MFLC
{
    public enum PwrSupplySrc
    {
        Pri = 0,
        Sec,
        NUM
    }
}
