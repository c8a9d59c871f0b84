using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    public static partial class PluginMgr
    {
        private const string MAIN_LIST_CONTROL = "MainList";

        /// <summary>
        /// The devices of the main window whose port is open.
        /// </summary>
        public static List<WDevice> GetConnectedDevices()
        {
            MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
            lock (mainwin.DeviceMap)
            {
                return mainwin.DeviceMap.Keys.Where(x => WDevice.GetIConnection(x)?.IsPortOpened == true).ToList();
            }
        }

        /// <summary>
        /// The control of a device in the main window's device list; null when it has none.
        /// </summary>
        public static UserControl GetConnectionControl(WDevice device)
        {
            MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
            lock (mainwin.DeviceMap)
            {
                if (mainwin.DeviceMap.TryGetValue(device, out Dictionary<string, List<UserControl>> controls) &&
                    controls.TryGetValue(MAIN_LIST_CONTROL, out List<UserControl> list) && list.Count > 0)
                    return list[0];
                return null;
            }
        }

        /// <summary>
        /// The models of the connected devices that can run a walk test.
        /// </summary>
        public static List<WDevice.Device> GetWalkTestDevices()
        {
            return GetConnectedDevices().Where(x => x.MainProcessor is IWalkTestDevice).Select(x => x.DeviceModel).Distinct().ToList();
        }
    }
}
