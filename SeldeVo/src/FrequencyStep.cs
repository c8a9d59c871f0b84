/*
 * Frequency step choices whose zero value is Step_DefaultHw.
 */
namespace SeldeVo
{
	public enum FrequencyStep
	{
		Step_DefaultHw = 0,

		Step_5000 = 1,
		Step_6250 = 2,
		Step_10000 = 3,
		Step_12500 = 4,
		Step_20000 = 5,
		Step_25000 = 6,
		Step_125000 = 7
	}
}
