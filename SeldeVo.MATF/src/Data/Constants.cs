/*
 * Slot counts: eight matches the InputSlotId members, two matches OutputSlotId.OUT_NUM.
 */
namespace SeldeVo.MATF.Data
{
    public static class Constants
    {
        public const int MAX_INPUT_NUM = 8;
        public const int MAX_OUTPUT_NUM = 2;
        public const int MAX_CONNECTION_NUM = 1;
    }
}
