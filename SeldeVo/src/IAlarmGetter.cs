/*
 * Contract for looking up alarm description text by numeric code.
 */
namespace SeldeVo
{
	public interface IAlarmGetter
	{
		string GetAlarmDescription(int code);
	}
}
