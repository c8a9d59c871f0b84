/*
 * Negative members sit apart from board models; COB5XX, the only model, is zero.
 */
namespace SeldeVo.MATF.Data
{
    public enum ConnectionBoardType
    {
        Error = -3,
        NotPresent = -2,
        Any = -1,
        COB5XX = 0
    }
}
