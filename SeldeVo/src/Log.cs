/*
 * Log message event delegate, plus log type and level enums.
 */
namespace SeldeVo
{
    public delegate void LogMsgEventHandler(object sender, LogMsgEventArgs e);
    public enum LogType { Rssi };
    public enum LogLevel { Info, Warning, Error };


}
