/*
 * Passes configuration-file load and save requests from the plugin host on to a ConfigFileCtrl.
 * Each forwarding call checks that the given UserControl's runtime type is named ConfigFileCtrl,
 * casts it and delegates to it, or else returns false or null. Both factory methods return null,
 * so any recognised control comes from the caller, and the option methods report no options.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using Wpf_SelvaVio.MAT244.ConfigFiles;

using SeldeVo;
using System;

namespace Wpf_SelvaVio.MAT244
{
    class PluginConfigDevice : IPluginConfigDevice
    {
        public UserControl GetLoadConfigControl(WDevice Device)
        {
            return null;
        }

        /// <summary>
        /// 获取保存配置文件控件对象。
        /// </summary>
        /// <param name="Device"></param>
        /// <returns></returns>
        public UserControl GetSaveConfigControl(WDevice Device)
        {
            return null;
        }

        public bool ControlLoadingFile(UserControl Ctrl, string FilePath)
        {
            // The check compares only the simple type name, so a null control or a subclass of
            // ConfigFileCtrl falls through to false.
            if (Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                return ((ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
            }

            return false;
        }

        /// <summary>
        /// The second and third arguments to Start are fixed at true and false, the same positions
        /// where the save action passes its Normal and Clone flags; true here only means the
        /// control matched.
        /// </summary>
        public bool StartConfigLoadAction(UserControl Ctrl, string FilePath)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Start(FilePath, true, false);
                return true;
            }
            return false;
        }

        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "ConfigFileCtrl")
            {
                ((ConfigFileCtrl)Ctrl).Start("", Normal, Clone);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each successful call adds ActivityDone to the control's Done event again, so registering
        /// one handler twice makes it fire twice.
        /// </summary>
        public bool InitializeActivityComplete(UserControl Ctrl, EventHandler ActivityDone)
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
            {
                return ((ConfigFileCtrl)Ctrl).GetSaveConfigData();
            }

            return null;
        }

        public bool IsLoadingConfigComplete(UserControl Ctrl)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl") return false;

            return ((ConfigFileCtrl)Ctrl).IsConfigLoadComplete();
        }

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

        public bool InitializeConfigOptionChanged(UserControl Ctrl, EventHandler OpionChanged)
        {
            return false;
        }
    }
}
