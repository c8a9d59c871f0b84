/*
 * Holds what an attached device registered in the Ember+ tree: its root node and its elements,
 * looked up by channel number and then by name.
 */
using System.Collections.Generic;
using EmberPlusProviderClassLib;
using EmberPlusProviderClassLib.Model;
using EmberPlusProviderClassLib.Model.Matrix;
using EmberPlusProviderClassLib.Model.Parameters;

namespace Norberio.EmberPlusServer
{
    public class DeviceSubscriptionData
    {
        #region Properties
        public EmberPlusProviderClassLib.Model.Node Root { get; set; }
        public Dictionary<int, Dictionary<string, Element>> Children;
        #endregion
    }
}
