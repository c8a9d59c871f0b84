/*
 * Event argument carrying one LogEvent, raised by DataLogger before the entry is buffered.
 */
using System;

namespace Brarolio.Core.Log
{
    public class LogEventEventArgs : EventArgs
    {
        public LogEvent LogEvent
        {
            get;
            private set;
        }

        public LogEventEventArgs(LogEvent logEvent)
        {
            LogEvent = logEvent;
        }
    }
}
