/*
 * Adapts the configuration-file plugin interface to MRK920 and MRK920LifeDouble devices. It
 * creates ConfigFileCtrl controls and forwards later calls to them. The caller gets a load or save
 * control from the first two methods and passes it back to the others, which hook its Done event,
 * start the action and read its state or save data. Each forwarding method accepts only a control
 * whose runtime type name is exactly ConfigFileCtrl, so a derived class is rejected, and otherwise
 * answers null or false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.MRK9x0;
using System.Net.Sockets;
using System.Windows.Documents;
using MahApps.Metro.Controls.Dialogs;
using System.ServiceModel;
using Wpf_SelvaVio.Data;
using SeldeVo.MRK920;
using System.Xml.Linq;
using System.Net.Http;
using Wpf_SelvaVio.MRK920.ConfigFiles;
using static SeldeVo.WDevice;
using SeldeVo;

namespace Wpf_SelvaVio.MRK920
{
    internal class PluginConfigDevice : IPluginConfigDevice
    {
        /******************** General Task ********************/
        #region General Task

        /// <summary>
        /// Carica la control per la gestione del caricamento di un file di configurazione
        /// </summary>
        /// <param name="Device">Device da configurare</param>
        /// <returns> Restituisce lo UserControl da inserire nell'interfaccia del management</returns>
        public UserControl GetLoadConfigControl(WDevice Device)
        {
            // A null Device passes this check and is handed to ConfigFileCtrl as it is. Only a
            // non-null device of another model gets null.
            if (Device != null && !(Device.DeviceModel == SeldeVo.WDevice.Device.MRK920 || Device.DeviceModel == SeldeVo.WDevice.Device.MRK920LifeDouble))
                return null;
            return new ConfigFileCtrl(Device, true);
        }

        public UserControl GetSaveConfigControl(WDevice Device)
        {
            // Unlike the load variant, this method also refuses a null Device.
            if (Device == null || (Device.DeviceModel != SeldeVo.WDevice.Device.MRK920 && Device.DeviceModel != SeldeVo.WDevice.Device.MRK920LifeDouble))
                return null;
            return new ConfigFileCtrl(Device, false);
        }

        public bool ControlLoadingFile(UserControl Ctrl, string FilePath)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;
            return ((ConfigFileCtrl)Ctrl).ControlLoadingFile(FilePath);
        }

        public bool InitializeActivityComplete(UserControl Ctrl, EventHandler ActivityDone)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;
            ((ConfigFileCtrl)Ctrl).Done += ActivityDone;
            return true;
        }

        public  bool StartConfigLoadAction(UserControl Ctrl,string FilePath)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;
            ((ConfigFileCtrl)Ctrl).Start(FilePath,true,false);
            return true;
        }

        public bool StartConfigSaveAction(UserControl Ctrl, string FilePath, bool Normal,bool Clone)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;
            ((ConfigFileCtrl)Ctrl).Start("", Normal,Clone);
            return true;
        }

        public List<XElement> GetSaveConfigData(UserControl Ctrl)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl")
                return null;
            return ((ConfigFileCtrl)Ctrl).GetSaveConfigData();
        }

        public bool IsLoadingConfigComplete(UserControl Ctrl)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "ConfigFileCtrl")
                return false;
            return ((ConfigFileCtrl)Ctrl).IsConfigLoadComplete();
        }
        #endregion

        /******************** Special Task ********************/
        #region Special Task

        public List<int> GetConfigOptions(UserControl Ctrl)
        {
            // This method answers null, and the three methods below answer null or false without
            // looking at the control, so the caller sees that no selectable configuration options
            // are offered.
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
        #endregion
    }
}
