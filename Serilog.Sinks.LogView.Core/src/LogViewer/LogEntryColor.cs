using System.Drawing;

namespace LogViewer.Core
{
    /// <summary>
    /// Text and background colour of a log entry.
    /// </summary>
    public class LogEntryColor
    {
        public Color Foreground { get; set; } = Color.Black;
        public Color Background { get; set; } = Color.Transparent;
    }
}
