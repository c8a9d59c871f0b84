namespace Norberio.Common.Services
{
    /// <summary>
    /// Type of log.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Used to log information that is of importance to the user,
        /// as opposed to developer.
        /// </summary>
        Info,

        /// <summary>
        /// Used to log a warning.
        /// </summary>
        Warning,

        /// <summary>
        /// Log an alarm that needs to be notified to the user.
        /// </summary>
        Alarm,

        /// <summary>
        /// Used to log an application error.
        /// </summary>
        Error,

        /// <summary>
        /// Used to log debug messages.
        /// </summary>
        Debug
    }
}
