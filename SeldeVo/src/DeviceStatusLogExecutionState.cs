namespace SeldeVo
{
	public enum DeviceStatusLogExecutionState
	{
		/// <summary>
		/// Stopped is the default value, 0.
		/// </summary>
		Stopped,	// The device is not initialized, the manager does not execute requests 
		Paused,		// The manager is paused, the queue is full
		Running		// The manager is running
	}
}
