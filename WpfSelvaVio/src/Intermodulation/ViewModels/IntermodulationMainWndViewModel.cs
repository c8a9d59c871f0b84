using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;
using ReactiveUI.Fody.Helpers;
using Splat;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    /// <summary>
    /// View model of IntermodulationMainWnd: the coordination data, the loaded scan, the exclusion
    /// ranges, the calculated solutions and the devices they are assigned to.
    /// </summary>
    public class IntermodulationMainWndViewModel : ViewModelBase
    {
        public IInterModulationData Data { get; private set; }

        /// <summary>
        /// Set by the window, which owns the chart surfaces.
        /// </summary>
        public SciChartManager ChartManager { get; set; }
        public SolutionRangeManager SolutionRangeManager { get; private set; }
        public ObservableCollection<FrequencyViewModel> ImposedFrequencies { get; } = new ObservableCollection<FrequencyViewModel>();
        public ObservableCollection<FrequencyViewModel> AvoidedFrequencies { get; } = new ObservableCollection<FrequencyViewModel>();
        public ObservableCollection<DeviceControllerViewModel> Devices { get; } = new ObservableCollection<DeviceControllerViewModel>();
        public ObservableCollection<SolutionCalculationViewModel> Calculations { get; } = new ObservableCollection<SolutionCalculationViewModel>();

        [Reactive] public bool IsScanValid { get; set; }
        [Reactive] public string ScanName { get; set; }
        [Reactive] public double WorkingRangeMinimum { get; set; }
        [Reactive] public double WorkingRangeMaximum { get; set; }
        [Reactive] public double ScanMinimumFrequency { get; set; }
        [Reactive] public double ScanMaximumFrequency { get; set; }

        /// <summary>
        /// Calculation step in MHz.
        /// </summary>
        public double FrequencyStep
        {
            get { return Data.FrequencyStepSelection?.Value ?? 0.025; }
        }

        public List<RangeFreq> NoScanRanges
        {
            get { return SolutionRangeManager.NoScanRanges.Items.ToList(); }
        }

        public IntermodulationMainWndViewModel()
        {
            Data = Locator.Current.GetService<IInterModulationData>();
            SolutionRangeManager = new SolutionRangeManager(this);
        }

        /// <summary>
        /// Frequencies (Hz) of a solutions text file: the first number of each line; lines without
        /// one are skipped.
        /// </summary>
        public static List<int> ImportTxtFormat(string fname)
        {
            var values = new List<int>();
            foreach (string line in File.ReadAllLines(fname))
            {
                string field = line.Split(new[] { ';', ',', '\t', ' ' }, System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (int.TryParse(field, out int value))
                    values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Writes solutions (Hz) as the frequencies window imports them: Norberio, a text file of
        /// one frequency in Hz a line; WorkBench, a custom group file (custom_groups/frequencies,
        /// one channel a frequency in kHz).
        /// </summary>
        public static void ExportTxtFormat(string fname, TxtExportFormat format, IEnumerable<int> frequenciesHz)
        {
            if (format == TxtExportFormat.WorkBench)
            {
                var xfrequencies = new System.Xml.Linq.XElement("frequencies",
                    frequenciesHz.Select(f => new System.Xml.Linq.XElement("channel", new System.Xml.Linq.XAttribute("frequency", (int)DataConverter.FreqHzToKHz(f)))));
                new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("custom_groups", xfrequencies)).Save(fname);
            }
            else
            {
                File.WriteAllLines(fname, frequenciesHz.Select(f => f.ToString()));
            }
        }

        public void LoadCoordinationScanData(XyDataSeries<double, double> scanData, string scanName)
        {
            ScanName = scanName;
            ChartManager?.LoadData(scanData);
            IsScanValid = scanData != null && scanData.Count > 0;
        }

        public void SelectNoFileScanChartItem(bool isValid)
        {
            Data.SelectedScanChartItem = Data.ScanChartItems.FirstOrDefault(x => x.Type == ScanItemType.None);
            IsScanValid = isValid;
        }

        /// <summary>
        /// The range is one of the merged AvoidRanges, so the chart redraws those.
        /// </summary>
        public void AddExclusionRangeToGraph(RangeFreq range, bool isUserRange)
        {
            ChartManager?.UpdateAvoidRangesView(SolutionRangeManager.AvoidRanges);
        }

        public void RemoveMe(DeviceControllerViewModel device)
        {
            Devices.Remove(device);
            device.Dispose();
        }

        /// <summary>
        /// With removeSolutionsFromChart the calculation's solutions leave the chart too.
        /// </summary>
        public void RemoveMe(SolutionCalculationViewModel calculation, bool removeSolutionsFromChart)
        {
            Calculations.Remove(calculation);
            if (removeSolutionsFromChart)
                ChartManager?.RemoveSolutionsFromGraph(calculation.Solutions.ToList());
        }

        private IEnumerable<SolutionViewModel> SelectedSolutions
        {
            get { return Calculations.SelectMany(x => x.Solutions).Where(x => x.IsSelected); }
        }

        /// <summary>
        /// Copies the selected solutions (kHz, one a line) to the clipboard.
        /// </summary>
        public void CopyRequired()
        {
            System.Windows.Clipboard.SetText(string.Join(System.Environment.NewLine,
                SelectedSolutions.Select(x => DataConverter.FreqHzToKHz(x.Solution.Frequency, 3))));
        }

        public void ClearSelectedRequired()
        {
            foreach (var solution in SelectedSolutions.ToList())
                solution.IsSelected = false;
        }

        /// <summary>
        /// Removes the selected solutions that are not locked.
        /// </summary>
        public void DeleteSelectedRequired()
        {
            foreach (var calculation in Calculations)
            {
                var removed = calculation.Solutions.Where(x => x.IsSelected && !x.Solution.IsLocked).ToList();
                foreach (var solution in removed)
                    calculation.Solutions.Remove(solution);
                ChartManager?.RemoveSolutionsFromGraph(removed);
            }
        }

        /// <summary>
        /// Hands the solutions to the devices in list order (each device takes as many as it has
        /// channels); the MCR54 profile gives each device the next `count` solutions, one group.
        /// </summary>
        public void AutomaticAssignFrequencies(DeviceConstraint profile, List<SolutionViewModel> solutions, int count)
        {
            var frequencies = solutions.Select(x => System.Tuple.Create(x.Solution.Frequency, (Brush)x.Background, x.Solution.Name)).ToList();
            int index = 0;
            foreach (var device in Devices.Where(x => x.IsActive))
            {
                if (profile == DeviceConstraint.MCR54_32MHz)
                {
                    int start = 0;
                    device.AssignFrequencies(frequencies.Skip(index++ * count).Take(count).ToList(), ref start);
                }
                else
                {
                    device.AssignFrequencies(frequencies, ref index);
                }
            }
        }
    }
}
