/*
 * Adapts the plugin configuration interface to ConfigFileCtrl. GetSaveConfigControl creates a
 * control for a device, and the other methods check the control's type and pass the call on to it.
 * A control that is not a ConfigFileCtrl makes them return false or null without acting.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;
using Wpf_SelvaVio.MTK.ConfigFiles;

namespace Wpf_SelvaVio.MTK
{
    /// <summary>
    /// Configuration files of the MTK952 / MTK952_PLUS / MTK982: each unit works through its own
    /// ConfigFileCtrl. A null or foreign control gives false or null.
    /// </summary>
    internal class PluginConfigDevice : IPluginConfigDevice
    {
        public UserControl GetSaveConfigControl(WDevice Device)
        {
            // The type check comes first because the ConfigFileCtrl constructor casts the device
            // to MTK952 and would throw for any other device.
            if (!(Device is SeldeVo.MTK952.MTK952))
                return null;
            // Load is false, so a Start on this control requests a SaveConfig activity.
            return new ConfigFileCtrl(Device, false);
        }

        public bool ControlLoadingFile(UserControl Ctrl, string FilePath)
        {
            return Ctrl is ConfigFileCtrl && ((ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
        }

        public bool StartConfigLoadAction(UserControl Ctrl, string FilePath)
        {
            if (!(Ctrl is ConfigFileCtrl))
                return false;
            ((ConfigFileCtrl)Ctrl).StartLoad(FilePath);
            return true;
        }

        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone)
        {
            if (!(Ctrl is ConfigFileCtrl))
                return false;
            ((ConfigFileCtrl)Ctrl).Start("", Normal, Clone);
            return true;
        }

        public bool InitializeActivityComplete(UserControl Ctrl, System.EventHandler ActivityDone)
        {
            if (!(Ctrl is ConfigFileCtrl))
                return false;
            ((ConfigFileCtrl)Ctrl).Done += ActivityDone;
            // Handlers add up, so passing the same handler twice subscribes it twice.
            return true;
        }

        public List<XElement> GetSaveConfigData(UserControl Ctrl)
        {
            return Ctrl is ConfigFileCtrl ? ((ConfigFileCtrl)Ctrl).GetSaveConfigData() : null;
        }
    }
}
