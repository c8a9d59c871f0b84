/*
 * Slot kinds, with Unknown at zero as the default of an unset value.
 */
namespace SeldeVo.MATF.Data
{
    public enum SlotType
    {
        Unknown = 0,
        Input,
        Output,
    }
}
