namespace Wpf_SelvaVio.Intermodulation.Models
{
  /// <summary>
  /// A frequency band in MHz.
  /// </summary>
  public class Range
  {
    public double Min { get; set; }
    public double Max { get; set; }
  }
}
