/*
 * Lists LED colour states, with Off first so default(LedColor) is Off.
 */
namespace SeldeVo.MPR50Ifb;
public enum LedColor
{Off, Red, Green, Blue}
