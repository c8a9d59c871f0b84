/*
 * Volume boost steps rising by 5 dB; VolBoost_Count is 4, the number of steps before it.
 */
namespace SeldeVo.MPR50Ifb;
public enum VolBoost
{
	VolBoost_OFF,
	VolBoost_5dB,
	VolBoost_10dB,
	VolBoost_15dB,
	VolBoost_Count
}
