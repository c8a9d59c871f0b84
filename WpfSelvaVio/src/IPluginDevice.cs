/*
 * Declares the contract a device plug-in fulfils. GetInterfaceObject is the one member that builds
 * a UserControl from a WDevice, and most other members take such a control as their handle.
 * GetDevice and GetDeviceModel map the control back to its device. The plug-in also handles
 * selection, connection, XML save and load, context menus, property dictionaries and live event
 * hooks.
 */
using Wpf_SelvaVio;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Controls;

using System.Windows;
using Norberio.Remote;
using SeldeVo;

namespace Wpf_SelvaVio
{
  public interface IPluginDevice
  {
    SeldeVo.Version GetMinFwVersion(WDevice.Device Model);
    /// <summary>
    /// When model is left out, it defaults to WDevice.Device.None.
    /// </summary>
    UserControl GetInterfaceObject(WDevice device, WDevice.Device model = WDevice.Device.None);
    WDevice.Device GetDeviceModel(UserControl Ctrl);
    bool SetSelected(UserControl Ctrl, bool Selected);
    bool SetEnableModifyParam(UserControl Ctrl, bool EnModifyParam);
    bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser);
    bool Disconnect(UserControl Ctrl, bool FromUser);
    bool SetStateConnection(UserControl Ctrl, Int32 State); // Used for hot connection
    bool InitializeLiveEventHandler(UserControl Ctrl, TxRxLiveEventHandler ShowHandler, TxRxLiveEventHandler HideHandler);
    
    bool WriteToXml(UserControl Ctrl, XElement Device);
    bool ReadFromXml(UserControl Ctrl, XElement Device);

    WDevice GetDevice(UserControl Ctrl);
    /// <summary>
    /// Pairs with GetCtrlFromID: one maps a control inside IterfaceCtrl to an id, the other maps an
    /// id back to a control.
    /// </summary>
    Int32 GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl);
    UserControl GetCtrlFromID(UserControl IterfaceCtrl, Int32 CtrlID);
    Int32 GetChannelsNumber(UserControl IterfaceCtrl);
    ContextMenu GetContextMenu(UserControl IterfaceCtrl);
    Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl);
  }
}
