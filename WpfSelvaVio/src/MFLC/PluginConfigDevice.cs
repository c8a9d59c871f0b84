/*
 * Adapts the host's configuration-plugin interface to a ConfigFileCtrl. Each method that takes a
 * control first checks that it is non-null and that its runtime type name is exactly
 * "ConfigFileCtrl", then casts and forwards the call. If the check fails, the method returns false
 * or null. Load and save both go through ConfigFileCtrl.Start, and completion comes back through
 * its Done event. The option-selection members report no options.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;
using Wpf_SelvaVio.MFLC.ConfigFiles;

namespace Wpf_SelvaVio.MFLC
{
    internal class PluginConfigDevice : IPluginConfigDevice
    {
        public UserControl GetLoadConfigControl(WDevice Device)
        {
            return null;
        }

        public UserControl GetSaveConfigControl(WDevice Device)
        {
            return null;
        }

        public bool ControlLoadingFile(UserControl Ctrl, string FilePath)
        {
            // The && chain short-circuits, so the cast runs only after the null and name checks
            // pass. The result is the control's own answer about the file.
            return Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl" && ((ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
        }

        public bool StartConfigLoadAction(UserControl Ctrl, string FilePath)
        {
            if(Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Start(FilePath, true, false);
                return true;
            }
            return false;
        }

        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone)
        {
            if(Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Start("", Normal, Clone);
                return true;
            }
            return false;
        }

        public bool InitializeActivityComplete(UserControl Ctrl, System.EventHandler ActivityDone)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Done += ActivityDone;
                return true;
            }
            return false;
        }

        public List<XElement> GetSaveConfigData(UserControl Ctrl)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
                return ((ConfigFileCtrl)Ctrl).GetSaveConfigData();
            return null;
        }

        public bool IsLoadingConfigComplete(UserControl Ctrl)
        {
            return Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl" && ((ConfigFileCtrl)Ctrl).IsConfigLoadComplete();
        }

        /// <summary>
        /// The option members report nothing: null for the list and the selection, and false for
        /// setting or subscribing.
        /// </summary>
        public List<int> GetConfigOptions(UserControl Ctrl)
        {
            return null;
        }

        public int? GetConfigSelectedOption(UserControl Ctrl)
        {
            return null;
        }

        public bool SetConfigSelectedOption(UserControl Ctrl, int selectedoption)
        {
            return false;
        }

        public bool InitializeConfigOptionChanged(UserControl Ctrl, System.EventHandler OpionChanged)
        {
            return false;
        }
    }
}
