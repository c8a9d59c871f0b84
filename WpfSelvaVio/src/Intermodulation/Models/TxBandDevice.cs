namespace Wpf_SelvaVio.Intermodulation.Models
{
  /// <summary>
  /// A transmitter model offered for the TX band limits; files store it by Name.
  /// </summary>
  public class TxBandDevice
  {
    public string Name { get; set; }

    public override string ToString()
    {
      return Name;
    }
  }
}
