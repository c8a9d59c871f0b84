namespace Wpf_SelvaVio.WalkTest
{
	/// <summary>
	/// The user's walk test settings (all times in seconds). The defaults match WalkTestWnd's own
	/// fallback of a 2 minute run.
	/// </summary>
	public class WalkTestData
	{
		/// <summary>
		/// Time between samples; 0 samples at every reading (Sample).
		/// </summary>
		public double DwellTime { get; set; } = 1;
		/// <summary>
		/// Length of a run; 0 or less uses CustomStopTime.
		/// </summary>
		public int StopTime { get; set; } = 120;
		public int CustomStopTime { get; set; } = 120;
		/// <summary>
		/// Width of the time axis.
		/// </summary>
		public int TimeWindowSize { get; set; } = 120;
		/// <summary>
		/// Whether the time axis follows the run once it passes TimeWindowSize.
		/// </summary>
		public bool IsTimeScrollEnabled { get; set; } = true;
	}
}
