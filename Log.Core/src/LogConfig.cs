using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Concurrent;

namespace Log.Core
{
    /// <summary>
    /// Holds one level switch per domain; every domain starts at Error, so only Error and Fatal
    /// pass until a level is changed at runtime.
    /// </summary>
    public static class LogConfig
    {
        /// <summary>
        /// Property name under which each domain logger tags its events with the domain name.
        /// </summary>
        public static string DOMAIN =               "Domain";
        private static LogEventLevel DEFAUL_LOG_LEVEL = LogEventLevel.Error;

        /// <summary>
        /// Dictionary that holds the level of the logs for the different logger domains
        /// </summary>
        public static readonly ConcurrentDictionary<LogDomains.ID, LoggingLevelSwitch> LogLevels
              = new ConcurrentDictionary<LogDomains.ID, LoggingLevelSwitch>()
              {
                  [LogDomains.ID.App] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.Communication] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.Discovery] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.Devices] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.Remote] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.FwUpdate] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.FrequencyCalculation] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL),
                  [LogDomains.ID.FrequencyScan] = new LoggingLevelSwitch(DEFAUL_LOG_LEVEL)
              };

        /// <summary>
        /// Checks whether a log level is enabled on a specific log domain
        /// </summary>
        /// <param name="domain">Log Domain</param>
        /// <param name="level">Log Level</param>
        public static bool IsLogEnabled(LogDomains.ID domain, LogEventLevel level)
        {
            // non-existent domain
            if (!LogLevels.ContainsKey(domain))
            {
                // use base Log level
                return Serilog.Log.IsEnabled(level);
            }

            // Serilog levels rise from Verbose to Fatal, so a message passes when its level is at
            // or above the switch; with the default Error, Warning is dropped and Fatal is
            // written.
            return (LogLevels[domain].MinimumLevel <= level);
        }

        /// <summary>
        /// Retrieves value of log level of a specific log domain
        /// </summary>
        /// <param name="domain">Log Domain</param>
        public static LogEventLevel GetEnabledLevelOnDomain(LogDomains.ID domain)
        {
            // non-existent domain
            if (!LogLevels.ContainsKey(domain))
            {
                // A domain with no switch reports Verbose, the lowest level, which does not match
                // IsLogEnabled; that method falls back to the global Serilog logger instead.
                return LogEventLevel.Verbose;
            }

            // Reads the live switch, so a change made through SetEnabledLevelOnDomain shows up
            // here at once.
            return LogLevels[domain].MinimumLevel;
        }

        /// <summary>
        /// Attempts to change the current minimum level of a domain logger
        /// </summary>
        /// <param name="domain">Domain to check.</param>
        /// <param name="level">New minimum level to set in the domain LoggingSwitchLevel</param>
        /// <returns> True or false, depending on the success at setting the new value on the domain</returns>
        public static bool SetEnabledLevelOnDomain(LogDomains.ID domain, LogEventLevel level)
        {
            // non-existent domain
            if (!LogLevels.ContainsKey(domain))
            {
                // Unknown domains are never added here, so the dictionary keeps only the domains
                // seeded at startup.
                return false;
            }

            // otherwise modify current level
            LogLevels[domain].MinimumLevel = level;

            // The switch object itself is changed in place, so loggers already built on it follow
            // the new level without being rebuilt.
            return true;
        }
    }
}
