/*
 * Negative members sit apart from board models; OB4XX is 0, OB7XX is 1.
 */
namespace SeldeVo.MATF.Data
{
    public enum OutputBoardType
    {
        Error = -3,
        NotPresent = -2,
        Any = -1,
        OB4XX = 0,
        OB7XX = 0x1
    }
}
