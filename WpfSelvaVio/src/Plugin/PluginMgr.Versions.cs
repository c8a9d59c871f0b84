using System.Collections.Generic;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Firmware hints of the device information window, and the models the status log can record.
    /// </summary>
    public static partial class PluginMgr
    {
        /// <summary>
        /// The models whose device class implements IStatusLoggerDevice (SeldeVo.MCR54.MCR54,
        /// SeldeVo.MRK980.MRK980).
        /// </summary>
        public static List<WDevice.Device> GetStatusLoggerDevices()
        {
            return new List<WDevice.Device> { WDevice.Device.MCR54, WDevice.Device.MRK980 };
        }

        /// <summary>
        /// Lowest bootloader version; like the firmware, this version of the program holds no
        /// per-model minimum.
        /// </summary>
        public static string GetMinimumBootloaderVersion(WDevice.Device model)
        {
            return LOWEST_FW_VERSION;
        }

        /// <summary>
        /// A device without a bootloader version is never asked to update it.
        /// </summary>
        public static bool IsBootloaderUpdateRequired(WDevice.Device model, Version bootloaderVersion)
        {
            return bootloaderVersion != null && bootloaderVersion < Version.CreateFromString(GetMinimumBootloaderVersion(model), true);
        }

        public static bool IsDeviceFwUpdateSuggested(WDevice.Device model, Version fwVersion)
        {
            return fwVersion != null && fwVersion < Version.CreateFromString(GetMinimumFwVersion(model));
        }

        /// <summary>
        /// This version of the program holds no newest supported firmware per model, so no device
        /// firmware is known to need a newer program.
        /// </summary>
        public static bool IsManagerUpdateSuggested(WDevice.Device model, Version fwVersion)
        {
            return false;
        }
    }
}
