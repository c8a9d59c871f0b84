namespace SeldeVo
{
	/// <summary>
	/// Represents the firmware update state
	/// </summary>
	public enum FwUpdateState
	{
		/// <summary>
		/// Invalid is 0, so an uninitialized value is never read as Idle.
		/// </summary>
		Invalid = 0,
		Idle,
		Writing,
		Executing,
		Success,
		Failed
	};

	public enum FwUpdateExecOperation
	{
		None = 0,
		Test,
        BtUpdate
	};
}
