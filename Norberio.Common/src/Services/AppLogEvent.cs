/*
 * Defines the buffered log entry, which extends the base event with a domain. It also defines the
 * args that carry one entry to NewLog subscribers and the list type the logger fills until a flush
 * writes and clears it.
 */
using System;
using System.Collections.Generic;

namespace Norberio.Common.Services
{
    public class AppLogEvent : LogEvent
    {
        public AppLogDomain Domain { get; private set; }

        /// <summary>
        /// The timestamp defaults to an empty string, and Flush then writes the line without its
        /// bracketed time prefix.
        /// </summary>
        public AppLogEvent(LogType type, AppLogDomain domain, string message, string timeStamps = "", string details = null)
            : base (type, message, timeStamps, details)
        {
            this.Domain = domain;
        }
    }

    public class AppLogEventEventArgs : EventArgs
    {
        public AppLogEvent LogEvent { get; private set; }
        public AppLogEventEventArgs(AppLogEvent logEvent)
        { LogEvent = logEvent; }
    }

    public class AppLogEventCollection : List<AppLogEvent>
    {
        public AppLogEventCollection()
        {

        }
    }
}
