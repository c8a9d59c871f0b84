/*
 * Registers device discovery for the MPR30Eng model alone by passing a one-element model list to
 * the scan base.
 */
using Log;
using System.Collections.Generic;
using Norberio.Common;
using SeldeVo;
using SeldeVo.MPR30Eng;
using Norberio.Discovery;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;


namespace Wpf_SelvaVio.MPR30_ENG
{
    public class PluginScanDevice : PluginScanBase
    {
        #region Constructors

        public PluginScanDevice() : base(new List<WDevice.Device>() { WDevice.Device.MPR30Eng }) { }

        #endregion
    }
}
