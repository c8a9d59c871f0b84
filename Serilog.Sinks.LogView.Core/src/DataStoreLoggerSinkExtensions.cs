/*
 * Registers the data store sink on a Serilog logger configuration. The optional setup action runs
 * once, at registration, on a new DataStoreLoggerConfiguration.
 */
using LogViewer.Core;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using System;

namespace Serilog.Sinks.LogView.Core
{
	public static class DataStoreLoggerSinkExtensions
	{
		public static LoggerConfiguration DataStoreLoggerSink(this LoggerSinkConfiguration loggerConfiguration,
			Func<ILogDataStore> dataStoreProvider,
			Action<DataStoreLoggerConfiguration> configuration = null,
			IFormatProvider formatProvider = null)
		{
			var config = GetConfig(configuration);
			return loggerConfiguration.Sink(new DataStoreLoggerSink(dataStoreProvider, config, formatProvider));
		}

		private static Func<DataStoreLoggerConfiguration> GetConfig(Action<DataStoreLoggerConfiguration> configuration)
		{
			var data = new DataStoreLoggerConfiguration();
			if (configuration != null)
			{
				configuration(data);
			}
			// The closure captures this single instance, so every per-event read in Emit returns
			// the same object.
			return () => data;
		}
	}
}
