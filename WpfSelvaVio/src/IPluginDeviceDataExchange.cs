using System.Collections.Generic;
using SeldeVo;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Device lists a tool window asks the main window for, filtered by model.
    /// </summary>
    public interface IPluginDeviceDataExchange
    {
        List<WDevice> GetUpgradableDevices(List<WDevice.Device> ListModels);
        List<WDevice> GetConnectedDevices(List<WDevice.Device> ListModels);
    }
}
