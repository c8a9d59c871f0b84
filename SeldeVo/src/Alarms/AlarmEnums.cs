/*
 * Alarm type and severity values; Communication is fixed at 255.
 */
namespace SeldeVo.Alarms
{
    public enum PredefinedAlarmType
    {
        Communication = 255
    }

    public enum Severity
    {
        Warning,
        Error,
        Critical
    }
}
