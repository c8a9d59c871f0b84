namespace Brarolio.Core.Communication
{
	/// <summary>
	/// Tx priority
	/// </summary>
	public enum TxPriorityLevel
	{
		/// <summary>
		/// Declared order gives the values 0 to 2, so High has the lowest value.
		/// </summary>
		High,
		Medium,
		Low
	}
}
