using System;
using Log.Core;
using Serilog.Events;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The application's own error log: every call writes the exception at Error level on the App
    /// domain of Log.Core, tagged with the place it was caught in.
    /// </summary>
    public static class Log
    {
        public static void WriteStringToLog(Exception ex, string context = "")
        {
            LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.App, LogEvents.App.GUI, ex, "{Context}: {Message}", context, ex?.Message);
        }
    }
}
