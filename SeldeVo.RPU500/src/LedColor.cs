namespace SeldeVo.RPU500
{
	/// <summary>
	/// Values are fixed by the protocol and must not be renumbered.
	/// </summary>
	public enum LedColor 
	{
		/// <summary>
		/// No indication
		/// </summary>
		Off = 0,
		/// <summary>
		/// Air available, no audio
		/// </summary>
		Red = 1,
		/// <summary>
		/// Air available, audio OK
		/// </summary>
		Green = 2,
		/// <summary>
		/// RPU not connected
		/// </summary>
		Blue = 3
	}
}
