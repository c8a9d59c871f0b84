/*
 * Declares the state an intermodulation coordination view works from. It covers view and chart
 * frequency ranges, protection level, modulation and device profile choices with their item lists,
 * scan items, and solution counts. It also covers the region, Tx devices and bands, and the
 * exclusion threshold in dBuV or dBm.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
  public interface IInterModulationData
  {
    CoordinationHeaderData CoordinationHeader { get; set; }

    /// <summary>
    /// Gets or sets the min FREQUENCY IN THE Y AXIS is presented in Mhz
    /// </summary>
    double ViewMinFreq { get; set; }

    /// <summary>
    /// Gets or sets the max FREQUENCY IN THE Y AXIS is presented in Mhz
    /// </summary>
    double ViewMaxFreq { get; set; }

    /// <summary>
    /// Gets the exclusion threshold.
    /// </summary>
    double ExclusionThreshold { get; }

    /// <summary>
    /// Chart start and stop are separate members from ViewMinFreq and ViewMaxFreq, and each pair
    /// can be set on its own.
    /// </summary>
    double ChartStartFrequency { get; set; }
    double ChartStopFrequency { get; set; }

    double OtherCarrier { get; set; }
    double AvoidCarrier { get; set; }
    double InterMod2Tx { get; set; }
    double InterMod3Tx { get; set; }
    double ForbiddenArea { get; set; }
    double InterGapBandWidth { get; set; }

    /// <summary>
    /// The selection is expected to be one of ProtectionLevelItems.
    /// </summary>
    ProtectionLevelItem SelectedProtectionLevel { get; set; }
    ObservableCollection<ProtectionLevelItem> ProtectionLevelItems { get; }
    ObservableCollection<string> DeviceProfileItems { get; }

    ObservableCollection<string> ScanYAxisItems { get;  }
    ObservableCollection<string> FrequencyLayoutItems { get;  }
    List<string> DigitalTvIntergapItems { get;  }

    /// <summary>
    /// The selection is expected to be one of ChannelModulationItems.
    /// </summary>
    ModulationItem ChannelModulation { get; set; }
    ObservableCollection<ModulationItem> ChannelModulationItems { get; }

    bool AreProtectionParametersEditable { get; }

    int DesiredSolutions { get; set; }
    int RequiredNoneProfileSolutions { get; set; }

    // Scan selection
    ScanItemViewModel SelectedScanChartItem { get; set; }
    /// <summary>
    /// Pairs with SelectedScanChartItem; the collection itself has only a getter, so callers change
    /// its contents, not the instance.
    /// </summary>
    ObservableCollection<ScanItemViewModel> ScanChartItems { get; }

    int NumberOfMcr54 { get; set; }
    int SpareSolutions { get; set; }
    /// <summary>
    /// Has a separate enabled flag in IsDeviceConstraintEnabled, which can be set on its own.
    /// </summary>
    DeviceConstraint DeviceConstraint { get; set; }
    bool IsDeviceConstraintEnabled { get; set; }
    bool ShowTvChannels { get; set; }
    bool ShowSolutionFrequency { get; set; }
    /// <summary>
    /// Also has a separate enabled flag, IsFrequencyLayoutEnabled.
    /// </summary>
    FreqLayout FrequencyLayout { get; set; }
    bool IsFrequencyLayoutEnabled { get; set; }
    DigitalTvIntergap DigitalTvIntergap { get; set; }
    FrequencyStepItem FrequencyStepSelection { get; set; }
    ProtectionLevelData CustomProtectionLevelData { get; }

    List<FrequencyStepItem> FrequencyStepItems { get; }
    List<DeviceTypeItem> DeviceTypeItems { get; }
    DeviceTypeItem SelectedDeviceType { get; set; }
    Color ScanCurveColor { get; set; }
    Region SelectedRegion { get; set; }
    List<ViewModels.RegionViewModel> AvailableRegions { get; }
    ScanYAxis ScanYAxis { get; set; }
    /// <summary>
    /// Two getters for the same threshold, one per ScanYAxis unit, so callers pick the unit they
    /// need.
    /// </summary>
    double GetExclusionThreshold_dBuV();
    double GetExclusionThreshold_dBm();
    void ResetCustomFrequencyCriteria();
    /// <summary>
    /// TxBandDevices and TxDeviceBands each pair with a selected item that can be set.
    /// </summary>
    ObservableCollection<Models.TxBandDevice> TxBandDevices { get; }
    Models.TxBandDevice SelectedTxDevice { get; set; }
    ObservableCollection<Models.TxDeviceBand> TxDeviceBands { get; }
    Models.TxDeviceBand SelectedTxDeviceBand { get; set; }

    /// <summary>
    /// ExclusionThreshold has only a getter, so this is how the threshold gets changed; mode gives
    /// the unit that value is in.
    /// </summary>
    void SetExclusionThreshold(double value, ScanYAxis mode);
  }
}
