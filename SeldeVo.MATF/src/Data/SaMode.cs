/*
 * Modes with Description display text; Normal is zero, LowInterModul1 and LowInterModul2 take 1
 * and 2.
 */
using System.ComponentModel;

namespace SeldeVo.MATF.Data
{
    public enum SaMode
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Low_inter_modul_1")]
        LowInterModul1,
        [Description("Low_inter_modul_2")]
        LowInterModul2,
    }
}
