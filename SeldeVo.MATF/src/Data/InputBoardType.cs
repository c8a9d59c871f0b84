/*
 * Negative members sit apart from board models, which start at zero; no member uses 0x02.
 */
namespace SeldeVo.MATF.Data
{
    public enum InputBoardType
    {
        Error = -3,
        NotPresent = -2,
        Any = -1,
        IB1XX = 0x00,
        IB2XX = 0x01,
        IB2XX_M = 0x03
    }
}
