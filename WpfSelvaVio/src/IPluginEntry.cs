/*
 * Plugin contract: lists the interface names it offers, then builds one of them for a device by
 * name.
 */
using System.Collections.Generic;
using SeldeVo;
namespace Wpf_SelvaVio
{
    public interface IPluginEntry
    {
        List<string> GetInterfaceList();
        object GetInterfaceObject(string interfaceName, WDevice device);
    }
}
