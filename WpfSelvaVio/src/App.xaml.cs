using System.IO;
using System.Windows;
using LogViewer.Core;
using SeldeVo.FwUpgrade;
using Serilog;
using Serilog.Sinks.LogView.Core;
using Splat;
using Wpf_SelvaVio.Classes;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Start of the program: logging, the services the windows ask Splat for, the user's settings,
    /// then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The log is set up first: Log.Core builds its domain loggers on the global logger the
            // first time it is used.
            Directory.CreateDirectory(Const.SETTINGS_LOG_DIR);
            var store = new LogDataStore();
            Locator.CurrentMutable.RegisterConstant<ILogDataStore>(store);
            Serilog.Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(Path.Combine(Const.SETTINGS_LOG_DIR, "SelvaVio.log"), rollingInterval: RollingInterval.Day)
                .WriteTo.DataStoreLoggerSink(() => store)
                .CreateLogger();

            Locator.CurrentMutable.RegisterConstant<IFwLibrary>(new Library(Path.Combine(Const.SETTINGS_APP_DIR, "FwLibrary")));
            Locator.CurrentMutable.RegisterConstant<IShowManager>(new ShowManager());
            Locator.CurrentMutable.RegisterConstant<Intermodulation.IInterModulationData>(new Intermodulation.InterModulationData());

            MainWindow = new MainWindow(new Settings(Const.SETTINGS_APP_DIR));
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Serilog.Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
