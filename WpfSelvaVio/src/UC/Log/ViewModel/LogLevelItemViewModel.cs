/*
 * Holds the editable log level of one log domain and pushes each change that parses to a
 * LogEventLevel into LogConfig; UpdateLevel reads the domain's current level back.
 */
using System;
using System.Collections.Generic;
using static Log.Core.LogDomains;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog.Events;
using static System.Diagnostics.Trace;
using LogConfig = Log.Core.LogConfig;

namespace Wpf_SelvaVio.UC.Log.ViewModel
{
    public class LogLevelItemViewModel : ViewModelBase
    {
        public string Name { get; private set; }

        [Reactive]
        public string LogLevel { get; set; }

        /// <summary>
        /// Names offered for selection; each one parses to a LogEventLevel.
        /// </summary>
        public static List<string> LogLevels { get; private set; } =
            new List<string>(5) {"Verbose", "Debug", "Information", "Warning", "Error"};

        private ID _id;

        public LogLevelItemViewModel(ID id)
        {
            _id = id;
            Name = $"{id}";
            // WhenAnyValue emits the current value on subscribe, so this empty start value is
            // traced as invalid and changes nothing in LogConfig.
            LogLevel = "";

            this.WhenAnyValue(x => x.LogLevel).Subscribe(x =>
            {
                // Enum.TryParse also accepts numeric strings; only a value it parses reaches
                // LogConfig.
                if (System.Enum.TryParse(x, out LogEventLevel level))
                {
                    LogConfig.SetEnabledLevelOnDomain(_id, level);
                        WriteLine($"Log level changed to: {level}");
                }
                else
                {
                    WriteLine($"Invalid log level: {x}");
                }
            });
        }

        public void UpdateLevel()
        {
            // Setting LogLevel re-enters the subscription above, which writes the same level back
            // to LogConfig.
            LogLevel = LogConfig.GetEnabledLevelOnDomain(_id).ToString();
        }


    }
}
