/*
 * Enumerations for hardware selections, grouped in one namespace; the file defines values only,
 * with no logic.
 */
namespace SeldeVo.MCR42
{
    public enum Base
    {
        /// <summary>
        /// Error has value 0, so an uninitialised Base field holds Error.
        /// </summary>
        Error,
        SLK42_PH,
        SLK42_IK,
        SLK42_SX,
        BPA42_PTT_BAT,
        BPA42_PTT_PWR,
        BPA42_HPN_BAT,
        BPA42_HPN_PWR,
        BPA42_BAG_BAT,
        BPA42_BAG_PWR,
        SLK42_IKSS,
        SLK42_SX2,
        SLK42_IKSS2
    }

    public enum RxPower
    {
        Rx1      = 1,
        Rx2      = 2,
        /// <summary>
        /// The value 3 equals Rx1 | Rx2 (1 | 2).
        /// </summary>
        Rx1Rx2   = 3
    }

    public enum HpRxSel
    {
        RX1_LR,
        RX2_LR,
        RX1RX2_LR,
        RX1L_RX2R,
        RX1R_RX2L,
        /// <summary>
        /// Count equals 5, the number of members before it.
        /// </summary>
        Count
    }

    public enum HpSigSel
    {
        LINE,
        BTSQ,
        Count
    }

    public enum DisplayType
    {
        Display_042401,
        Display_042402
    }

	public enum SelChMode
	{
		ByFreq = 0,
		ByName = 1
	}
}
