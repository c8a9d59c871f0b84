using System;
using System.Collections.Generic;

namespace Norberio.Common.Services
{
    /// <summary>
    /// Rappresents a log event.
    /// </summary>
    public class LogEvent
    {
        /// <summary>
        /// Get event time stamps as string.
        /// </summary>
        public string TimeStamps { get; internal set; }
        /// <summary>
        /// Get log type.
        /// </summary>
        public LogType Type { get; internal set; }
        /// <summary>
        /// Get event message.
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// Get event details.
        /// </summary>
        public string Details { get; private set; }

        /// <summary>
        /// Create a new log event instance.
        /// </summary>
        /// <param name="type">Log type.</param>
        /// <param name="message">Log message.</param>
        /// <param name="timeStamps">Log time stamps.</param>
        public LogEvent(LogType type, string message, string timeStamps = "", string details = null)
        {
            Type = type;
            Message = message;
            this.TimeStamps = timeStamps;
            Details = details;
        }
    }

    // <summary>
    /// Reppresent a collection of LogEvent objects.
    /// </summary>
    public class LogEventCollection : List<LogEvent>
    {
        public LogEventCollection()
        {


        }
    }

    // <summary>
    //Reppresent LogEvent event args.
    /// </summary>
    public class LogEventEventArgs : EventArgs {
        public LogEvent LogEvent { get; private set; }
        public LogEventEventArgs(LogEvent logEvent)
        { LogEvent = logEvent;  }
    }
}
