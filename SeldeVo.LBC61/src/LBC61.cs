/*
 * Models an LBC61 unit as a device whose single main processor, Proc, speaks NETv21. Proc loads a
 * data list description from an embedded XML resource and registers the user-domain parameters by
 * ID. It then decodes each incoming response by group and command into Status, Errors, Events,
 * AutoStatus or the data list. Some decoded values trigger more requests, such as error and event
 * reads or a full re-read. Show settings make a round trip: LBC61.StoreOnShow saves the device
 * name as XML, ReloadSettingsFromStore hands that XML to Proc, and Proc writes the name back and
 * saves all parameters once the next browse completes. Firmware updates go through
 * Netv21FwUpgrader, which sees bootloader replies only while it is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarolio.Core.DataList;
using Norberio.Common.Exceptions;
using Protocol = Norberio.Protocol;
using Physical = Norberio.Physical;
using Transport = Norberio.Transport;
using Common = Norberio.Common;
using Tibbo = Norberio.Tibbo;

namespace SeldeVo.LBC61
{
    /// <summary>
    /// Device-level side of the LBC61: answers questions about the connection (network interface
    /// editing, first port number, whether firmware can be updated) and forwards show-settings
    /// storage to its Proc.
    /// </summary>
    public class LBC61: ConnectionDevice, INetIfSupported, ICompositeParentDevice, IStoreSettingsOnShowDevice
    {
        /// <summary>
        /// Number of charger slots; Status creates one SlotStatus per slot and reads the per-slot
        /// payload blocks this many times.
        /// </summary>
        public const int SLOT_NUM = 4;
        /// <summary>
        /// Port number that FirstPortNumber returns over a USB connection.
        /// </summary>
        private const int HUB_PORT_FIRST = 1;   

        
        public LBC61(): base()
        {
            this._mainProc = new Proc(this);
            this._mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

            // The Proc and its BrowseCompleted subscription are set up before the base
            // initialisation step, and the family is assigned last.
            base.InitMainProcessor();
            
            this._family = Family.LBC61;
        }

        #region INetIfSupported

        /// <summary>
        /// Each read builds a new TibboMgr that allows editing only DHCP and the subnet mask, and
        /// marks a reboot as required after changes.
        /// </summary>
        public INetIfDevice GetNetIfDevice
        {
            get
            {
                return new Tibbo.TibboMgr
                {
                    EditableParmeters = Tibbo.EditableParmeters.Dhcp | Tibbo.EditableParmeters.SubnetMask,
                    IsRebootRequired = true
                };
            }
        }

        #endregion

        #region ICompositeDevice

        public string CompositeParentDeviceID { get; set; } = null;
    
        public List<ICompositeChildDevice> Children { get; private set; } = new List<ICompositeChildDevice>();

        #endregion

        /// <summary>
        /// Gives 0 without connection data or for a logical port other than USB or Ethernet. USB
        /// gives HUB_PORT_FIRST (1). Ethernet gives the connection's IP port plus one, so an IpPort
        /// of 2101 yields 2102.
        /// </summary>
        public int FirstPortNumber
        {
            get
            {
                if (base.ConnectionData == null)
                {
                    return 0;
                }
                switch (base.ConnectionData.LogicalPort)
                {

                    case Physical.ConnectionData.LogicPort.SiUSB:
                        {
                            return HUB_PORT_FIRST;
                        }

                    case Physical.ConnectionData.LogicPort.Ethernet:
                        {
                            if (base.ConnectionData != null && base.ConnectionData.LogicalPort == Physical.ConnectionData.LogicPort.Ethernet)
                            {
                                return base.ConnectionData.Eth.IpPort + 1;
                            }
                            return 2102; // default port for UDP
                        }
                }

                return 0;
            }
        }

        #region IStoreSettingsOnShowDevice

        /// <summary>
        /// XML element names used both when storing show settings and when Proc restores them.
        /// </summary>
        internal class XmlTags
        {
            internal const string NAME = "Name";
        }

        /// <summary>
        /// Appends a Name element holding the current string value of the NAME parameter, read from
        /// the main processor's Parameters table.
        /// </summary>
        public void StoreOnShow(XElement root)
        {
            Proc proc = _mainProc as Proc;
            root.Add(new XElement(XmlTags.NAME, proc.Parameters[(uint)(DataId.UserBasic.UserId.NAME)].GetStringValue()));
        }

        /// <summary>
        /// Nothing is sent at this point: the XML is only parked on the Proc, and
        /// Proc_BrowseCompleted applies it after the next browse completes.
        /// </summary>
        public void ReloadSettingsFromStore(XElement root)
        {
            (_mainProc as Proc).ShowSettings = root;      
        }

        #endregion

        /// <summary>
        /// Sends a prebuilt message straight through the connection's CommMgr at the given
        /// priority, without going through Proc's command sender.
        /// </summary>
        internal void SendRawMessage(Protocol.Msg msg, Physical.CommMgr.TxPriorityLevel priority)
        {
            _devConnMgr.CommMgr.SendMsg(msg, priority);
        }
        
        /// <summary>
        /// Returns true when there is no connection data yet or the link is USB. Any other logical
        /// port sets FwCantUpdateMessage and returns false, so the message is refreshed only on
        /// that path.
        /// </summary>
        public override bool FwCanBeUpdated
        {
            get
            {
                if ( _devConnMgr.ConnectionData != null)
                {
                    if (_devConnMgr.ConnectionData.LogicalPort == Physical.ConnectionData.LogicPort.SiUSB)
                    {
                        return true;
                    }
                    else
                    {
                        FwCantUpdateMessage = "Supported only through USB connection.";
                        return false;
                    }
                }
                return true;
             }
        }
    }

    /// <summary>
    /// Main processor of the LBC61: owns the decoded device state and the data list, decodes NETv21
    /// responses, issues commands through a NetV21CmdSender, and hosts firmware update, alarm
    /// lookup and show-settings restore.
    /// </summary>
    public class Proc: Processor, IFwUpdateDevice, ILiveControl, IDataListSupported, IAlarmGetter
    {
        /// <summary>
        /// Created in the constructor; bootloader replies, positive or negative, reach it only
        /// while its Running flag is set.
        /// </summary>
        private Netv21FwUpgrader _upgrader;

        /// <summary>
        /// Overwritten in place by each System_Status or System_Status_Ext response.
        /// </summary>
        public Status Status;

        #region DataList

        public Brarolio.Core.DataList.DataList DataList{ get; private set; }

        /// <summary>
        /// Kept in step with the NAME parameter by UserBasicParameter_PropertyChanged rather than
        /// being decoded directly.
        /// </summary>
        public Name Name { get; private set; }

        /// <summary>
        /// Keyed by the uint cast of a DataId.UserBasic.UserId value; it is filled only from the
        /// user domain of the loaded data list.
        /// </summary>
        public Parameters Parameters { get; internal set; }

        public AutoStatus AutoStatus { get; private set; }

        public Errors Errors { get; private set; }

        public Events Events { get; private set; }

        #endregion
        /// <summary>
        /// Show settings waiting to be written back; RestoreSettingsFromShow clears this in its
        /// finally block, so one stored XML is applied at most once.
        /// </summary>
        internal XElement ShowSettings { get; set; }

        /// <summary>
        /// Parameters are the user domain entries of the embedded data list, keyed by ID; the NAME
        /// entry is mirrored into Name.
        /// </summary>
        public Proc(WDevice device)
            : base(device, Physical.ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.LBC61)
        {
            // Parameters must exist before the loop below fills it, and LoadDataList must run
            // before the user domain is looked up.
            this.Status = new Status(_endianness);
            this.Name = new Name(12);
            this.AutoStatus = new AutoStatus(_endianness);
            this.Errors = new Errors();
            this.Events = new Events();
            this.Parameters = new Parameters();
            this.LoadDataList();
            // If the embedded resource was missing or failed to load, the user domain can be
            // absent; Parameters then stays empty and no change handlers are attached.
            if (this.DataList.Domains.ContainsKey(DataId.UserBasic.DOMAIN_ID))
            {
                foreach (Parameter parameter in this.DataList.Domains[DataId.UserBasic.DOMAIN_ID].Parameters.Values)
                {
                    this.Parameters[(uint)parameter.ID] = parameter;
                    parameter.PropertyChanged += UserBasicParameter_PropertyChanged;
                }
            }
            _upgrader = new Netv21FwUpgrader(this);
            // Hooking BrowseCompleted here lets any pending show settings be restored after every
            // completed browse.
            this.BrowseCompleted += Proc_BrowseCompleted;
        }

        #region ProcessorBase

        /// <summary>
        /// Positive responses are offered first to DecodeRxMsg and then to the base processor. If
        /// neither claims the message, it is reported as UNHANDLED_CMD; if one does and raiseEvt is
        /// still set, OnDataChanged fires for its group and command. Negative responses are routed
        /// for error reporting only and always make the method return false.
        /// </summary>
        public override bool HandleRxMsg(Protocol.Msg mgs)
        {
            Boolean res = false;
            Boolean raiseEvt = true;

            Protocol.NETv21Msg msg = mgs as Protocol.NETv21Msg;

            if (Protocol.NetMsg.IsPositiveResponse(msg.ResponseCode))
            {
                try
                {
                    res = this.DecodeRxMsg(msg, out raiseEvt);
                    if (!res)
                    {
                        res = base.HandleRxMsg(msg);
                    }
                    if (!res)
                    {
                        base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else if (raiseEvt)
                    {
                        base.OnDataChanged((Protocol.NETv21Msg.Group)msg.Header.Group, (Protocol.NETv21Msg.Command)msg.Header.Command);
                    }
                }
                catch (MsgPayloadSizeException ex1)
                {
                    Common.Log.TraceException(ex1, WDevice.GetCommercialName(_device.DeviceModel));
                    base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.WRONG_PAYLOAD_SIZE, ex1);
                }
                catch (Exception ex2)
                {
                    Common.Log.TraceException(ex2, WDevice.GetCommercialName(_device.DeviceModel));
                    base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.RAISED_EX, ex2);
                }
            }
            else
            {                
                // Negative responses: failed bootloader exec, erase or write replies go to the
                // upgrader while it runs, so it can react to the failure; every other case becomes
                // an UNHANDLED_CMD error.
                switch ((Protocol.NETv21Msg.Group)msg.Header.Group)
                {
                    // TX
                    case Protocol.NETv21Msg.Group.Bootloader:
                    {
                        switch ((Protocol.NETv21Msg.Command)msg.Header.Command)
                        {
                            case Protocol.NETv21Msg.Command.Bootloader_Exec:
                            case Protocol.NETv21Msg.Command.Bootloader_Erase:
                            case Protocol.NETv21Msg.Command.Bootloader_Write:
                            {
                                if (_upgrader.Running)
                                {
                                    _upgrader.RxMsg(msg);
                                }
                                break;
                            }
                            default:
                            {
                                base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                            }
                        }
                        break;
                    }

                    case Protocol.NETv21Msg.Group.DataList:
                    {
                        if ((Protocol.NETv21Msg.Command)msg.Header.Command == Protocol.NETv21Msg.Command.DataList_Data)
                        {
                            Exception ex = null;
                            // At least four payload bytes are needed before the parameter is
                            // looked up; when it resolves, the error carries its domain, group and
                            // name so the failing parameter can be identified.
                            if (msg.PayloadSize >= 4)
                            {
                                Brarolio.Core.DataList.Parameter parameter = this.DataList.GetParameterFromPayload(msg.Payload, 0);
                                if (parameter != null)
                                {
                                    ex = new Exception("Parameter: "+ parameter.DomainName + "." + parameter.GroupName + "." + parameter.Name);
                                }
                            }
                            base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.UNHANDLED_CMD, ex);
                        }
                        else
                        {
                            base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.UNHANDLED_CMD, null);
                        }

                        break;
                    }

                    default:
                    {
                        base.OnErrorResponse(msg, Protocol.NETv21Msg.ParseError.UNHANDLED_CMD, null);
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns false for any group or command it does not own so HandleRxMsg can fall back to
        /// the base processor. A DataList-group message with no DataList loaded still counts as
        /// handled, without being decoded.
        /// </summary>
        private bool DecodeRxMsg(Protocol.NETv21Msg msg, out Boolean raiseEvt)
        {
            Boolean res = true;
            raiseEvt = true;

            switch ((Protocol.NETv21Msg.Group)msg.Header.Group)
            {
                case Protocol.NETv21Msg.Group.System:
                {
                    switch ((Protocol.NETv21Msg.Command)msg.Header.Command)
                    {
                        case Protocol.NETv21Msg.Command.System_Status_Ext:  // periodic status response
                        case Protocol.NETv21Msg.Command.System_Status:  // on demand status response
                        {
                            // After parsing, the pending flags decide follow-up reads: a flag byte
                            // of 0x03 in the status payload makes this send both ReadErrors and
                            // ReadEvents.
                            this.Status.SetFromPayload(msg.Payload, 0);
                            if (this.Status.ErrorsPending)
                            {
                                this.SendCmd_ReadErrors();
                            }
                            if (this.Status.EventsPending)
                            {
                                this.SendCmd_ReadEvents();
                            }
                            break;
                        }

                        case Protocol.NETv21Msg.Command.System_AppVer:  // responses
                        {
                            // The version is decoded first, then the data list marks which
                            // parameters this firmware supports. AreEthSettingsSupported is read
                            // afterwards from the MAC_AD parameter's support flag, so this order
                            // must be kept.
                            _verMain = new Version(false, msg.Payload, 0, WDevice.Device.LBC6Sys, true, Version.GetFormatFromSize(msg.PayloadSize, 1));
                            this.DataList.VerifyParameterSupport(this.IsVersionSupported);
                            this.AreEthSettingsSupported = this.Parameters[(uint)DataId.UserBasic.UserId.MAC_AD].IsSupportedByTarget;
                            break;
                        }

                        case Protocol.NETv21Msg.Command.System_Error:
                        {
                            // Error payloads are ignored while the bootloader is running, as
                            // reported by the node's Who data, and when the payload is empty.
                            if (!_node.Who.IsBLRunning && msg.PayloadSize >= 1)
                            {
                                this.Errors.SetFromPayload(msg.Payload, 0);
                            }
                            break;
                        }

                        case Protocol.NETv21Msg.Command.System_Event:
                        {
                            if (msg.PayloadSize >= 1)
                            {
                                this.Events.SetFromPayload(msg.Payload, 0);
                                // A PAR_MODIFIED event means parameters changed on the device, so
                                // status and all supported parameters are read again through
                                // BrowseMain.
                                if (this.Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                {
                                    this.BrowseMain();
                                }
                            }
                            break;
                        }

                        default:
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                }

                case Protocol.NETv21Msg.Group.DataList:
                {
                    if(this.DataList != null)
                    {
                        switch ((Protocol.NETv21Msg.Command)msg.Header.Command)
                        {
                            case Protocol.NETv21Msg.Command.DataList_Ver:
                            {           
                                this.DataList.Ver_SetFromPayload(msg.Payload, 0);
                                break;
                            }

                            case Protocol.NETv21Msg.Command.DataList_Data:
                            {
                                this.DataList.Data_SetFromPayload(msg.Payload, 0);
                                break;
                            }

                            default:
                            {
                                res = false;
                                break;
                            }
                        }
                    }
                    break;
                }

                case Protocol.NETv21Msg.Group.Control:
                {
                    switch ((Protocol.NETv21Msg.Command)msg.Header.Command)
                    {
                        // A save acknowledgement changes no state but still counts as handled, so
                        // HandleRxMsg raises OnDataChanged for it.
                        case Protocol.NETv21Msg.Command.Control_Save:
                        {
                             break;
                        }

                        case Protocol.NETv21Msg.Command.Control_Autostatus:
                        {
                            this.AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;
                        }

                        default:
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                }

                case Protocol.NETv21Msg.Group.Bootloader:
                { 
                    switch ((Protocol.NETv21Msg.Command)msg.Header.Command)
                    {
                        // RX
                        case Protocol.NETv21Msg.Command.Bootloader_Exec:
                        case Protocol.NETv21Msg.Command.Bootloader_Erase:
                        case Protocol.NETv21Msg.Command.Bootloader_Write:
                        {
                            // Positive bootloader replies are consumed only while an update runs;
                            // otherwise they are left unhandled here so the base processor can try
                            // them.
                            if (_upgrader.Running)
                            {
                                _upgrader.RxMsg(msg);
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                        default:
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                }

                default:
                {
                    res = false;
                    break;
                }
            }

            return res;
        }
        #endregion

        /// <summary>
        /// Only a change to the NAME parameter is mirrored into Name; other parameters' changes are
        /// ignored.
        /// </summary>
        private void UserBasicParameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Parameter parameter = sender as Parameter;
            if(parameter != null && parameter.ID == (int)DataId.UserBasic.UserId.NAME)
            {
                this.Name.Value = parameter.GetStringValue();
            }
        }

        #region Proc    

        /// <summary>
        /// Open is sent before the base browse step. The mode then decides what to read: Basic
        /// sends Open again, Level0 reads status and every supported parameter, and Level1 and
        /// Update read only the name. ReadWho is queued last for every mode.
        /// </summary>
        protected override void ExecBrowse()
        {
            this.SendCmd_Open(this._browseData.Password, "");

            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Basic:
                {
                    this.SendCmd_Open(this._browseData.Password, "");
                    break;
                }

                case WDevice.BrowsingMode.Level0 :
                {
                    this.BrowseMain();
                    break;
                }

                case WDevice.BrowsingMode.Level1:
                case WDevice.BrowsingMode.Update:
                {
                    this.SendCmd_DataListReadData(this.Parameters[(uint)(DataId.UserBasic.UserId.NAME)]);
                    break;
                }
            }
            this.SendCmd_ReadWho();
        }

        /// <summary>
        /// Reads status first, then every parameter the target reports as supported, sending them
        /// directly through _sender; unsupported parameters are skipped.
        /// </summary>
        private void BrowseMain()
        {
            this.SendCmd_ReadStatus();
            foreach (Parameter parameter in this.Parameters.Values)
            {
                if (parameter.IsSupportedByTarget)
                {
                    this._sender.SendCmd_DataListReadData(parameter);
                }
            }
        }

        /// <summary>
        /// DataList is always assigned, so it exists even when the resource is missing, in which
        /// case nothing is loaded. A load exception is logged and swallowed, keeping whatever the
        /// list holds at that point.
        /// </summary>
        private void LoadDataList()
        {
            var assembly = this.GetType().Assembly;

            this.DataList = new Brarolio.Core.DataList.DataList(null);

            var resourceName = "SeldeVo.LBC61.DL.22d.xml";
            var file = assembly.GetManifestResourceStream(resourceName);
            try
            {
                if (file != null)
                {
                    this.DataList.LoadFromXml(file);
                }
            }
            catch (Exception ex)
            {
                Common.Log.TraceException(ex, "");
            }
        }
            
        /// <summary>
        /// These wrappers cast _sender to NetV21CmdSender, the type the Sender setter installs; the
        /// status reads go out at High priority.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadStatusExt(Physical.CommMgr.TxPriorityLevel.High);
        }
        public void SendCmd_ReadStatus()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadStatus(Physical.CommMgr.TxPriorityLevel.High);
        }
        public void SendCmd_ReadErrors()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadErrors();
        }
        public void SendCmd_ReadEvents()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadEvents();
        }
        public void SendCmd_ReadConfig()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// Enabling needs a non-zero period in milliseconds, so enabled with ms 0 throws
        /// InvalidParamException; disabling passes any ms through unchanged.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }
            else
            {
                ((NetV21CmdSender)this._sender).SendCmd_WriteAutoStatus(enabled, ms);
            }
        }

        public void SendCmd_SaveAllParam()
        {
            ((NetV21CmdSender)this._sender).SendCmd_SaveAllParams();
        }

        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            ((NetV21CmdSender)this._sender).SendCmd_WriteActCodeSet(code);
        }

        #region DataList Cmds
        /// <summary>
        /// Each read and write has two overloads, one for each of the two Parameter types, and both
        /// forward unchanged to _sender.
        /// </summary>
        public void SendCmd_DataListReadData(DataList.Parameter parameter)
        {
            this._sender.SendCmd_DataListReadData(parameter);
        }
        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
        {
            this._sender.SendCmd_DataListReadData(parameter);
        }
        public void SendCmd_DataListWriteData(DataList.Parameter parameter, string value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }
        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(DataList.Parameter parameter, double value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }
        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }

        /// <summary>
        /// The byte[] overloads are virtual, unlike the string and double ones, so derived
        /// processors can change how raw data is written.
        /// </summary>
        public virtual void SendCmd_DataListWriteData(DataList.Parameter parameter, byte[] data)
        {
            this._sender.SendCmd_DataListWriteData(parameter, data);
        }
        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
        {
            this._sender.SendCmd_DataListWriteData(parameter, data);
        }
        #endregion
        #endregion

        #region IFwUpdateDevice

        public IFwUpdater FwUpdateManager
        {
            get
            {
                return _upgrader;
            }
        }

        #endregion

        #region ILiveControl

        /// <summary>
        /// Only a setter is overridden: the given transport sender is wrapped in a NetV21CmdSender
        /// using _ad[0] and this processor's endianness, replacing any earlier command sender.
        /// </summary>
        public override Transport.Sender Sender
        {
            set
            {
                this._sender = new NetV21CmdSender(value, this._ad[0], this._endianness, false);
            }
        }

        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        #endregion

        #region IAlarmGetter

        /// <summary>
        /// Shared by all instances and filled once by the static constructor.
        /// </summary>
        private static readonly AlarmsCollection AlarmsCollection;

        /// <summary>
        /// Returns the description for a known code, so 192 gives "Board not supported". An unknown
        /// code such as 191 returns an empty string and adds a log line naming the device model,
        /// serial and code.
        /// </summary>
        public string GetAlarmDescription(int code)
        {
            string res = "";

            if (AlarmsCollection.ContainsKey(code))
            {
                res = AlarmsCollection[code].Description;
            }
            else
            {
                Norberio.Common.Log.AddToLog(string.Format("{0} [{1}] can't find device alarm code {2}.", WDevice.GetCommercialName(this._device.DeviceModel),this._device.Serial, code));
            }

            return res;
        }
        #endregion

        #region ParameterStorage

        public override void SaveAllParameters()
        {
            SendCmd_SaveAllParam();
        }

        #endregion

        /// <summary>
        /// Runs after every completed browse; RestoreSettingsFromShow does nothing unless
        /// ReloadSettingsFromStore left settings pending.
        /// </summary>
        private void Proc_BrowseCompleted(object sender, EventArgs e)
        {
            this.RestoreSettingsFromShow();
        }

        /// <summary>
        /// Set from the MAC_AD parameter's support flag when the application version response is
        /// decoded.
        /// </summary>
        public bool AreEthSettingsSupported { get; private set; }


        /// <summary>
        /// The inner try logs a failed name write with its own message, and the outer try catches
        /// anything else. The finally block clears ShowSettings and saves all parameters even when
        /// the name write failed, so a stored XML leads to exactly one save attempt.
        /// </summary>
        private void RestoreSettingsFromShow()
        {
            if (ShowSettings != null)
            {
                try
                {
                    try
                    {
                        XElement name = ShowSettings.Element(LBC61.XmlTags.NAME);
                        if ( name != null)
                        {
                            this.SendCmd_DataListWriteData(this.Parameters[(uint)(DataId.UserBasic.UserId.NAME)], name.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.TraceException(ex, "Error occurred restoring LBC61[" + _device.Serial.Value + "] show settings parameter: Device Name.");
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.TraceException(ex, "Error occurred restoring LBC61[" + _device.Serial.Value + "] show settings.");
                }
                finally
                {
                    ShowSettings = null;
                    this.SaveAllParameters();
                }
            }
        }

        /// <summary>
        /// Alarm codes 192 to 205 with their display texts; GetAlarmDescription reads from this
        /// table.
        /// </summary>
        static Proc()
        {
            AlarmsCollection = new AlarmsCollection()
            {
                {192, new Alarm { Code = 192, Description = "Board not supported"} },

                {193, new Alarm { Code = 193, Description = "Main EEPROM ETH not calibrated"} },
                {194, new Alarm { Code = 194, Description = "Main EEPROM ETH area 1 not valid"} },
                {195, new Alarm { Code = 195, Description = "Main EEPROM ETH area 2 not valid"} },
                {196, new Alarm { Code = 196, Description = "Main EEPROM ETH not valid"} },
                {197, new Alarm { Code = 197, Description = "Main EEPROM self test failed"} },
                {198, new Alarm { Code = 198, Description = "VCC 5V MTP61 slots failure"} },
                {199, new Alarm { Code = 199, Description = "VCC 3V3 failure"} },
                {200, new Alarm { Code = 200, Description = "HUB PORT1 over current"} },
                {201, new Alarm { Code = 201, Description = "HUB PORT2 over current"} },
                {202, new Alarm { Code = 202, Description = "HUB PORT3 over current"} },
                {203, new Alarm { Code = 203, Description = "HUB PORT4 over current"} },
                {204, new Alarm { Code = 204, Description = "I/O expander failure"} },
                {205, new Alarm { Code = 205, Description = "Temperature sensor failure"} },
            };
        }
    }
}
