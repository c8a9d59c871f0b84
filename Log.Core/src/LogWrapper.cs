/*
 * Sends log calls through one Serilog logger per domain, each gated by that domain's
 * LoggingLevelSwitch from LogConfig, and forwards them to the global logger with a Domain
 * property. Every LogMessage overload ends in the exception-taking one, which attaches the event
 * id and name.
 */
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using EventLog = Serilog.Log;
using Microsoft.Extensions.Logging;

namespace Log.Core
{
    public static class LogWrapper
    {
        /// <summary>
        /// Logger/domain pair dictionary
        /// </summary>
        private static readonly Dictionary<LogDomains.ID, Serilog.ILogger> _domainLoggers;

        /// <summary>
        /// Needs a LogConfig.LogLevels entry for every ID value, or the indexer throws here. It
        /// also captures Serilog.Log.Logger as it is now, so the global logger must be configured
        /// before first use.
        /// </summary>
        static LogWrapper()
        {
            _domainLoggers = new Dictionary<LogDomains.ID, Serilog.ILogger>();

            foreach (LogDomains.ID domain in Enum.GetValues(typeof(LogDomains.ID)))
            {
                // ControlledBy makes later SetEnabledLevelOnDomain calls take effect at once.
                _domainLoggers[domain] = new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(LogConfig.LogLevels[domain])
                    .WriteTo.Logger(EventLog.Logger.ForContext(LogConfig.DOMAIN, domain.ToString()))
                    .CreateLogger();
            }            
        }

        public static void LogMessage(LogEventLevel level, LogDomains.ID domain, EventId eventId, string messageTemplate, params object[] args)
        {
            LogMessage(level, domain, eventId, null, messageTemplate, args);
        }


        public static void LogMessage(LogEventLevel level, LogDomains.ID domain, EventId eventId, Exception exception, string messageTemplate, params object[] args)
        {
            if (!_domainLoggers.ContainsKey(domain))
            {
                return;
            }

            // Skips building context when the level is disabled; with the default Error, for
            // example, Warning (3) is below Error (4) and is dropped.
            if (LogConfig.IsLogEnabled(domain, level))
            {
                _domainLoggers[domain]
                    .ForContext("EventId", eventId.Id)
                    .ForContext("EventName", eventId.Name)
                    .Write(level, exception, messageTemplate, args);
            }
        }

        public static void LogMessage(LogEventLevel level, LogDomains.ID domain, string messageTemplate, params object[] args)
        {
            // Id 1 lies outside the LogEvents ranges.
            LogMessage(level, domain, new EventId(1, "Generic"), messageTemplate, args);
        }

        public static void LogMessage(LogEventLevel level, LogDomains.ID domain, Exception exception, string messageTemplate, params object[] args)
        {
            LogMessage(level, domain, new EventId(1, "Generic"), exception, messageTemplate, args);
        }
    }
}
