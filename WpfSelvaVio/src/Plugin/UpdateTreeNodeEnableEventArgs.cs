/*
 * Extends the device settings list with one descriptor property, which callers set after
 * construction.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Interop;

namespace Wpf_SelvaVio.Plugin
{
    public class UpdateTreeNodeEnableEventArgs : DeviceSettingsList
    {
        public DeviceSettingsDescr DeviceSettingsDescr { get; set; }

        public UpdateTreeNodeEnableEventArgs()
        {

        }

    }
}
