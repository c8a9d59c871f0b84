/*
 * Enumerates the logging domains for which LogConfig keeps level switches and LogWrapper keeps
 * loggers.
 */
namespace Log.Core
{
    public static class LogDomains
    {
        public enum ID
        {
            App,
            Communication,
            Discovery,
            Devices,
            Remote,
            FwUpdate,
            FrequencyCalculation,
            FrequencyScan
        }
    }
}
