
namespace Wpf_SelvaVio.Tools.Diagnostic.ViewModels
{
  /// <summary>Defines ping cadence for diagnostic ping tool.</summary>
  public enum PingMode
  {
    /// <summary>Performs a single ping immediately.</summary>
    Once,

    /// <summary>Repeatedly pings on each timer tick (driven by the view).</summary>
    Repeat
  }
}
