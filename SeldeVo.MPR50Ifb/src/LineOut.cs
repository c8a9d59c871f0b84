/*
 * Line output states: one On value and three Off values, with On as the default.
 */
namespace SeldeVo.MPR50Ifb;

public enum LineOut
{On, OffSquelch, OffPilot, OffLowBat}
