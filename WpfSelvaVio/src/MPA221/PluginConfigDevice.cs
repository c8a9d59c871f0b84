/*
 * Exposes configuration file loading and saving for MPA221 devices to the plugin host by handing
 * out a ConfigFileCtrl and forwarding later calls to it. The host first gets a control from
 * GetLoadConfigControl or GetSaveConfigControl, which differ only in the boolean passed to the
 * control's constructor. The host then passes that same control back to the other methods. Each
 * forwarding method checks the control's runtime type name before casting, and returns false or
 * null for a null or different control. InitializeActivityComplete is how the host attaches to the
 * control's Done event.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using Wpf_SelvaVio.MPA221.ConfigFiles;
using Wpf_SelvaVio.Plugin;
using SeldeVo;

namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Holds no state; every result comes from the Device argument or from the control passed back
    /// in.
    /// </summary>
    class PluginConfigDevice:IPluginConfigDevice
    {
        public UserControl GetLoadConfigControl(WDevice Device)
        {
            if (Device == null) return null;
            // Only MPA221 devices get a control; the true argument is what distinguishes this load
            // variant from the save variant below.
            if (Device.DeviceModel == WDevice.Device.MPA221)
                return new ConfigFileCtrl(Device, true);

            return null;
        }
        public UserControl GetSaveConfigControl(WDevice Device)
        {
            if (Device == null) return null;
            if(Device.DeviceModel== WDevice.Device.MPA221)
                return new ConfigFileCtrl(Device, false);

            return null;
        }
        public bool ControlLoadingFile(UserControl Ctrl, string FilePath)
        {
            if (Ctrl == null) return false;
            // Matching is by simple type name, so a subclass of ConfigFileCtrl with a different
            // name is treated as unknown and yields false.
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
                return ((ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
            return false;
        }



        public bool StartConfigLoadAction(UserControl Ctrl, string FilePath)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Start(FilePath, true, false);
                return true;
            }
            return false;
        }
        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Start("", Normal, Clone);//Saving config File
                return true;
            }
            return false;
        }
        public bool InitializeActivityComplete(UserControl Ctrl, System.EventHandler ActivityDone)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Done += ActivityDone;
                return true;
            }
            return false;
        }

        public List<XElement> GetSaveConfigData(UserControl Ctrl)
        {
            if (Ctrl == null) return null;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                return null;
            }
            return null;
        }

        public bool IsLoadingConfigComplete(UserControl Ctrl)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
                return ((ConfigFileCtrl)Ctrl).IsConfigLoadComplete();
            return false;
        }

        public List<int> GetConfigOptions(UserControl Ctrl)
        {
            if (Ctrl == null) return null;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                return null;
            }
            return null;
        }

        public int? GetConfigSelectedOption(UserControl Ctrl)
        {
            if (Ctrl == null) return null;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                return null;
            }
            return null;
        }

        public bool SetConfigSelectedOption(UserControl Ctrl, int selectedoption)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                return false;
            }
            return false;
        }

        public bool InitializeConfigOptionChanged(UserControl Ctrl, System.EventHandler OpionChanged)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                return false;
            }
            return false;
        }
    }
}
