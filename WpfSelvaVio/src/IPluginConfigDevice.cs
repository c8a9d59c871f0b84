using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Configuration files of a model: the class PluginConfigDevice of a model folder. Each device
    /// works through its own control, got from GetSaveConfigControl.
    /// </summary>
    public interface IPluginConfigDevice
    {
        UserControl GetSaveConfigControl(WDevice Device);
        bool ControlLoadingFile(UserControl Ctrl, string FilePath);
        bool StartConfigLoadAction(UserControl Ctrl, string FilePath);
        bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal, bool Clone);
        /// <summary>
        /// ActivityDone is raised with the control as sender when its activity ends.
        /// </summary>
        bool InitializeActivityComplete(UserControl Ctrl, EventHandler ActivityDone);
        List<XElement> GetSaveConfigData(UserControl Ctrl);
    }
}
