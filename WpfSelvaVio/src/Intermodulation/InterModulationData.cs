/*
 * Holds the reactive settings and criteria of a frequency coordination. The constructor fills the
 * choice lists from the enums and fixed values, then selects the first item of each list. Setting
 * SelectedProtectionLevel copies that level's preset criteria into the criterion properties, or
 * the custom ones when ForLevel has no preset. The exclusion threshold is stored only in dBuV and
 * converted on the way in and out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Settings and criteria of a frequency coordination: the screen's data (registered in Splat)
    /// and the data read from a coordination file. The exclusion threshold is kept in dBuV.
    /// </summary>
    public class InterModulationData : ReactiveObject, IInterModulationData
    {
        /// <summary>
        /// 0 dBm on 50 ohm is 107 dBuV.
        /// </summary>
        internal const double DBM_TO_DBUV = 107.0;

        /// <summary>
        /// Example: 20 dBuV gives -87 dBm, and -90 dBm gives 17 dBuV.
        /// </summary>
        public static double dBuV2dBm(double dBuV) { return dBuV - DBM_TO_DBUV; }
        public static double dBm2dBuV(double dBm) { return dBm + DBM_TO_DBUV; }

        /// <summary>
        /// Every profile not listed here, including any added later to the enum, is shown as
        /// "None".
        /// </summary>
        public static string GetDeviceProfileName(DeviceConstraint profile)
        {
            switch (profile)
            {
                case DeviceConstraint.STANDARD: return "Standard";
                case DeviceConstraint.MCR54_32MHz: return "MCR54 (32 MHz)";
                default: return "None";
            }
        }

        /// <summary>
        /// Stored as dBuV as it stands, without conversion.
        /// </summary>
        private double _exclusionThreshold = (double)DefValuesRanges.SQUELCH;

        /// <summary>
        /// The field initializers have already created the collections when this body runs.
        /// CustomProtectionLevelData must exist before SelectedProtectionLevel is set, because that
        /// setter may read it when the first level has no preset.
        /// </summary>
        public InterModulationData()
        {
            CoordinationHeader = new CoordinationHeaderData();
            CustomProtectionLevelData = new ProtectionLevelData();
            // None is left out of the choices, so it can never be selected here.
            foreach (ProtectionLevel level in Enum.GetValues(typeof(ProtectionLevel)))
                if (level != ProtectionLevel.None)
                    ProtectionLevelItems.Add(new ProtectionLevelItem(level, level.ToString()));
            foreach (Modulation modulation in Enum.GetValues(typeof(Modulation)))
                if (modulation != Modulation.NONE)
                    ChannelModulationItems.Add(new ModulationItem(modulation, modulation.ToString()));
            // Profiles are listed in ascending enum value, each under the display name from
            // GetDeviceProfileName.
            foreach (DeviceConstraint profile in Enum.GetValues(typeof(DeviceConstraint)).Cast<DeviceConstraint>().OrderBy(p => p))
                DeviceProfileItems.Add(GetDeviceProfileName(profile));
            foreach (ScanYAxis axis in Enum.GetValues(typeof(ScanYAxis)))
                ScanYAxisItems.Add(axis.ToString());
            foreach (FreqLayout layout in Enum.GetValues(typeof(FreqLayout)))
                FrequencyLayoutItems.Add(layout.ToString());
            foreach (DigitalTvIntergap intergap in Enum.GetValues(typeof(DigitalTvIntergap)))
                DigitalTvIntergapItems.Add(intergap.ToString());
            // Six fixed steps, smallest first. The smallest becomes the default selection below.
            foreach (double step in new[] { 0.0125, 0.025, 0.05, 0.1, 0.125, 0.25 })
                FrequencyStepItems.Add(new FrequencyStepItem(step));
            DeviceTypeItems.Add(new DeviceTypeItem(Models.TxType.Mic, "Mic"));
            DeviceTypeItems.Add(new DeviceTypeItem(Models.TxType.Iem, "Iem"));
            // Only regions for which ChTvMgr returns data become choices.
            foreach (Region region in Enum.GetValues(typeof(Region)))
            {
                ChTvRegion chTvRegion = ChTvMgr.GetRegionById(region);
                if (chTvRegion != null)
                    AvailableRegions.Add(new RegionViewModel(chTvRegion));
            }

            // FirstOrDefault gives null on an empty list, and ApplyProtectionLevel then does
            // nothing. This assignment also loads the first level's criteria.
            SelectedProtectionLevel = ProtectionLevelItems.FirstOrDefault();
            ChannelModulation = ChannelModulationItems.FirstOrDefault();
            FrequencyStepSelection = FrequencyStepItems.FirstOrDefault();
            SelectedDeviceType = DeviceTypeItems.FirstOrDefault();
            ViewMinFreq = (double)DefValuesRanges.SCAN_MIN_FREQ_DEFAULT_MHZ;
            ViewMaxFreq = (double)DefValuesRanges.SCAN_MAX_FREQ_DEFAULT_MHZ;
            // The chart opens on the whole default view range.
            ChartStartFrequency = ViewMinFreq;
            ChartStopFrequency = ViewMaxFreq;
            ScanCurveColor = Colors.Yellow;
        }

        [Reactive] public CoordinationHeaderData CoordinationHeader { get; set; }
        [Reactive] public double ViewMinFreq { get; set; }
        [Reactive] public double ViewMaxFreq { get; set; }
        [Reactive] public double ChartStartFrequency { get; set; }
        [Reactive] public double ChartStopFrequency { get; set; }

        /// <summary>
        /// In dBuV, whatever ScanYAxis shows.
        /// </summary>
        public double ExclusionThreshold
        {
            // Read-only, so every change goes through SetExclusionThreshold and states its unit.
            get { return _exclusionThreshold; }
        }

        public double GetExclusionThreshold_dBuV() { return _exclusionThreshold; }
        public double GetExclusionThreshold_dBm() { return dBuV2dBm(_exclusionThreshold); }

        public void SetExclusionThreshold(double value, ScanYAxis mode)
        {
            // Example: -80 in dBm mode stores 27 dBuV. In any other mode the value is stored
            // unchanged.
            _exclusionThreshold = mode == ScanYAxis.dBm ? dBm2dBuV(value) : value;
            // Raised by hand, because this property has no [Reactive] setter to raise it.
            this.RaisePropertyChanged(nameof(ExclusionThreshold));
        }

        [Reactive] public double OtherCarrier { get; set; }
        [Reactive] public double AvoidCarrier { get; set; }
        [Reactive] public double InterMod2Tx { get; set; }
        [Reactive] public double InterMod3Tx { get; set; }
        [Reactive] public double ForbiddenArea { get; set; }
        [Reactive] public double InterGapBandWidth { get; set; }

        public ProtectionLevelItem SelectedProtectionLevel
        {
            get { return _selectedProtectionLevel; }
            set
            {
                // ApplyProtectionLevel runs even when the same item is set again. Reselecting a
                // level therefore reloads its values and overwrites any edits made since.
                this.RaiseAndSetIfChanged(ref _selectedProtectionLevel, value);
                ApplyProtectionLevel(value);
                // Bound views re-read the editable flag, because it depends on the new selection.
                this.RaisePropertyChanged(nameof(AreProtectionParametersEditable));
            }
        }
        private ProtectionLevelItem _selectedProtectionLevel;

        public ObservableCollection<ProtectionLevelItem> ProtectionLevelItems { get; } = new ObservableCollection<ProtectionLevelItem>();
        public ObservableCollection<string> DeviceProfileItems { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> ScanYAxisItems { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> FrequencyLayoutItems { get; } = new ObservableCollection<string>();
        public List<string> DigitalTvIntergapItems { get; } = new List<string>();

        [Reactive] public ModulationItem ChannelModulation { get; set; }
        public ObservableCollection<ModulationItem> ChannelModulationItems { get; } = new ObservableCollection<ModulationItem>();

        /// <summary>
        /// The criteria in use follow the selected protection level: a preset's values, or the
        /// custom ones.
        /// </summary>
        private void ApplyProtectionLevel(ProtectionLevelItem item)
        {
            if (item == null)
                return;
            // A null result means the level has no preset, and the custom data is used instead.
            ProtectionLevelData data = ProtectionLevelData.ForLevel(item.Level);
            if (data == null)
            {
                data = CustomProtectionLevelData;
                // Only the custom path sets the forbidden area and TV intergap width. A preset
                // leaves both as they were.
                ForbiddenArea = data.ForbiddenArea;
                InterGapBandWidth = data.TvIntergapBw;
            }
            OtherCarrier = data.ChannelsSpacing;
            InterMod2Tx = data.Tx2Intermodulation;
            InterMod3Tx = data.Tx3Intermodulation;
            AvoidCarrier = data.AvoidCarrier;
        }

        /// <summary>
        /// Only the custom protection level lets the user edit the criteria.
        /// </summary>
        public bool AreProtectionParametersEditable
        {
            // False while no level is selected.
            get { return SelectedProtectionLevel != null && SelectedProtectionLevel.Level == ProtectionLevel.Custom; }
        }

        [Reactive] public int DesiredSolutions { get; set; }
        [Reactive] public int RequiredNoneProfileSolutions { get; set; }
        [Reactive] public ScanItemViewModel SelectedScanChartItem { get; set; }
        public ObservableCollection<ScanItemViewModel> ScanChartItems { get; } = new ObservableCollection<ScanItemViewModel>();
        [Reactive] public int NumberOfMcr54 { get; set; }
        [Reactive] public int SpareSolutions { get; set; }
        [Reactive] public DeviceConstraint DeviceConstraint { get; set; }
        [Reactive] public bool IsDeviceConstraintEnabled { get; set; }
        [Reactive] public bool ShowTvChannels { get; set; }
        [Reactive] public bool ShowSolutionFrequency { get; set; }
        [Reactive] public FreqLayout FrequencyLayout { get; set; }
        [Reactive] public bool IsFrequencyLayoutEnabled { get; set; }
        [Reactive] public DigitalTvIntergap DigitalTvIntergap { get; set; }
        [Reactive] public FrequencyStepItem FrequencyStepSelection { get; set; }
        /// <summary>
        /// Created once in the constructor and kept for the object's life.
        /// ResetCustomFrequencyCriteria writes it and ApplyProtectionLevel reads it.
        /// </summary>
        public ProtectionLevelData CustomProtectionLevelData { get; private set; }

        public List<FrequencyStepItem> FrequencyStepItems { get; } = new List<FrequencyStepItem>();
        public List<DeviceTypeItem> DeviceTypeItems { get; } = new List<DeviceTypeItem>();
        [Reactive] public DeviceTypeItem SelectedDeviceType { get; set; }
        [Reactive] public Color ScanCurveColor { get; set; }
        [Reactive] public Region SelectedRegion { get; set; }
        public List<RegionViewModel> AvailableRegions { get; } = new List<RegionViewModel>();
        [Reactive] public ScanYAxis ScanYAxis { get; set; }

        /// <summary>
        /// Custom criteria start again from the ones now in use.
        /// </summary>
        public void ResetCustomFrequencyCriteria()
        {
            // Copies every criterion in use, preset or not, into the custom data. A later switch
            // to a level without a preset then starts from these values.
            CustomProtectionLevelData.ChannelsSpacing = OtherCarrier;
            CustomProtectionLevelData.Tx2Intermodulation = InterMod2Tx;
            CustomProtectionLevelData.Tx3Intermodulation = InterMod3Tx;
            CustomProtectionLevelData.AvoidCarrier = AvoidCarrier;
            CustomProtectionLevelData.ForbiddenArea = ForbiddenArea;
            CustomProtectionLevelData.TvIntergapBw = InterGapBandWidth;
        }

        public ObservableCollection<Models.TxBandDevice> TxBandDevices { get; } = new ObservableCollection<Models.TxBandDevice>();
        [Reactive] public Models.TxBandDevice SelectedTxDevice { get; set; }
        public ObservableCollection<Models.TxDeviceBand> TxDeviceBands { get; } = new ObservableCollection<Models.TxDeviceBand>();
        [Reactive] public Models.TxDeviceBand SelectedTxDeviceBand { get; set; }
    }
}
