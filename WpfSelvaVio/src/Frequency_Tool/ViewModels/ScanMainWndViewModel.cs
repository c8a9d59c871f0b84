using System.IO;
using ReactiveUI;

namespace Wpf_SelvaVio.Frequency_Tool.ViewModels
{
    /// <summary>
    /// State of the scan window that its bindings show: the scan file loaded beside the live scan.
    /// </summary>
    public class ScanMainWndViewModel : ReactiveObject
    {
        private bool _isScanFileLoaded;
        public bool IsScanFileLoaded
        {
            get => _isScanFileLoaded;
            private set => this.RaiseAndSetIfChanged(ref _isScanFileLoaded, value);
        }

        private bool _isScanFileDataExpanded;
        public bool IsScanFileDataExpanded
        {
            get => _isScanFileDataExpanded;
            set => this.RaiseAndSetIfChanged(ref _isScanFileDataExpanded, value);
        }

        private string _scanFileName;
        public string ScanFileName
        {
            get => _scanFileName;
            private set => this.RaiseAndSetIfChanged(ref _scanFileName, value);
        }

        private string _scanFileFullPathName;
        public string ScanFileFullPathName
        {
            get => _scanFileFullPathName;
            private set => this.RaiseAndSetIfChanged(ref _scanFileFullPathName, value);
        }

        /// <summary>
        /// Records the scan file shown with the live data; null when the file data is cleared. A
        /// newly loaded file shows its data expanded.
        /// </summary>
        public void SetLoadedScanFile(string fullPathName)
        {
            ScanFileFullPathName = fullPathName;
            ScanFileName = fullPathName == null ? null : Path.GetFileName(fullPathName);
            IsScanFileLoaded = fullPathName != null;
            IsScanFileDataExpanded = fullPathName != null;
        }
    }
}
