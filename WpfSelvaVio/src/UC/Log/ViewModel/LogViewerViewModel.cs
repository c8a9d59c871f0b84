/*
 * Shows log entries from an ILogDataStore in a filtered, time-sorted list and tracks how many
 * warnings and errors are still unread. The constructor builds one DynamicData pipeline from the
 * store's change stream. A throttled text filter and per-domain toggles narrow that stream, and
 * the result is bound on the UI thread into Items. After each change the unread counters are
 * recomputed from the visible entries. The commands copy selected entries, clear the store, export
 * log files from the settings folder into a zip, and toggle domain filters.
 */
using DynamicData;
using DynamicData.Binding;
using LogViewer.Core;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Wpf_SelvaVio.Services;
using Wpf_SelvaVio.Views;


namespace Wpf_SelvaVio.UC.Log.ViewModel
{
    public class LogViewerViewModel : ViewModelBase, ILogDataStoreImpl
    {
        /// <summary>
        /// Filtered and sorted view filled by the Bind step in the constructor; the unread counts
        /// and the mark-as-read commands read only these visible entries.
        /// </summary>
        private readonly ReadOnlyObservableCollection<LogModel> _items;
        private ObservableAsPropertyHelper<bool> _hasWarning;
        private ObservableAsPropertyHelper<bool> _hasErrors;

        /// <summary>
        /// A view must register a handler for each of these interactions before the related command
        /// runs, because ReactiveUI's Handle throws when no handler answers.
        /// </summary>
        public Interaction<Unit, ExportLogSettings> SelectExportModeInteraction;
        public Interaction<Unit, Unit> ShowEventsSettingsInteraction;

        public LogViewer.Core.ILogDataStore DataStore { get; set; }
        public ReadOnlyObservableCollection<LogModel> Items => _items;

        [Reactive]
        public bool IsLogLevelsSettingsVisible { get; set; } = false;

        [Reactive]
        public string MessageFilter { get; set; } = "";

        /// <summary>
        /// One entry per configured log domain; the domain predicate reads IsEnabled from these
        /// objects each time it runs.
        /// </summary>
        public ObservableCollection<LogDomainEnableViewModel> DomainFilters { get; }

        /// <summary>
        /// CopyCommand reads this collection, so it must hold the selected rows when Copy runs.
        /// </summary>
        public ObservableCollection<LogModel> SelectedLogEntries { get; }

        /// <summary>
        /// Recomputed on every change to Items and also changed directly by MarkAsSeen and
        /// MarkErrorsAsReadCommand.
        /// </summary>
        [Reactive]
        public int UnreadErrorCount { get; private set; } = 0;

        [Reactive]
        public int UnreadWarningCount { get; private set; } = 0;

        public bool HasWarning => _hasWarning.Value;

        public bool HasErrors => _hasErrors.Value;

        public ReactiveCommand<Unit, Unit> ClearLogCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowHideLogLevelsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CopyCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ExportCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowEventsSettingsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> MarkWarningsAsReadCommand { get; }
        public ReactiveCommand<Unit, Unit> MarkErrorsAsReadCommand { get; }
        public ReactiveCommand<Unit, Unit> SelectAllDomainsCommand { get; }
        public ReactiveCommand<Unit, Unit> DeselectAllDomainsCommand { get; }

        public LogViewerViewModel(LogViewer.Core.ILogDataStore dataStore)
        {
            MessageFilter = "";
            DomainFilters = new ObservableCollection<LogDomainEnableViewModel>();
            SelectedLogEntries = new ObservableCollection<LogModel>();

            SelectExportModeInteraction = new Interaction<Unit, ExportLogSettings>();
            ShowEventsSettingsInteraction = new Interaction<Unit, Unit>();

            DataStore = dataStore;

            // Each key of LogConfig.LogLevels becomes a domain filter and starts enabled; its
            // ToString text must equal LogModel.Domain for that domain's entries to pass.
            foreach (var log in global::Log.Core.LogConfig.LogLevels)
            {
                DomainFilters.Add(new LogDomainEnableViewModel(log.Key.ToString(), true));
            }

            // Throttle waits until the text has been stable for 500 ms, so typing "err" quickly
            // builds one predicate rather than three.
            var messageFilter = this
                .WhenAnyValue(x => x.MessageFilter)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(BuildMessageFilter);


            // AutoRefresh makes a change to any filter's IsEnabled emit again, so a fresh domain
            // predicate is pushed and every entry is re-checked.
            var domainFilter = DomainFilters
                .ToObservableChangeSet()
                .AutoRefresh(x => x.IsEnabled)
                .Select(_ => BuildDomainFilter());

            // Entries are filtered by message and then by domain, sorted by ascending timestamp,
            // and moved to the UI thread before binding. The value 25 is DynamicData's reset
            // threshold: a change set larger than that is applied as a reset instead of item by
            // item.
            DataStore.Connect()
            .Filter(messageFilter)
            .Filter(domainFilter)
            .Sort(SortExpressionComparer<LogModel>.Ascending(log => log.Timestamp))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _items, 25)
            .Subscribe(_ =>
            {
                // Runs on the UI thread after each bound change set, so the counters always match
                // the current visible list.
                UpdateUnreadCounts();
            });

            // ToProperty per HasWarning & HasErrors
            _hasWarning = this
                .WhenAnyValue(x => x.UnreadWarningCount)
                .Select(x => x > 0)
                .ToProperty(this, x => x.HasWarning, initialValue: false);

            // HasErrors, like HasWarning, is true exactly when its unread count is above zero and
            // is false before the first count arrives.
            _hasErrors = this
                .WhenAnyValue(x => x.UnreadErrorCount)
                .Select(x => x > 0)
                .ToProperty(this, x => x.HasErrors, initialValue: false);

            // Commands
            ClearLogCommand = ReactiveCommand.CreateFromTask(() =>
            {
                // Task.Run keeps the store's Clear call off the thread that runs the command.
                return Task.Run(() => DataStore.Clear());
            });

            ShowHideLogLevelsCommand = ReactiveCommand.Create(() => {
                IsLogLevelsSettingsVisible = !IsLogLevelsSettingsVisible;
            });

            CopyCommand = ReactiveCommand.Create(() =>
            {
                // With nothing selected the clipboard is left unchanged.
                if (SelectedLogEntries == null || SelectedLogEntries.Count == 0)
                    return;

                var messages = SelectedLogEntries.Select(log =>
                {
                    // Each entry becomes one line of time with ten-thousandths of a second, level,
                    // domain.event id and message. Any exception text is put on the next line.
                    var formattedLog = $"{log.Timestamp:HH:mm:ss.ffff} [{log.LogLevel}] [{log.Domain}.{log.EventId}]  | {log.State}";
                    if (!string.IsNullOrEmpty(log.Exception))
                    {
                        formattedLog += Environment.NewLine;
                        formattedLog += $"{log.Exception:1}";
                    }
                    return formattedLog;
                });

                // Entries are joined with new lines in the order of SelectedLogEntries.
                Clipboard.SetText(string.Join(Environment.NewLine, messages));
            });

            ExportCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // The registered handler returns the chosen mode, dates and target path. A null
                // result or a mode of zero ends the command without exporting.
                var exportSettings = await SelectExportModeInteraction.Handle(Unit.Default);

                if (exportSettings != null && exportSettings.ExportMode != 0)
                {
                    // Only *.log files directly in the settings log folder are picked up.
                    var dir = new DirectoryInfo(Const.SETTINGS_LOG_DIR);
                    
                    // prendo tutti i file *.log in quella cartella
                    IEnumerable<FileInfo> allLogFiles = dir.GetFiles("*.log");

                    switch (exportSettings.ExportMode)
                    {
                        case LogExportMode.CurrentDay:
                            allLogFiles = allLogFiles
                                .Where(f => f.CreationTime.Date == DateTime.Now.Date
                                         || f.LastWriteTime.Date == DateTime.Now.Date);
                            break;

                        case LogExportMode.DateSelection:
                            allLogFiles = allLogFiles
                                .Where(f => f.CreationTime.Date >= exportSettings.StartDate.Date 
                                         && f.LastWriteTime.Date <= exportSettings.StopDate.Date);
                            break;

                        case LogExportMode.All:
                            // prendo tutti i file presenti
                            break;

                        default:
                            // An unknown mode returns without creating an archive or showing a
                            // notification.
                            return;
                    }

                    // in questo punto, allLogFiles contiene i file che devono essere archiviati
                    try
                    {
                        CreateLogArchive(
                               exportSettings.ExportFile,
                               allLogFiles.ToList()
                           );
                        // The success notification is shown only if CreateLogArchive returned
                        // without throwing. Otherwise the error is written to the application log
                        // and no notification appears.
                        await NotificationService.ShowAsync("NotificationExportLog", "SelvaVio logs successfully exported.", NotificationType.Success);
                    }
                    catch (System.Exception exc)
                    {
                        global::Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, global::Log.Core.LogDomains.ID.App, "Error exporting application logs.", exc);
                    }
                }
            });

            ShowEventsSettingsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await ShowEventsSettingsInteraction.Handle(Unit.Default);
            });

            // Only warnings now in Items are flagged Seen. Because UpdateUnreadCounts recounts
            // from Seen on the next change, warnings hidden by a filter will count again then.
            MarkWarningsAsReadCommand = ReactiveCommand.Create(() => { foreach (var log in _items.Where(l => l.LogLevel == LogLevel.Warning)) log.Seen = true; UnreadWarningCount = 0; });
            // Errors work like warnings: visible ones are flagged Seen and the counter is zeroed
            // until the next recount.
            MarkErrorsAsReadCommand = ReactiveCommand.Create(() => { foreach (var log in _items.Where(l => l.LogLevel == LogLevel.Error)) log.Seen = true; UnreadErrorCount = 0; });

            SelectAllDomainsCommand = ReactiveCommand.Create(() =>
            {
                // Each assignment goes through AutoRefresh, so the list is re-filtered as each
                // domain is switched on.
                foreach (var df in DomainFilters)
                {
                    df.IsEnabled = true;
                }
            });

            DeselectAllDomainsCommand = ReactiveCommand.Create(() =>
            {
                foreach(var df in DomainFilters)
                {
                    df.IsEnabled = false;
                }
            });

        }

        /// <summary>
        /// The text is captured when the predicate is built. An empty filter lets every entry
        /// through, and otherwise the match is a case-insensitive substring search in State, where
        /// a null State never matches.
        /// </summary>
        private Func<LogModel, bool> BuildMessageFilter(string messageFilter)
        {
            return log =>
            {
                if (!string.IsNullOrEmpty(messageFilter))
                {
                    return log.State?.Contains(messageFilter, StringComparison.OrdinalIgnoreCase) ?? false;
                }
                return true;
            };
                
        }

        /// <summary>
        /// The predicate reads DomainFilters when it runs rather than copying it. An entry whose
        /// Domain matches no enabled filter is hidden, so deselecting all domains empties the list.
        /// </summary>
        private Func<LogModel, bool> BuildDomainFilter()
        {
            return log =>
            {
                return DomainFilters.Any(df => df.IsEnabled && df.Name == log.Domain);
            };
        }

        /// <summary>
        /// Both counts are rebuilt from scratch over the visible entries, so unseen entries hidden
        /// by filters are not included.
        /// </summary>
        private void UpdateUnreadCounts()
        {
            UnreadWarningCount = _items.Count(log => log.LogLevel == LogLevel.Warning && !log.Seen);
            UnreadErrorCount = _items.Count(log => log.LogLevel == LogLevel.Error && !log.Seen);
        }

        private void CreateLogArchive(string zipPath, List<FileInfo> files)
        {
            // Nome della cartella all'interno dello ZIP
            string archiveFolderName = $"wm_export_logs_{DateTime.Now:yyyy-MM-dd}";

            // Crea il file .zip
            using (var zipStream = new FileStream(zipPath, FileMode.Create))
            using (var archive = new System.IO.Compression.ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                foreach (var fileInfo in files)
                {
                    // Missing and empty files are skipped and get no entry.
                    if (!fileInfo.Exists || fileInfo.Length == 0)
                        continue;

                    try
                    {
                        // Proviamo a leggere fino a 3 volte il file
                        byte[] fileBytes = TryReadFile(fileInfo.FullName, maxRetries: 3, delay: TimeSpan.FromMilliseconds(500));
                        // Null means every read attempt failed with an IOException. The file is
                        // left out and the rest of the archive is still written.
                        if (fileBytes == null)
                        {
                            // Se restituito null, significa che non siamo riusciti a leggere
                            Console.WriteLine("[ATTENZIONE] File " + fileInfo.Name + " ignored because it is blocked.");
                            continue;
                        }

                        // crea entry Zip "archiveFolderName/NomeFile"
                        string entryPath = Path.Combine(archiveFolderName, fileInfo.Name);
                        var entry = archive.CreateEntry(entryPath, CompressionLevel.Optimal);

                        // imposta la "Last Modified" all’interno dello zip
                        try
                        {
                            // If the timestamp cannot be set, the exception is swallowed and the
                            // entry keeps its default time, but its bytes are still written.
                            entry.LastWriteTime = fileInfo.LastWriteTimeUtc;
                        }
                        catch (Exception exc)
                        {

                        }

                        // scrive i byte nell’entry
                        using (var entryStream = entry.Open())
                        {
                            // An exception while handling one file is caught below, so the loop
                            // goes on with the next file.
                            entryStream.Write(fileBytes, 0, fileBytes.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Prova a leggere in modo "forzato" il file fino a maxRetries volte. 
        /// Se OK, restituisce i byte. Se fallisce tutti i tentativi, restituisce null.
        /// </summary>
        private static byte[] TryReadFile(string filePath, int maxRetries, TimeSpan delay)
        {
            // With maxRetries 3 and a 500 ms delay, a file that stays locked blocks the calling
            // thread for about 1.5 s before null is returned. An exception that is not an
            // IOException is not retried and goes to the caller.
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    // Sharing read, write and delete lets the file be opened while another process
                    // still has it open for writing, as with a log file that is still in use.
                    using (var stream = new FileStream(filePath,
                                                       FileMode.Open,
                                                       FileAccess.Read,
                                                       FileShare.Read
                                                       | FileShare.Write
                                                       | FileShare.Delete))
                    {
                        // Tentativo di leggere
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            return ms.ToArray(); // successo
                        }
                    }
                }
                catch (IOException)
                {
                    // Fallito, attendi prima del prossimo tentativo
                    Thread.Sleep(delay);
                }
            }

            // se dopo maxRetries non ce l’abbiamo fatta -> null
            return null;
        }

        /// <summary>
        /// Da chiamare quando l'utente “vede” la riga di warning/errore 
        /// o quando clicca su qualcosa oppure Copy.
        /// così scalo i due contatori (UnreadWarningCount / UnreadErrorCount).
        /// </summary>
        public void MarkAsSeen(LogModel log)
        {
            // The Seen check stops one entry from lowering a counter twice, and the
            // greater-than-zero checks keep the counters from going below zero. For example, with
            // a warning count of 3, the first call for an unseen warning leaves 2 and a second
            // call for it changes nothing.
            if (!log.Seen)
            {
                log.Seen = true;

                // Se è un Warning o Error, e il contatore è maggiore di zero, diminuiscilo.
                if (log.LogLevel == LogLevel.Warning && UnreadWarningCount > 0)
                    UnreadWarningCount--;
                else if (log.LogLevel == LogLevel.Error && UnreadErrorCount > 0)
                    UnreadErrorCount--;
            }
        }
    }
}
