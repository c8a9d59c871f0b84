using Common.Extension;
using Email.Services;
using Serilog;
using Norberio.Core.Ethernet;
using SeldeVo;
using SeldeVo.DataTypes;
using SeldeVo.Discovery;
using SeldeVo.Protocol;
using SeldeVo.Settings;
using Norberio.Remote;

namespace Wpf_SelvaVio.Plugin
{
  public interface ISettingsSaver
  {
    void SaveSettings();
  }
}
