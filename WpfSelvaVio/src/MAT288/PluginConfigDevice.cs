/*
 * Forwards load, save, completion and saved-data calls for device configuration to a
 * caller-supplied ConfigFiles.ConfigFileCtrl. Each forwarding method first rejects a null control
 * or one whose runtime type name is not ConfigFileCtrl, returning false or null instead of
 * throwing. The control-getter methods return null, and the option methods offer no options.
 * Subscribing through InitializeActivityComplete before calling a Start method means the handler
 * is already attached when Done is raised.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Linq;
using SeldeVo;
using Wpf_SelvaVio.MAT288;

namespace Wpf_SelvaVio.MAT288
{
    internal class PluginConfigDevice : IPluginConfigDevice
    {
        /// <summary>
        /// Both control getters return null, so the control passed to the other methods has to be
        /// obtained some other way.
        /// </summary>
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
            if (Ctrl == null)
                return false;

            // The match is by simple type name only, so the cast below relies on any class named
            // ConfigFileCtrl being ConfigFiles.ConfigFileCtrl.
            if (Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;

            return ((ConfigFiles.ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
        }

        public bool StartConfigLoadAction(UserControl Ctrl, string FilePath)
        {
            if (Ctrl == null)
                return false;

            if (Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;

            ((ConfigFiles.ConfigFileCtrl)Ctrl).Start(FilePath, true, false);
            // True means Start was called, not that loading finished; IsLoadingConfigComplete
            // reports that.
            return true;
        }

        /// <summary>
        /// FilePath is not used: Start always receives an empty string, while Normal and Clone are
        /// passed through unchanged.
        /// </summary>
        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone)
        {
            if (Ctrl == null)
                return false;

            if (Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;

            ((ConfigFiles.ConfigFileCtrl)Ctrl).Start("", Normal, Clone);
            return true;
        }

        public bool InitializeActivityComplete(UserControl Ctrl, EventHandler ActivityDone)
        {
            if (Ctrl == null)
                return false;

            if (Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;

            ((ConfigFiles.ConfigFileCtrl)Ctrl).Done += ActivityDone;
            return true;
        }

        public List<XElement> GetSaveConfigData(UserControl Ctrl)
        {
            if (Ctrl == null)
                return null;

            if (Ctrl.GetType().Name != "ConfigFileCtrl")
                return null;

            return ((ConfigFiles.ConfigFileCtrl)Ctrl).GetSaveConfigData();

        }

        public bool IsLoadingConfigComplete(UserControl Ctrl)
        {
            if (Ctrl == null)
                return false;

            if (Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;

            return ((ConfigFiles.ConfigFileCtrl)Ctrl).IsConfigLoadComplete();
        }

        /// <summary>
        /// No options are offered: the option list and the selected option are null, and setting or
        /// subscribing reports false.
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

        public bool InitializeConfigOptionChanged(UserControl Ctrl, EventHandler OpionChanged)
        {
            return false;
        }

    }
}
