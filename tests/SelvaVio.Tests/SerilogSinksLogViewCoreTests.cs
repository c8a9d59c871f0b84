/*
 * Sends one Serilog event through DataStoreLoggerSink and reads the entry that lands in a
 * LogDataStore. It checks the level mapping, the colour set in the sink's configuration callback,
 * the Domain context property, the rendered message and the text built from the exception chain.
 */
using LogViewer.Core;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Sinks.LogView.Core;
using System;
using System.Drawing;
using Xunit;

namespace SelvaVio.Tests
{
    public class SerilogSinksLogViewCoreTests
    {
        [Fact]
        public void SinkPutsEventInStoreWithLevelColourDomainAndExceptions()
        {
            var store = new LogDataStore();
            var warningColor = new LogEntryColor { Foreground = Color.Yellow };
            var logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.DataStoreLoggerSink(() => store, c => c.Colors[LogLevel.Warning] = warningColor)
                .CreateLogger();

            var ex = new InvalidOperationException("outer", new ArgumentException("inner"));
            logger.ForContext("Domain", "Devices").Warning(ex, "Gain {Gain} out of range", 31);

            // Last() is the entry just logged, because the store starts empty.
            var entry = store.Last();
            Assert.Equal(LogLevel.Warning, entry.LogLevel);
            Assert.Same(warningColor, entry.Color);
            Assert.Equal("Devices", entry.Domain);
            Assert.Equal("Gain 31 out of range", entry.State);
            // The outer message comes before the inner one, and each is followed by a newline.
            Assert.Equal("outer" + Environment.NewLine + "inner" + Environment.NewLine, entry.Exception);

            logger.Verbose("trace");
            // Serilog's Verbose level maps to LogLevel.Trace, the lowest level. The minimum level
            // is Verbose, so the event is not filtered out.
            Assert.Equal(LogLevel.Trace, store.Last().LogLevel);
        }
    }
}
