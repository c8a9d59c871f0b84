/*
 * Turns each Serilog event into a LogModel and hands it to a log data store obtained afresh for
 * every entry. Emit maps the Serilog level to a Microsoft.Extensions.Logging level and reads the
 * current configuration on each call. It then takes the event id and domain from event properties,
 * renders the message, joins the exception chain's messages into lines, picks the color for the
 * mapped level, and passes everything to AddLogEntry. AddLogEntry is virtual, so a subclass can
 * change where entries go; the base version drops the entry when the provider returns null.
 */
using LogViewer.Core;
using Microsoft.Extensions.Logging;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Serilog.Sinks.LogView.Core
{
	public class DataStoreLoggerSink : ILogEventSink
	{
		/// <summary>
		/// Invoked once per entry in AddLogEntry, so the store may differ between events or be
		/// absent for some of them.
		/// </summary>
		protected readonly Func<ILogDataStore> _dataStoreProvider;

		private readonly IFormatProvider _formatProvider;
		/// <summary>
		/// Optional; when it is null, Emit builds a new default configuration for every event.
		/// </summary>
		private readonly Func<DataStoreLoggerConfiguration> _getCurrentConfig;

		public DataStoreLoggerSink(Func<ILogDataStore> dataStoreProvider, Func<DataStoreLoggerConfiguration> getCurrentConfig = null,
			IFormatProvider formatProvider = null)
		{
			_formatProvider = formatProvider;
			_dataStoreProvider = dataStoreProvider;
			_getCurrentConfig = getCurrentConfig;
		}

		public void Emit(LogEvent logEvent)
		{


			LogLevel level;

			// Information is the fallback, covering LogEventLevel.Information and any value
			// outside the listed cases.
			switch (logEvent.Level)
			{
				case LogEventLevel.Fatal:
					level = LogLevel.Critical;
					break;
				case LogEventLevel.Error:
					level = LogLevel.Error;
					break;
				case LogEventLevel.Warning:
					level = LogLevel.Warning;
					break;
				case LogEventLevel.Verbose:
					level = LogLevel.Trace;
					break;
				case LogEventLevel.Debug:
					level = LogLevel.Debug;
					break;
				default:
					level = LogLevel.Information;
					break;
			}



			// Read on every event, so changes made to the returned configuration object apply from
			// the next event onward.
			var config = _getCurrentConfig?.Invoke() ?? new DataStoreLoggerConfiguration();
			var eventId = EventIdFactory(logEvent);
			// The configured id fills in only when the event yields id 0, e.g. an event with no
			// EventId property or a non-numeric one gets the configured default.
			if (eventId.Id == 0 && config.EventId != default(EventId))
			{
				eventId = config.EventId;
			}

			var domain = DomainFactory(logEvent);
			string message;
			if (logEvent.MessageTemplate != null)
			{
				message = logEvent.RenderMessage(_formatProvider);
			}
			else
			{
				message = string.Empty;
			}
			// Outer message first, then each inner message on its own line; an
			// InvalidOperationException wrapping an IOException gives two lines. With no exception
			// this stays empty.
			var inner = new StringBuilder();
			if (logEvent.Exception != null)
			{
				inner.AppendLine(logEvent.Exception.Message);
				var e = logEvent.Exception;
				while (e.InnerException != null)
				{
					e = e.InnerException;
					inner.AppendLine(e.Message);
				}
			}

			// Indexed by the mapped LogLevel, so Fatal events use the Critical color.
			var color = config.Colors[level];

			AddLogEntry(logEvent.Timestamp.DateTime, level,
				domain, eventId, message, inner.ToString(), color);
		}



		protected virtual void AddLogEntry(DateTime dateTime, LogLevel logLevel, string domain, EventId eventId,
			string message, string exception, LogEntryColor color)
		{
			var dataStore = _dataStoreProvider.Invoke();
			if (dataStore == null)
			{
				return;
			}
			dataStore.AddEntry(new LogModel
			{
				Timestamp = dateTime,
				LogLevel = logLevel,
				Domain = domain,
				EventId = eventId,
				State = message,
				Exception = exception,
				Color = color
			});

		}

		private static EventId EventIdFactory2(LogEvent logEvent)
		{
			if (!logEvent.Properties.TryGetValue("EventId", out var eventIdObject))
			{
				return default(EventId);
			}
			int? eventId = default(int?);
			string eventName = null;
			var sv = (eventIdObject as StructureValue);
			var idProperty = sv.Properties.FirstOrDefault(x => x.Name.Equals("Id"));

			if (idProperty != null)
			{
				eventId = int.Parse(idProperty.Value.ToString());
			}
			var nameProperty = sv.Properties.FirstOrDefault(x => x.Name.Equals("Name"));
			if (nameProperty != null)
			{
				eventName = nameProperty.Value.ToString().Trim('"');
			}

			return new EventId(eventId.GetValueOrDefault(), eventName ?? string.Empty);
		}

		/// <summary>
		/// Accepts only a scalar EventId whose text parses as an int, such as 42 or "42"; structure
		/// values or non-numeric text give default(EventId) with id 0. The name comes from a
		/// separate scalar EventName property, otherwise it is null.
		/// </summary>
		private static EventId EventIdFactory(LogEvent logEvent)
		{
			if (!logEvent.Properties.TryGetValue("EventId", out var eventIdObject))
			{
				return default(EventId);
			}
			if (eventIdObject is ScalarValue sv)
			{
				int eventId = 0;
				if (int.TryParse(sv.Value?.ToString(), out eventId))
				{
					if (!logEvent.Properties.TryGetValue("EventName", out var eventNameObject))
					{
						return new EventId(eventId, null);
					}

					if (eventNameObject is ScalarValue sv2)
					{
						string eventName = sv2.Value?.ToString();
						return new EventId(eventId, eventName);
					}

					return new EventId(eventId, null);
				}
			}

			return default;
		}

		/// <summary>
		/// The property value's ToString with every double quote removed, so a string scalar
		/// rendered as "Orders" becomes Orders; a missing property gives an empty string.
		/// </summary>
		private static string DomainFactory(LogEvent logEvent)
		{
			var domainName = string.Empty;
			if (!logEvent.Properties.TryGetValue("Domain", out var domainNameObject))
			{
				return domainName;
			}
			if (domainNameObject != null)
			{
				domainName = domainNameObject.ToString().Replace("\"", "");
			}

			return domainName;
		}


	}
}
