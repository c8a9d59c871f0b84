/*
 * Plugin entry for the MRK9x0 device: it advertises three interface names but builds an object
 * only for IConnection, and any other name returns null.
 */
using SeldeVo;
using System.Collections.Generic;

namespace Wpf_SelvaVio.MRK9x0
{

    class PluginEntry : IPluginEntry
    {
        
        public List<string> GetInterfaceList()
        {
            List<string> iList = new List<string>();
            iList.Add("IConnection");
            iList.Add("IScan");

            iList.Add("IConfig");

            return iList;
        }

        public object GetInterfaceObject(string interfaceName, WDevice device)
        {
            switch(interfaceName)
            {
                case "IConnection":
                    // Casts the device, so a device of another type throws here.
                    return new MRK9x0_ConnListCtrl((SeldeVo.MRK9x0.MRK9x0)device);

            }
            return null;
        }
    }

}
