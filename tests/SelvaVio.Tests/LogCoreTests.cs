using Log.Core;
using Serilog.Events;
using Xunit;

namespace SelvaVio.Tests
{
    public class LogCoreTests
    {
        [Fact]
        public void DomainLevelGatesMessagesUntilChanged()
        {
            var domain = LogDomains.ID.FrequencyScan;
            Assert.False(LogConfig.IsLogEnabled(domain, LogEventLevel.Warning));
            Assert.True(LogConfig.IsLogEnabled(domain, LogEventLevel.Fatal));
            Assert.True(LogConfig.SetEnabledLevelOnDomain(domain, LogEventLevel.Debug));
            try
            {
                Assert.True(LogConfig.IsLogEnabled(domain, LogEventLevel.Warning));
                Assert.Equal(LogEventLevel.Debug, LogConfig.GetEnabledLevelOnDomain(domain));
            }
            finally { LogConfig.SetEnabledLevelOnDomain(domain, LogEventLevel.Error); }
        }
    }
}
