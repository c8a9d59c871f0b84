namespace SeldeVo.RPU500
{
	public enum PwrMode 
	{
		/// <summary>
		/// 12V / 0.3A
		/// </summary>
		Low,
		/// <summary>
		/// 18V / 0.35A
		/// </summary>
		Mid,
		/// <summary>
		/// 48V / 0.09A
		/// </summary>
		High,
		/// <summary>
		/// Count of the power modes, not a mode itself.
		/// </summary>
		NUM
	}
}
