using LogViewer.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace Wpf_SelvaVio.UC.Log.ViewModel
{

    /// <summary>
    /// Settings modified using Dialog <see cref="ExportLogsWindow"/>
    /// </summary>
    public class ExportLogSettings
    {
        /// <summary>
        /// The selected export mode
        /// </summary>
        public LogExportMode ExportMode { get; private set; }
        /// <summary>
        /// The selected start date (for export)
        /// </summary>
        public DateTime StartDate { get; private set; }
        /// <summary>
        /// The selected stop date (for export)
        /// </summary>
        public DateTime StopDate { get; private set; }
        /// <summary>
        /// The file where logs will be exported
        /// </summary>
        public string ExportFile { get; set; }

        /// <summary>
        /// ExportFile is not set here and stays null until assigned.
        /// </summary>
        public ExportLogSettings(LogExportMode mode, DateTime startDate, DateTime stopDate)
        {
            ExportMode = mode;
            StartDate = startDate;
            StopDate = stopDate;
        }

    }

    /// <summary>
    /// View Model for <see cref="ExportLogsWindow"/> 
    /// </summary>
    public class ExportLogsWindowsViewModel : ViewModelBase
    {
        private string _path;


        /// <summary>
        /// The selected export mode
        /// </summary>
        [Reactive]
        public LogExportMode ExportMode { get; set; }

        /// <summary>
        /// The current selected start date
        /// </summary>
        [Reactive]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The current selected stop date
        /// </summary>
        [Reactive]
        public DateTime StopDate { get; set; }


        /// <summary>
        /// how many log files exist for the current <see cref="LogExportMode"/>
        /// </summary>
        public string CurrentDayExportFiles { get; private set; }

        /// <summary>
        /// how many log files exist for the current <see cref="LogExportMode"/>
        /// </summary>
        public string AllExportFiles { get; private set; }

        /// <summary>
        /// how many log files exist for the current <see cref="LogExportMode"/>,  <see cref="StartDate"/>  and <see cref="StopDate"/>
        /// </summary>
        [Reactive]
        public string DateSelectionExportFiles { get; private set; }

        /// <summary>
        /// True if <see cref="dateSelectionGrid"/> is enabled 
        /// </summary>
        [Reactive]
        public bool IsDateSelectionEnabled { get; private set; }


        /// <summary>
        /// The number of exported files based on the current <see cref="LogExportMode"/>
        /// </summary>
        [Reactive]
        private int _exportingFilesCount { get; set; }


        /// <summary>
        /// True if _exportingFilesCount > 0
        /// </summary>
        [Reactive]
        public bool IsOkButtonEnabled { get; private set; }

        /// <summary>
        /// Starts in CurrentDay mode with both dates at the current time. The All and CurrentDay
        /// counts are computed once here and do not refresh while the dialog is open.
        /// </summary>
        public ExportLogsWindowsViewModel(string path)
        {
            ExportMode = LogExportMode.CurrentDay;
            StartDate = DateTime.Now;
            StopDate = DateTime.Now;
            // _path must be set before the counts below and before the subscriptions, since
            // WhenAnyValue emits the current values at once.
            _path = path;

            AllExportFiles = FormatExportFilesString(GetExportedFiles(LogExportMode.All, StartDate, StopDate));
            CurrentDayExportFiles = FormatExportFilesString(GetExportedFiles(LogExportMode.CurrentDay, StartDate, StopDate));

            //get exported files and subscribe to changes
            this.WhenAnyValue(x => x.ExportMode, x => x.StartDate, x => x.StopDate)
                .Subscribe(x =>
                {
                    // Rescans the folder on every mode or date change. Item1 is ExportMode, Item2 is
                    // StartDate and Item3 is StopDate.
                    var dateSelectionCount = GetExportedFiles(LogExportMode.DateSelection, x.Item2, x.Item3);
                    _exportingFilesCount = x.Item1 == LogExportMode.DateSelection ? dateSelectionCount : GetExportedFiles(x.Item1, x.Item2, x.Item3);
                    DateSelectionExportFiles = FormatExportFilesString(dateSelectionCount);
                });

            //enbale datepickera for DateSelection mode
            this.WhenAnyValue(x => x.ExportMode)
                .Subscribe(x =>
                {
                    IsDateSelectionEnabled = x == LogExportMode.DateSelection ? true : false;
                });

            //have exported files?
            this.WhenAnyValue(x => x._exportingFilesCount)
                .Subscribe(x =>
                {
                    // OK stays disabled while the count for the selected mode is 0.
                    IsOkButtonEnabled = x > 0 ? true : false;
                });
        }

        #region private

        /// <summary>
        /// prepend X logfiles counter
        /// </summary>
        /// <param name="value">number of logfiles</param>
        /// <returns></returns>
        private string FormatExportFilesString(int value)
        {
            // For example, 1 gives "Export 1 file", 0 gives "Export 0 files" and 3 gives "Export 3
            // files".
            var strFiles = string.Format("Export {0} file", value);
            if (value != 1)
            {
                strFiles += "s";
            }
            return strFiles;
        }

        /// <summary>
        /// Count the number of logfiles based on passed parameters 
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        private int GetExportedFiles(LogExportMode mode, DateTime start, DateTime stop)
        {
            // Only the top folder is searched. GetFiles throws when the folder does not exist, and
            // a three-letter pattern like "*.log" also matches longer extensions such as ".logx".
            IEnumerable<FileInfo> files = new DirectoryInfo(_path).GetFiles("*.log");
            switch (mode)
            {
                case LogExportMode.CurrentDay:
                    // A file counts if it was created or last written on today's local date.
                    files = files.Where(f => f.CreationTime.Date == DateTime.Now.Date || f.LastWriteTime.Date == DateTime.Now.Date);
                    break;
                case LogExportMode.DateSelection:
                    // Times of day are dropped. A file must be created on or after the start day
                    // and last written on or before the stop day. With start on the 3rd and stop
                    // on the 5th, a file created on the 4th and written on the 6th is excluded.
                    files = files.Where(f => f.CreationTime.Date >= start.Date && f.LastWriteTime.Date <= stop.Date);
                    break;
                // No filter is applied, so every matching file counts.
                case LogExportMode.All:
                    break;
            }
            return files.Count();
        }

        #endregion
    }
}
