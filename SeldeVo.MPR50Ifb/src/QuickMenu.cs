/*
 * Quick menu choices; OFF comes last, so it is 4 and is not the default.
 */
namespace SeldeVo.MPR50Ifb;
public enum QuickMenu
{BalanceMix, Clone, Channel, Volume, OFF}
