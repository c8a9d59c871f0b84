namespace Wpf_SelvaVio.Intermodulation.Models
{
  /// <summary>
  /// One frequency band of the selected transmitter; files store it by Name.
  /// </summary>
  public class TxDeviceBand
  {
    public string Name { get; set; }

    public override string ToString()
    {
      return Name;
    }
  }
}
