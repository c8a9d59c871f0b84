using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Drawing;

namespace LogViewer.Core
{
    /// <summary>
    /// Settings of the DataStoreLoggerSink: the event id given to events that carry none, and the
    /// colour of each level the sink maps to.
    /// </summary>
    public class DataStoreLoggerConfiguration
    {
        public EventId EventId { get; set; }

        public Dictionary<LogLevel, LogEntryColor> Colors { get; } = new Dictionary<LogLevel, LogEntryColor>
        {
            [LogLevel.Trace] = new LogEntryColor { Foreground = Color.DarkGray },
            [LogLevel.Debug] = new LogEntryColor { Foreground = Color.Gray },
            [LogLevel.Information] = new LogEntryColor(),
            [LogLevel.Warning] = new LogEntryColor { Foreground = Color.Orange },
            [LogLevel.Error] = new LogEntryColor { Foreground = Color.White, Background = Color.OrangeRed },
            [LogLevel.Critical] = new LogEntryColor { Foreground = Color.White, Background = Color.Red },
        };
    }
}
