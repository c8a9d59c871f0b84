/*
 * Declares a one-method contract for saving settings.
 */
using Serilog;
using SeldeVo;
using Norberio.Remote;

namespace Wpf_SelvaVio.Plugin
{
  public interface ISettingsSaver
  {
    void SaveSettings();
  }
}
