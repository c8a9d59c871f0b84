namespace SeldeVo.MRK920
{
	/// <summary>
	/// Receiver bands; Invalid closes the list.
	/// </summary>
	public enum Band
	{
		L, M, H, S, I, Invalid
	}

	/// <summary>
	/// Group type.
	/// </summary>
	public enum GrType
	{
		Factory,
		User
	}
}
