/*
 * One log entry: level, domain, message, preformatted timestamp text and optional multi-line
 * details; only the assembly can change Level and TimeStamps after construction.
 */
namespace Brarolio.Core.Log
{
    public class LogEvent
    {
        public string TimeStamps
        {
            get;
            internal set;
        }

        public Level Level
        {
            get;
            internal set;
        }

        public string Domain
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public string Details
        {
            get;
            private set;
        }

        /// <summary>
        /// Timestamp defaults to empty and details to null, and DataLogger leaves either part out
        /// of the written line when it is empty.
        /// </summary>
        public LogEvent(Level level, string domain, string message, string timeStamps = "", string details = null)
        {
            Level = level;
            Domain = domain;
            Message = message;
            TimeStamps = timeStamps;
            Details = details;
        }
    }
}
