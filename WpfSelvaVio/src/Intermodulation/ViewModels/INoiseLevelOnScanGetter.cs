namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public interface INoiseLevelOnScanGetter
  {
    /// <summary>
    /// Gets the noise level on scan.
    /// Returns null if not found
    /// </summary>
    double? GetNoiseLevelOnFrequency(double freqMhz);
  }
}
