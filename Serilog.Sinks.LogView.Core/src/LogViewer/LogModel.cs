using Microsoft.Extensions.Logging;
using System;

namespace LogViewer.Core
{
    /// <summary>
    /// One log entry as the log viewer lists it.
    /// </summary>
    public class LogModel
    {
        public DateTime Timestamp { get; set; }
        public LogLevel LogLevel { get; set; }
        public string Domain { get; set; }
        public EventId EventId { get; set; }
        public string State { get; set; }
        public string Exception { get; set; }
        public LogEntryColor Color { get; set; }

        /// <summary>
        /// Set once the viewer has shown the entry; unseen warnings and errors are counted.
        /// </summary>
        public bool Seen { get; set; }

        /// <summary>
        /// True while the entry's row is realized on screen.
        /// </summary>
        public bool IsVisible { get; set; }
    }
}
