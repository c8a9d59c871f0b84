using System.Collections.Generic;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Base of a model folder's PluginScanDevice: the models the frequency scan window may scan
    /// with it.
    /// </summary>
    public abstract class PluginScanBase
    {
        private readonly List<WDevice.Device> _models;

        protected PluginScanBase(List<WDevice.Device> models)
        {
            _models = models;
        }

        public List<WDevice.Device> GetDeviceModels()
        {
            return _models;
        }
    }
}
