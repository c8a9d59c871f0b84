/*
 * Delegates for activity progress and completion events, plus the result codes an activity
 * reports.
 */
namespace SeldeVo
{
	public delegate void ActivityEventHandler(object sender, ActivityEventArgs e);

	public delegate void ActivityDoneEventHandler(object sender, ActivityDoneEventArgs e);

	public enum ActivityResultCode
	{
		Success = 0,
		Error = 1,
		WrVerifyFailed = 2,
	}
}
