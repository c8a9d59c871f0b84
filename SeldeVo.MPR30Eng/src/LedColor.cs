namespace SeldeVo.MPR30Eng
{
	/// <summary>
	/// LED colour as the status reports it in two bits.
	/// </summary>
	public enum LedColor
	{
		off,
		red,
		green,
		blue,
	}
}
