using Brarolio.Core.DataList;

using System;
using System.Collections.Generic;
using System.Xml.Linq;

using SeldeVo.Extensions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// Defines a logical Norberio MTP61 Device.
    /// </summary>
    public class MTP61 : ConnectionDevice, IServiceDevice, ICompositeChildDevice, IStoreSettingsOnShowDevice
    {
        /// <summary>
        /// These strings are the element names written to the stored XML. Changing one means XML
        /// written earlier no longer uses the same name.
        /// </summary>
        internal class XmlTags
        {
            internal const string NAME = "Name";
            internal const string GROUP = "Group";
            internal const string CHANNEL = "Channel";
            internal const string RF_POWER = "RfPower";
            internal const string MOD_BAND = "ModBand";
            internal const string COMPANDER = "Compander";
            internal const string LIMITER = "Limiter";
            internal const string MIC_MODE = "MicMode";
            internal const string MIC_GAIN = "MicGin";
            internal const string PTT_MODE = "PttMode";
            internal const string PH_INV = "PhInv";
            internal const string HP_FILTER = "Hpf";
            internal const string LED_STYLE = "LedStyle";
            internal const string LED_BRIGHTNESS = "LedBr";
            internal const string DPY_BRIGHTNESS = "DpyBr";
            internal const string DPY_LOW_TIMEOUT = "DpyLowTimeout";
            internal const string DPY_OFF_TIMEOUT = "DpyOffTimeout";
            internal const string DPY_DIR = "DpyDir";
            internal const string DPY_LOCK_TIMEOUT = "DpyLockTimeout";
            internal const string BT_ENABLE = "BtEnabled";
            internal const string BATTERY_SHOW_MODE = "BatteryShoMode";
        }

        /// <summary>
        /// Constructor class
        /// </summary>
        public MTP61()
      {
            // The browse handler is attached before InitMainProcessor runs and before the
            // processor joins ListChMemProc.
            _mainProc = new Proc(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;
            InitMainProcessor();
            ListChMemProc.Add(_mainProc);
            _family = WDevice.Family.SENNHEISER_IEM;
      }

        /// <summary>
        /// Childs can have multiple parents, so a list of parent PIDs can be declared
        /// </summary>
        public IReadOnlyCollection<ushort> ParentPid { get; private set; } = new List<ushort>()
        {
            0x100E  //mtp61
        };

        /// <summary>
        /// Unique ID of the child device.
        /// This name can be set via a PVS Brarolio script or forwarded using SwapLink.
        /// It is used by the PVS composite device to unique identify a device.
        /// </summary>
        public string CompositeChildDeviceID { get; set; }
        
        /// <summary>
        /// Reference to parent device
        /// A parent device will be set by a given manager
        /// </summary>
        public ICompositeParentDevice ParentDevice { get; set; }

        /// <summary>
        /// Gets/sets the LOGICAL port the device is connected to
        /// The port has to be unique within the PVS
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// Gets the port index based on the PVS layout.
        /// </summary>
        public int PortIndex => PortNumber - (ParentDevice?.FirstPortNumber ?? 0);

        internal void SendRawMessage(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            // The message goes straight to the communication manager at the given priority.
            _devConnMgr.CommMgr.SendMsg(msg, priority);
        }

        /// <summary>
        /// Boolean that will be set true if the target device supports the service commands delivered by this software.
        /// </summary>
        public bool IsServiceSupportedByTargetDevice { get; internal set; }

        /// <summary>
        /// A service device shall have a list of available service tests
        /// </summary>
        public List<ServiceTest> AvailableTests { get; private set; } = new List<ServiceTest>();

        #region ** IStoreSettingsOnShowDevice

        /// <summary>
        /// Store the current parameter values in an XML format
        /// </summary>
        public void StoreOnShow(XElement root)
        {
            // MainProcessor must be a Proc. Otherwise "as" yields null and the next line throws
            // NullReferenceException.
            var mp = MainProcessor as Proc;
            // The name is stored as text and every other value as an integer from GetInt. The
            // elements are appended in this fixed order under the given root.
            root.Add(new XElement(XmlTags.NAME, mp.Parameters[DataId.UserBasic.NAME].GetStringValue()));
            root.Add(new XElement(XmlTags.GROUP, mp.Parameters[DataId.UserBasic.GROUP].GetInt()));
            root.Add(new XElement(XmlTags.CHANNEL, mp.Parameters[DataId.UserBasic.CHANNEL].GetInt()));
            root.Add(new XElement(XmlTags.RF_POWER, mp.Parameters[DataId.UserBasic.RF_POWER].GetInt()));
            root.Add(new XElement(XmlTags.MOD_BAND, mp.Parameters[DataId.UserBasic.MOD_BAND].GetInt()));
            root.Add(new XElement(XmlTags.COMPANDER, mp.Parameters[DataId.UserBasic.COMPANDER].GetInt()));
            root.Add(new XElement(XmlTags.LIMITER, mp.Parameters[DataId.UserBasic.LIMITER].GetInt()));
            root.Add(new XElement(XmlTags.MIC_MODE, mp.Parameters[DataId.UserBasic.MIC_MODE].GetInt()));
            root.Add(new XElement(XmlTags.MIC_GAIN, mp.Parameters[DataId.UserBasic.MIC_GAIN].GetInt()));
            root.Add(new XElement(XmlTags.PTT_MODE, mp.Parameters[DataId.UserBasic.PTT_MODE].GetInt()));
            root.Add(new XElement(XmlTags.PH_INV, mp.Parameters[DataId.UserBasic.PH_INV].GetInt()));
            root.Add(new XElement(XmlTags.HP_FILTER, mp.Parameters[DataId.UserBasic.HP_FILTER].GetInt()));
            root.Add(new XElement(XmlTags.LED_STYLE, mp.Parameters[DataId.UserBasic.LED_STYLE].GetInt()));
            root.Add(new XElement(XmlTags.LED_BRIGHTNESS, mp.Parameters[DataId.UserBasic.LED_BRIGHTNESS].GetInt()));
            root.Add(new XElement(XmlTags.DPY_BRIGHTNESS, mp.Parameters[DataId.UserBasic.DPY_BRIGHTNESS].GetInt()));
            root.Add(new XElement(XmlTags.DPY_LOW_TIMEOUT, mp.Parameters[DataId.UserBasic.DPY_LOW_TIMEOUT].GetInt()));
            root.Add(new XElement(XmlTags.DPY_OFF_TIMEOUT, mp.Parameters[DataId.UserBasic.DPY_OFF_TIMEOUT].GetInt()));
            root.Add(new XElement(XmlTags.DPY_DIR, mp.Parameters[DataId.UserBasic.DPY_DIR].GetInt()));
            root.Add(new XElement(XmlTags.DPY_LOCK_TIMEOUT, mp.Parameters[DataId.UserBasic.DPY_LOCK_TIMEOUT].GetInt()));
            root.Add(new XElement(XmlTags.BT_ENABLE, mp.Parameters[DataId.UserBasic.BT_ENABLE].GetInt()));
            root.Add(new XElement(XmlTags.BATTERY_SHOW_MODE, mp.Parameters[DataId.UserBasic.BATTERY_SHOW_MODE].GetInt()));
        }

        /// <summary>
        /// Reload device settings from XML, which has been previously stored
        /// </summary>
        public void ReloadSettingsFromStore(XElement root)
        {
            var mp = MainProcessor as Proc;
            // Only hands the XML to the processor; any applying of the values happens inside Proc.
            mp.ShowSettings = root;
        }
        #endregion
    }
}
