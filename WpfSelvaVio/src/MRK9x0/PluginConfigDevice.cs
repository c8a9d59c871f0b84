/*
 * Builds ConfigFileCtrl panels for MRK9x0 modules and drives them to save and load configuration
 * files. GetSaveConfigControl must be called first: it creates the control and records the
 * control's module in a weak table keyed by the control. StartConfigLoadAction later reads that
 * entry to reinitialize the control for a file. The other methods only check that the control is a
 * ConfigFileCtrl and forward the call, or return false or null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Xml.Linq;

using SeldeVo;
using Wpf_SelvaVio.MRK9x0.ConfigFiles;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Configuration files of the MRK950/MRK960 receiver modules, through ConfigFileCtrl.
    /// </summary>
    class PluginConfigDevice : IPluginConfigDevice
    {
        /// <summary>
        /// The module of each control, for a control that is to load a file instead.
        /// </summary>
        private readonly ConditionalWeakTable<UserControl, SeldeVo.MRK9x0.MRK9x0> _devices = new ConditionalWeakTable<UserControl, SeldeVo.MRK9x0.MRK9x0>();

        public UserControl GetSaveConfigControl(WDevice Device)
        {
            if (!(Device is SeldeVo.MRK9x0.MRK9x0))
                return null;
            ConfigFileCtrl ctrl = new ConfigFileCtrl(Device, false);
            // The weak table does not keep the control alive, so an entry goes away with its
            // control. Each call builds a new control, so Add never meets a duplicate key.
            _devices.Add(ctrl, (SeldeVo.MRK9x0.MRK9x0)Device);
            return ctrl;
        }

        public bool StartConfigLoadAction(UserControl Ctrl, string FilePath)
        {
            // A ConfigFileCtrl that GetSaveConfigControl did not create has no entry, so loading
            // returns false for it.
            if (!(Ctrl is ConfigFileCtrl) || !_devices.TryGetValue(Ctrl, out SeldeVo.MRK9x0.MRK9x0 device))
                return false;
            ((ConfigFileCtrl)Ctrl).Init(device, true, FilePath);
            ((ConfigFileCtrl)Ctrl).Start(FilePath, true, false);
            return true;
        }

        public bool ControlLoadingFile(UserControl Ctrl, string FilePath)
        {
            return Ctrl is ConfigFileCtrl && ((ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
        }

        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone)
        {
            // FilePath is not passed on here, and Start gets an empty path instead.
            if (!(Ctrl is ConfigFileCtrl))
                return false;
            ((ConfigFileCtrl)Ctrl).Start("", Normal, Clone);
            return true;
        }

        public bool InitializeActivityComplete(UserControl Ctrl, EventHandler ActivityDone)
        {
            if (!(Ctrl is ConfigFileCtrl))
                return false;
            ((ConfigFileCtrl)Ctrl).Done += ActivityDone;
            return true;
        }

        public List<XElement> GetSaveConfigData(UserControl Ctrl)
        {
            return (Ctrl as ConfigFileCtrl)?.GetSaveConfigData();
        }
    }
}
