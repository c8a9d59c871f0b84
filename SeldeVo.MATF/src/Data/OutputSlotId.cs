/*
 * Slots A and B are 0 and 1; OUT_NUM follows at 2, their count.
 */
namespace SeldeVo.MATF.Data
{
    public enum OutputSlotId
    {
        OUT_A = 0,
        OUT_B,
        OUT_NUM
    }
}
