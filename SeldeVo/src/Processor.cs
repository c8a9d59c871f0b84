/*
 * Base class for device processors that sort incoming messages by protocol, keep the device
 * identity and versions up to date, and run the browse sequence that reads a connected device's
 * identity. Incoming messages go through HandleRxMsg, which fixes the application protocol on the
 * first message it sees and passes the message to a handler for that protocol. Each handler first
 * gives the message to the shared Node. The handler then updates the model and versions and, while
 * a browse is running, moves the browse to its next step. Browse sends the first inquiry, the
 * reply calls ExecBrowse to queue the reads, and the reply to the last read raises
 * BrowseCompleted. Helpers for saving and loading configuration XML and for writing user settings
 * are also provided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using Norberio.Common;
using Common = Norberio.Common;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using System.Xml.Linq;
using static Norberio.Physical.CommMgr;

namespace SeldeVo
{
    /// <summary>
    /// Holds the Node, the command sender and the browse state shared by the protocol handlers
    /// below; derived classes provide _sender and may extend ExecBrowse and the Rx handling.
    /// </summary>
    public abstract class Processor : ModelBase, ICommunicationSupport
    {
        protected WDevice _device;

        protected AppMsgSender _sender;

        /// <summary>
        /// Device addresses; the constructor rejects a null or empty array, the first entry creates
        /// the Node, and IsMsgForMe accepts a reply whose source matches any entry.
        /// </summary>
        protected byte[] _ad;

        /// <summary>
        /// Node that parses replies and keeps the device state (ID, who flags, bootloader version,
        /// open flag); its Opened and Closed events are forwarded as this class's events.
        /// </summary>
        protected Node _node;

        protected WDevice.Endianness _endianness;

        protected List<DeviceMemory> _memories;

        protected Dictionary<WDevice.MemID, int> _memIdAdRemap;

        protected Version _verMain;

        protected BrowseData _browseData;

        /// <summary>
        /// Static table shared by every instance, filled once by the static constructor and keyed
        /// by NR id.
        /// </summary>
        protected static Dictionary<NR, NRConfig> _nrData = new Dictionary<NR, NRConfig>();

        /// <summary>
        /// Copy of Browsed taken at the start of Browse; when true, the browse skips the first
        /// inquiry and ExecBrowse skips the serial and bootloader-version reads.
        /// </summary>
        protected bool _justBrowsed = false;

        protected bool _StreamingNotify = false;

        /// <summary>
        /// Last message and percentage passed to OnActivity, kept so that repeated identical
        /// reports raise Activity only once.
        /// </summary>
        protected string _precActivityMsg;

        protected int _precActivityPerc;

        private int idebug = 0;

        /// <summary>
        /// Models accepted without an identify error when an ID reply reports a different model;
        /// null means none are listed.
        /// </summary>
        private List<WDevice.Device> _suportedModels;

        /// <summary>
        /// Chooses whether a browse begins with a read-ID or an open command, and so which reply
        /// continues the browse under NETv1.
        /// </summary>
        private InquireFirstCommand _inquireFirstCommand;

        /// <summary>
        /// Stores the device, protocol, addresses, memories and endianness, sets the device model
        /// to deviceID, and builds the Node from the first address; supportedModels is kept only
        /// when non-null.
        /// </summary>
        public Processor(WDevice device, ConnectionData.ApplicationProtocol appProtocol, byte[] ad, List<DeviceMemory> memories, WDevice.Endianness endianness, WDevice.Device deviceID, List<WDevice.Device> supportedModels = null, InquireFirstCommand inquireFirstCommand = InquireFirstCommand.Id)
        {
            try
            {
                // This exception, like any other raised in the constructor, is caught below and
                // only logged, so the constructor always returns.
                if ((ad == null) || (ad.Length == 0))
                {
                    throw new Exception("Invalid addresses array values.");
                }
                _device = device;
                ApplicationProtocol = appProtocol;
                _device.DeviceModel = deviceID;
                if (supportedModels != null)
                {
                    _suportedModels = supportedModels;
                }
                _ad = ad;
                _memories = memories;
                _endianness = endianness;

                // The Node is created before the browse reset, because ResetBrowseStatus and later
                // handlers use _browseData and _node.
                _node = new Node(_ad[0]);
                this._node.Opened += new EventHandler(this.OnNodeOpened);
                this._node.Closed += new EventHandler(this.OnNodeClosed);
                _browseData = new BrowseData();
                // Called with true so that Browsed and Browsing both start false; no
                // BrowseCompleted handler can be attached yet, so none is called.
                this.ResetBrowseStatus(true);
                this._inquireFirstCommand = inquireFirstCommand;
            }
            catch(Exception ex)
            {
                Common.Log.TraceException(ex, "");
            }
        }

        /// <summary>
        /// Fills _nrData once per process; each AddNrConfig call sets battery support, digital,
        /// TSQ-on, TSQ-advanced and audio band in that order, and a repeated id would make
        /// Dictionary.Add throw.
        /// </summary>
        static Processor()
        {
            AddNrConfig(NR.A_NONE, false, false, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.A_ENR, false, false, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_FLAT, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_NONE, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_NONE_75us, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_ENR, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_IFB, true, true, true, true, NRConfig.Band.Narrow);
            AddNrConfig(NR.D_DSP_ENS_IFB, true, true, true, true, NRConfig.Band.Narrow);
            AddNrConfig(NR.D_DSP_ENS, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_JNS, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_ENR_C, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_ENR_V1_2, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_ENC_V1_2, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_JNR, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_JNC, true, true, true, true, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_SEN, true, true, false, true, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_SU, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_SK, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_SR, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_AL, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_EVO, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_SEN_0us, true, true, false, true, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_OVL, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_Q5X, false, true, false, false, NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_RAW, false, true, false, false, NRConfig.Band.Narrow | NRConfig.Band.Wide);
            AddNrConfig(NR.D_DSP_AFDMA, false, true, false, false, NRConfig.Band.Narrow | NRConfig.Band.Wide);
        }

        /// <summary>
        /// Builds one NRConfig entry, taking its name from WDevice.GetNrName for the id.
        /// </summary>
        private static void AddNrConfig(NR id, bool batterySupported, bool isDigital, bool tsqOnSupported, bool tsqAdvSupported, NRConfig.Band audioBand)
        {
            _nrData.Add(id, new NRConfig()
            {
                Name = WDevice.GetNrName(id),
                ID = id,
                BatterySupported = batterySupported,
                IsDigital = isDigital,
                TsqOnSupported = tsqOnSupported,
                TsqAdvSupported = tsqAdvSupported,
                AudioBand = audioBand
            });
        }

        public ConnectionData.ApplicationProtocol ApplicationProtocol { get; protected set; }

        /// <summary>
        /// Records the password actually sent by SendCmd_Open, which is the bootloader password
        /// when the bootloader variant was used.
        /// </summary>
        public string LastOpenPassword { get; private set; }

        /// <summary>
        /// Bootloader password set by ForceOnBootolaoder and passed by Browse when the first
        /// inquiry is an open command; empty until then.
        /// </summary>
        protected string _blPassword = "";

        public WDevice Parent { get => _device; }

        /// <summary>
        /// The getter returns the sender held by _sender; the setter throws unless a derived class
        /// overrides it, and so does AppMsgSender's.
        /// </summary>
        public virtual Sender Sender { get { return _sender.Sender; } set { throw new NotImplementedException("This property must be ovverriden in derived class."); } }

        public virtual AppMsgSender AppMsgSender { get => _sender; set { throw new NotImplementedException("This property must be ovverriden in derived class."); } }

        public event Msg.DataChangedEventHandler DataChanged;

        public event Msg.ErrorEventHandler ErrorResponse;
        public event ActivityEventHandler Activity;
        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler BrowseCompleted;
        public event EventHandler BrowsedStarted;

        public Node DeviceData { get { return _node; } }

        internal List<DeviceMemory> Memories { get => _memories; }

        /// <summary>
        /// Reads and writes the Node's open flag directly; CommunicationClosed and the reset
        /// replies also clear it.
        /// </summary>
        public bool IsCommunicationOpened
        {
            get { return _node.IsOpened; }
            set { _node.IsOpened = value; }
        }

        public bool Browsed { get { return _browseData.Browsed;  } }

        internal Version MainVersion { get => _verMain; }

        internal Version BootloderVersion { get => _node.BLVer; }

        public byte[] Adresses { get => _ad;}

        public BrowseData BrowseData { get => _browseData; }

        public bool StreamingNotify { get => _StreamingNotify; set { _StreamingNotify = value; } }

        public virtual List<Channel> Channels { get { return null; } }

        public SeldeVo.WDevice.Endianness Endianness { get => _endianness; }

        /// <summary>
        /// Reflects the Node's who flag, which the NETv1 handler updates from the start byte of
        /// each reply and ForceOnBootolaoder can set.
        /// </summary>
        public bool IsBootloaderRunning { get => this.DeviceData.Who.IsBLRunning;  }

        /// <summary>
        /// Returns true when the Node accepted the reply or when it is a reset reply; an ID reply
        /// whose model conflicts with a known model ends processing early after reporting an
        /// identify error.
        /// </summary>
        private bool HandleRxNetv1Msg(NETv1Msg msg)
        {
            bool ret = false;
            
            if (_node.HandleRxNetv1Msg(msg))
            {
                ret = true;
                // The start byte tells which firmware replied: 'B' marks the bootloader as
                // running, and any other value clears the flag.
                if (msg.Header.Start == (byte)'B')
                {
                    _node.Who.IsBLRunning = true;
                }
                else
                {
                    _node.Who.IsBLRunning = false;
                }
                switch (msg.Header.Command)
                {
                    case NETv1Msg.Cmd.ID_RD:
                        // A model that differs from the current one is adopted only when the
                        // current model is Unknown; any other difference is reported as
                        // ERROR_IDENTIFY. The version is then not parsed and the browse does not
                        // advance.
                        WDevice.Device model = WDevice.SetDeviceModel(_node.ID);
                        if((model != WDevice.Device.Unknown) && (model != _device.DeviceModel))
                        {
                            if (_device.DeviceModel == WDevice.Device.Unknown)
                            {
                                _device.DeviceModel = model;
                            }
                            else
                            {
                                
                                OnErrorResponse(msg, Msg.ParseError.ERROR_IDENTIFY, null);
                                return ret;
                            }
                        }
                        // The version offset depends on the firmware that replied: a main-firmware
                        // reply ('M') is parsed from payload offset 10, and a bootloader reply
                        // ('B') from offset 8 into the Node's BLVer.
                        if (msg.Header.Start == (byte)'M')
                        {
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 10, model);
                        }
                        else if (msg.Header.Start == (byte)'B')
                        {
                            DeviceData.BLVer = Version.CreateFromPayload(true, msg.Payload, 8, model);
                        }
                        // In NETv1 only the reply to the command chosen by _inquireFirstCommand
                        // continues a browse, so an ID reply does not run ExecBrowse when the
                        // browse began with an open command.
                        if (_browseData.Browsing && _inquireFirstCommand==InquireFirstCommand.Id)
                            ExecBrowse();
                        break;

                    // The open reply is the one that starts ExecBrowse when the browse began with
                    // an open command.
                    case NETv1Msg.Cmd.OPEN:
                        if (_browseData.Browsing && _inquireFirstCommand==InquireFirstCommand.Open)
                        {
                            ExecBrowse();
                        }
                        break;

                    // A browse ends on the reply to the read a processor queues last: the echo in NETv1
                    // (the MTP/MTH processors end their browses with one), WHO in the other protocols.
                    case NETv1Msg.Cmd.ECHO:
                        if (_browseData.Browsing)
                        {

                            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Debug, Log.Core.LogDomains.ID.App,
                            Log.Core.LogEvents.Devices.CONNECTION, "{Device:l}: browse completed.", _device);

                            // A FullDelayed browse runs twice: the first end reply switches the
                            // mode to Full and queues the reads again, and only the second end
                            // reply completes the browse.
                            if ((_browseData.Mode == WDevice.BrowsingMode.FullDelayed))
                            {
                                _browseData.Mode = WDevice.BrowsingMode.Full;
                                ExecBrowse();
                                
                            }
                            else
                            {
                                OnBrowseCompleted();
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Reset replies are handled here without the Node; both clear the open flag and
                // record which firmware will run after the reset.
                switch (msg.Header.Command)
                {
                    case NETv1Msg.Cmd.RESET_EXEC_APP:
                        _node.Who.IsBLRunning = false;
                        _node.IsOpened = false;
                        ret = true;
                    break;

                    case NETv1Msg.Cmd.RESET_EXEC_BL:
                        _node.Who.IsBLRunning = true;
                        _node.IsOpened = false;
                        ret = true;
                    break;

                    default:
                    break;
                }

            }
            return ret;
        }

        /// <summary>
        /// Handles a NETv2 reply only when its source is one of this device's addresses. OK replies
        /// go to the Node; the handler returns true when the Node accepts one, or for a bootloader
        /// command the Node declined.
        /// </summary>
        private bool HandleRxNetv2Msg(NETv2Msg msg)
        {
            bool ret = false;
            
            if (IsMsgForMe(msg.Header.Source))
            {

                if (msg.ResponseCode == NetMsg.RespCode.OK)
                {
                    if (_node.HandleRxNetv2Msg(msg))
                    {
                        ret = true;
                        switch (msg.Command)
                        {
                            case NETv2Msg.Cmd.ID:
                                WDevice.Device model = WDevice.SetDeviceModel(_node.ID);
                                if ((model != WDevice.Device.Unknown) && (model != _device.DeviceModel))
                                {
                                    // A model change is adopted either way; the only difference is
                                    // that a model missing from _suportedModels, or any change
                                    // when the list is null, is also reported as ERROR_IDENTIFY.
                                    if (_suportedModels != null && _suportedModels.Contains(model))
                                    {
                                        _device.DeviceModel = _node.DeviceModel = model;
                                    }
                                    else
                                    {
                                        OnErrorResponse(msg, Msg.ParseError.ERROR_IDENTIFY, null);
                                        _device.DeviceModel = model;
                                        _node.DeviceModel = model;
                                    }
                                }
                                else
                                {
                                    // With no model change, or an Unknown model, the Node copies
                                    // the device's model so that both stay the same.
                                    _node.DeviceModel = _device.DeviceModel;
                                }
                                    
                                // Unlike NETv1, any accepted ID reply continues a running browse,
                                // whatever _inquireFirstCommand is.
                                if (_browseData.Browsing)
                                    ExecBrowse();
                                break;

                            case NETv2Msg.Cmd.WHO:
                                if (_browseData.Browsing)
                                {
                                    if (_browseData.Mode == WDevice.BrowsingMode.FullDelayed)
                                    {
                                        _browseData.Mode = WDevice.BrowsingMode.Full;
                                        ExecBrowse();
                                       
                                    }
                                    else
                                    {
                                        OnBrowseCompleted();
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    else if (msg.Command == NETv2Msg.Cmd.BOOTLOADER)
                    {
                        ret = true;
                    }
                }
                else
                {
                    // Any response code other than OK is reported as WRONG_PAYLOAD_SIZE, whatever the
                    // actual code.
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null);
                    
                }
            }

            return ret;
        }

        /// <summary>
        /// Handles a NETv21 reply from this device. Only System-group commands processed by the
        /// Node and Bootloader-group replies return true; an ID reply always adopts a different
        /// known model without reporting an error.
        /// </summary>
        private bool HandleRxNetv21Msg(NETv21Msg msg)
        {
            bool ret = false;
            
            if (IsMsgForMe(msg.Header.Source))
            {

                if (msg.ResponseCode == NetMsg.RespCode.OK)
                {
                    // The returned flag becomes true only for System-group replies, even when the
                    // Node also accepted another group.
                    if (_node.HandleRxNetv21Msg(msg))
                    {
                        //Handle common commands (this commands share Cmd, not Gruop)
                        if (msg.Header.Group == (byte)NETv21Msg.Group.System)
                        {
                            ret = true;
                            switch ((NETv21Msg.Command)msg.Header.Command)
                            {
                                case NETv21Msg.Command.System_Id:
                                    WDevice.Device model = WDevice.SetDeviceModel(_node.ID);
                                    if ((model != WDevice.Device.Unknown) && (model != _device.DeviceModel))
                                    {
                                        _device.DeviceModel = model;
                                        _node.DeviceModel = model;
                                    }
                                    else
                                    {
                                        _node.DeviceModel = _device.DeviceModel;
                                    }

                                    if (_browseData.Browsing)
                                        ExecBrowse();
                                    break;

                                case NETv21Msg.Command.System_Who:
                                    if (_browseData.Browsing)
                                    {
                                        if (_browseData.Mode == WDevice.BrowsingMode.FullDelayed)
                                        {
                                            _browseData.Mode = WDevice.BrowsingMode.Full;
                                            ExecBrowse();

                                        }
                                        else
                                        {
                                            OnBrowseCompleted();
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                    else if (_node.HandleRxNetv21Msg(msg))
                    {
                        //Handle specific commands
                        if (msg.Header.Group == (byte)NETv21Msg.Group.Bootloader)
                        {
                            ret = true;
                        }
                    }
                }
                else
                {
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null); 
                }
            }

            return ret;
        }

        /// <summary>
        /// Handles a PL reply from this device along the same path as NETv2, using the header's Src
        /// address and the PL command codes.
        /// </summary>
        private bool HandleRxPlMsg(PLMsg msg)
        {
            bool ret = false;

            if (IsMsgForMe(msg.Header.Src))
            {

                if (msg.ResponseCode == PLMsg.RespCode.OK)
                {
                    if (_node.HandleRxPlMsg(msg))
                    {
                        ret = true;
                        switch (msg.Header.Command)
                        {
                            case PLMsg.Cmd.ID:
                                WDevice.Device model = WDevice.SetDeviceModel(_node.ID);
                                if ((model != WDevice.Device.Unknown) && (model != _device.DeviceModel))
                                {
                                    // Both branches adopt the new model, and neither reports an
                                    // identify error, so a model missing from _suportedModels is
                                    // accepted without notice here.
                                    if (_suportedModels != null && _suportedModels.Contains(model))
                                    {
                                        _device.DeviceModel = _node.DeviceModel = model;
                                    }
                                    else
                                    {
                                        _device.DeviceModel = model;
                                        _node.DeviceModel = model;
                                    }
                                }
                                else
                                {
                                    _node.DeviceModel = _device.DeviceModel;
                                }

                                if (_browseData.Browsing)
                                    ExecBrowse();
                                break;

                            case PLMsg.Cmd.WHO:
                                if (_browseData.Browsing)
                                {
                                    if (_browseData.Mode == WDevice.BrowsingMode.FullDelayed)
                                    {
                                        _browseData.Mode = WDevice.BrowsingMode.Full;
                                        ExecBrowse();

                                    }
                                    else
                                    {
                                        OnBrowseCompleted();
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    else if (msg.Header.Command == PLMsg.Cmd.BL)
                    {
                        ret = true;
                    }
                }
                else
                {
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null); 
                }
            }

            return ret;
        }

        /// <summary>
        /// Entry point for received messages; returns false for a message type it does not know,
        /// and derived classes may override it to add their own handling.
        /// </summary>
        public virtual bool HandleRxMsg(Msg msg)
        {
            bool ret = false;

            // Any NETv1 message also marks bootloader support on the Node.
            if (msg is NETv1Msg)
            {
                _node.Who.IsBlSupported = true;
                // The protocol is set only while it is still Undef, so the first message type
                // received fixes it; later messages of another type are handled but do not change
                // it.
                if (ApplicationProtocol == ConnectionData.ApplicationProtocol.Undef)
                    this.ApplicationProtocol = ConnectionData.ApplicationProtocol.NETv1;
                ret = HandleRxNetv1Msg(msg as NETv1Msg);
            }
            else if (msg is NETv2Msg)
            {
                if (ApplicationProtocol == ConnectionData.ApplicationProtocol.Undef)
                    this.ApplicationProtocol = ConnectionData.ApplicationProtocol.NETv2;
                ret = HandleRxNetv2Msg(msg as NETv2Msg);
            }
            else if (msg is NETv21Msg)
            {
                if (ApplicationProtocol == ConnectionData.ApplicationProtocol.Undef)
                    this.ApplicationProtocol = ConnectionData.ApplicationProtocol.NETv21;
                ret = HandleRxNetv21Msg(msg as NETv21Msg);
            }
            else if (msg is PLMsg)
            {

                if (ApplicationProtocol == ConnectionData.ApplicationProtocol.Undef)
                    this.ApplicationProtocol = ConnectionData.ApplicationProtocol.PLS60;
                ret = HandleRxPlMsg(msg as PLMsg);
            }

            return ret;
        }

        #region COMMAND SENDERS

        /// <summary>
        /// On a NETv1 sender with the bootloader running, the bootloader open is sent with bl_psw;
        /// otherwise the application open is sent with psw.
        /// </summary>
        public virtual void SendCmd_Open(string psw, string bl_psw="")
        {

            // The same bootloader check is used by SendCmd_Close, SendCmd_ReadID and SendCmd_Echo,
            // so ForceOnBootolaoder or a 'B' reply redirects all four.
            if ((_sender is NetV1CmdSender) && _node.Who.IsBLRunning)
            {
               LastOpenPassword = bl_psw;
               ((NetV1CmdSender)_sender).SendCmd_Open_Bootloader(bl_psw);
            }
            else
            {
                LastOpenPassword = psw;
               _sender.SendCmd_Open(psw);
            }
        }

        public virtual void SendCmd_Close()
        {
            if ((_sender is NetV1CmdSender) && _node.Who.IsBLRunning)
            {
                ((NetV1CmdSender)_sender).SendCmd_Close_Bootloader();
            }
            else
            {
                _sender.SendCmd_Close();
            }
        }

        public virtual void SendCmd_ReadID()
        {
            if ((_sender is NetV1CmdSender) && _node.Who.IsBLRunning)
            {
                ((NetV1CmdSender)_sender).SendCmd_ReadID_Bootloader();
            }
            else
            {
                _sender.SendCmd_ReadID();
            }
        }

        public void SendCmd_ReadSerial(TxPriorityLevel priority = TxPriorityLevel.Medium)
        {
            
            _sender.SendCmd_ReadSerial(priority);            
        }

        public void SendCmd_ReadAppVer()
        {
            _sender.SendCmd_ReadAppVer();
        }

        /// <summary>
        /// Casts _sender to the sender type for the current protocol, so a sender of another type
        /// makes the cast throw InvalidCastException. While the protocol is still Undef, nothing is
        /// sent and the node stays open.
        /// </summary>
        public void SendCmd_Reset(bool execBL)
        {
            bool exec = false;
            switch (this.ApplicationProtocol)
            {
                case ConnectionData.ApplicationProtocol.NETv1:
                    if (execBL)
                        ((NetV1CmdSender)_sender).SendCmd_ResetExecBootloader();
                    else
                        ((NetV1CmdSender)_sender).SendCmd_ResetExecApp();

                    exec = true;
                    break;

                case ConnectionData.ApplicationProtocol.NETv2:

                    ((NetV2CmdSender)_sender).SendCmd_Reset(execBL);
                    
                    exec = true;
                    break;

                case ConnectionData.ApplicationProtocol.NETv21:

                    // The MRK980 uses the reset without arguments, so execBL has no effect for
                    // that model.
                    if (this.Parent.DeviceModel == WDevice.Device.MRK980)
                    {
                        ((NetV21CmdSender)_sender).SendCmd_Reset();
                        
                    }
                    else
                    {
                        ((NetV21CmdSender)_sender).SendCmd_Reset(execBL);
                    }
                    exec = true;
                    break;

                case ConnectionData.ApplicationProtocol.PLS60:

                    ((PldOnNetV2CmdSender)_sender).SendCmd_Reset(execBL);
                    exec = true;
                    break;

                default:
                    break;
            }

            // The node is marked closed as soon as the reset command is queued, without waiting
            // for a reply.
            if(exec)
                this.CommunicationClosed();
        }

        public void SendCmd_Echo(byte[] data)
        {
            if ((_sender is NetV1CmdSender) && _node.Who.IsBLRunning)
            {
                ((NetV1CmdSender)_sender).SendCmd_Echo_Bootloader(data);
            }
            else
            {
                _sender.SendCmd_Echo(data);
            }
        }

        public virtual void SaveAllParameters()
        {

        }

        #endregion

        /// <summary>
        /// Only clears the Node's open flag; whether Closed is then raised depends on the Node.
        /// </summary>
        internal void CommunicationClosed()
        {
            _node.IsOpened = false;
        }

        /// <summary>
        /// Starts a browse: records mode and password, marks Browsing, and sends the first inquiry,
        /// whose reply runs ExecBrowse through the Rx handlers. If the device was already browsed,
        /// the inquiry is skipped and ExecBrowse runs at once. Throws when no sender is set.
        /// </summary>
        public virtual void Browse(WDevice.BrowsingMode mode, string psw)
        {
            if (this._sender == null)
            {
                throw new Exception(string.Format("Device: {0}: Null reference for sender class.", this.Parent.DeviceModel));
            }
            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, Log.Core.LogDomains.ID.App,
            Log.Core.LogEvents.Devices.CONNECTION, "{Device:l}: browsing mode: {Mode}.", _device, mode);
            // Must be read before Browsed is cleared a few lines below, because that flag is what
            // tells a repeat browse from a first one.
            this._justBrowsed = _browseData.Browsed;
            _browseData.Mode = mode;
            _browseData.Password = psw;
            _browseData.Browsing = true;
            if (_browseData.Browsed)
            {
                idebug++;
                if (idebug == 2)
                    _browseData.Browsed = false;
            }
            _browseData.Browsed = false;
            // A value of _inquireFirstCommand other than Id or Open sends nothing, so no reply
            // arrives to continue the browse.
            if (!_justBrowsed)
            {
                switch (_inquireFirstCommand)
                {
                    case InquireFirstCommand.Id:
                        SendCmd_ReadID();
                        break;
                    case InquireFirstCommand.Open:
                        SendCmd_Open(psw, this._blPassword);
                        break;

                }
            }
            else
            {
                ExecBrowse();
            }
            // Raised after the first command is queued, before any reply arrives.
            OnBrowsedStarted();
        }

        /// <summary>
        /// Queues the browse reads; the protocol handlers call it after the first inquiry and again
        /// on the second pass of a FullDelayed browse. Derived overrides queue their own reads,
        /// including the final read whose reply completes the browse.
        /// </summary>
        protected virtual void ExecBrowse()
        {
            // The serial number and the bootloader version are read only on a first browse; the
            // application version is read every time.
            if(!_justBrowsed)
                SendCmd_ReadSerial(TxPriorityLevel.Medium);

            SendCmd_ReadAppVer();


            // NETv1 has no separate bootloader-version read here; its bootloader version arrives
            // from an ID reply with start byte 'B'.
            if (!_justBrowsed)
            {
                switch (ApplicationProtocol)
                {
                    case ConnectionData.ApplicationProtocol.NETv1:
                        break;

                    case ConnectionData.ApplicationProtocol.NETv2:
                        ((NetV2CmdSender)_sender).SendCmd_ReadBlVer();
                        break;

                    case ConnectionData.ApplicationProtocol.NETv21:
                        ((NetV21CmdSender)_sender).SendCmd_ReadBlVer();
                        break;

                    case ConnectionData.ApplicationProtocol.PLS60:
                        ((PldOnNetV2CmdSender)_sender).SendCmd_ReadBlVer();
                        break;
                }
            }
        }

        /// <summary>
        /// Linear scan of _ad; for example, with addresses {0x10, 0x11} a reply from 0x11 is
        /// accepted and one from 0x12 is not.
        /// </summary>
        protected bool IsMsgForMe(byte srcAd)
        {
            if (_ad != null)
            {
                for (int i = 0; i < _ad.Length; i++)
                {
                    if (_ad[i] == srcAd)
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The uint overload returns true for any source address.
        /// </summary>
        protected bool IsMsgForMe(uint srcAd)
        {
            return true;
           
        }

        protected void OnDataChanged(byte cmd, byte subCmd)
        {
            if (DataChanged != null)
            {
                DataChanged(this, new Msg.DataChangedEventArgs(cmd, subCmd));
            }
        }

        /// <summary>
        /// Without a subcommand, the event carries 0xFF as the subcommand, and the group is set on
        /// the event args.
        /// </summary>
        protected void OnDataChanged(NETv21Msg.Group group, NETv21Msg.Command command)
        {
            if (DataChanged != null)
                DataChanged(this, new Msg.DataChangedEventArgs((byte) command, 0xFF) { Group = (byte) group});

        }

        protected void OnDataChanged(NETv21Msg.Group group, NETv21Msg.Command command, byte subCommand)
        {
            if (DataChanged != null)
                DataChanged(this, new Msg.DataChangedEventArgs((byte)command, subCommand) { Group = (byte)group });

        }

        /// <summary>
        /// Logs the error with the device's commercial name and its serial, or "?" when no serial
        /// is set, then raises ErrorResponse; msg must not be null, because its ToString is called
        /// first.
        /// </summary>
        protected void OnErrorResponse(Msg msg, Msg.ParseError parseError, Exception ex)
        {
            Common.Log.Trace($"Received error response form device {WDevice.GetCommercialName(_device.DeviceModel)}[{(_device.Serial != null ? _device.Serial.Value : "?")}]\n" +
                $"\tError code: {parseError.ToString()}\n" +
                $"\tMsg = {msg.ToString()}");
            if (ErrorResponse != null)
            {
                ErrorResponse(this, new Msg.ErrorMsgEventArgs(msg, parseError, ex));
            }
        }

        protected void OnTimeout(NETv2Msg msg)
        {
        }

        /// <summary>
        /// Raises Activity only when the message or the percentage differs from the last call. For
        /// example, calls of (50,"A"), (50,"A"), (60,"A") raise two events.
        /// </summary>
        protected internal void OnActivity(int percentage, string msg)
        {
            if (Activity != null)
            {
                if (msg != _precActivityMsg || percentage != _precActivityPerc)
                {
                    Activity(this, new ActivityEventArgs(percentage, msg));
                }
            }
            // The last values are stored even when no handler is attached, so a handler attached
            // later does not get a report identical to the one before it.
            _precActivityMsg = msg;
            _precActivityPerc = percentage;
        }

        protected void OnNodeErrorResponse(object sender, Msg.ErrorMsgEventArgs e)
        {
            OnErrorResponse(e.Message, e.ParseError, e.Exception);
        }

        protected void OnNodeDataChanged(object sender, Msg.DataChangedEventArgs e)
        {
            OnDataChanged(e.Command, e.SubCommand);
        }

        protected virtual void OnNodeOpened(object sender, EventArgs e)
        {
            if (Opened != null)
            {
                Opened(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// A closed node clears Browsed, but not Browsing, before Closed is raised, so the next
        /// Browse runs as a first browse.
        /// </summary>
        protected virtual void OnNodeClosed(object sender, EventArgs e)
        {
            ResetBrowseStatus(false);
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
        protected void OnBrowsedStarted()
        {
            if (BrowsedStarted != null)
            {
                BrowsedStarted(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Ends the browse by clearing Browsing and setting Browsed; the Rx handlers call it on the
        /// final reply unless the mode is FullDelayed.
        /// </summary>
        protected virtual void OnBrowseCompleted()
        {
            Common.Log.Trace($"{Parent.UniqueId}: browse completed");
            _browseData.Browsing = false;
            _browseData.Browsed = true;
            if (BrowseCompleted != null)
            {
                BrowseCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true when any memory region accepts the address range; returns false when
        /// _memories is null or empty.
        /// </summary>
        internal bool IsInRange(int ad, int size, bool forUpgrade)
        {
            if (_memories != null)
            {
                for (int i = 0; i < _memories.Count; i++)
                {
                    if (_memories[i].IsInRange(ad, size, forUpgrade))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whatever NETv2Pkt.ExcedsDeviceRxBuffer reports for the NETV2 and UPKmini transports, and 0 for
        /// any other transport. The per-message overhead passed in is 18 bytes for NETv21 (10 + 8)
        /// and 13 bytes for every other protocol (7 + 6).
        /// </summary>
        internal int ExcedsDeviceRxBuffer(byte[] data, ConnectionData.TransportProtocol protocol, ConnectionData.ApplicationProtocol appProtocol, int rxBufferSize)
        {
            int ret = 0;
            int overheadLen;
            if (appProtocol == ConnectionData.ApplicationProtocol.NETv21)
            {
                overheadLen = 10;
                overheadLen += 8;
            }
            else
            {
                overheadLen = 7;
                overheadLen += 6;
            }

            switch (protocol)
            {
                case ConnectionData.TransportProtocol.NETV2:
                    ret = NETv2Pkt.ExcedsDeviceRxBuffer(data, rxBufferSize, overheadLen);  
                    break;

                case ConnectionData.TransportProtocol.UPKmini:
                    ret = NETv2Pkt.ExcedsDeviceRxBuffer(data, rxBufferSize, overheadLen);  
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Returns whether the main firmware version is at least the given version string; any
        /// exception from parsing or comparing is logged and the method returns true.
        /// </summary>
        protected bool IsVersionSupported(string version)
        {
            bool ret = true;
            try
            {
                return _verMain >= Version.CreateFromString(version, false);
            }
            catch (Exception ex)
            {
                Common.Log.TraceException(ex, "");
            }
            return ret;
        }

        /// <summary>
        /// Marks the bootloader as supported and running and stores its password. After this, a
        /// NETv1 sender uses the bootloader commands, and a browse that begins with an open command
        /// sends this password.
        /// </summary>
        public void ForceOnBootolaoder(string psw)
        {
            ForceBootloaderRunning = true;
            _blPassword = psw;
        }

        /// <summary>
        /// Write-only; sets both Node who flags to the same value.
        /// </summary>
        protected bool ForceBootloaderRunning
        {
            set
            {
                this._node.Who.IsBlSupported = value;
                this._node.Who.IsBLRunning = value;
            }
        }



        /// <summary>
        /// Clears Browsed and _justBrowsed, and also Browsing when resetBrowsing is true. It raises
        /// BrowseCompleted to any attached handler, so handlers see that event with Browsed false.
        /// </summary>
        public void ResetBrowseStatus(bool resetBrowsing)
        {
            _browseData.Browsed = false;
            if (resetBrowsing)
            {
                _browseData.Browsing = false;
            }
            _justBrowsed = false;
            if (BrowseCompleted != null)
            {
                BrowseCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds model, firmware and bootloader version attributes to root, then a Configuration
        /// element with one Config named "Main" describing the device ID and serial. The
        /// Configuration element is returned so that callers can add more entries to it.
        /// </summary>
        protected XElement SaveConfig(XElement root)
        {
            root.Add(new XAttribute("Model", WDevice.GetCommercialName(_device.DeviceModel)));
            root.Add(new XAttribute("FW",_verMain));
            root.Add(new XAttribute("BootVersion", _node.BLVer));
            XElement configuration = new XElement("Configuration");
                XElement config = new XElement("Config");
                    config.Add(new XAttribute("Name", "Main"));
                    config.Add(new XAttribute("Model", _device.DeviceID.Model));
                    config.Add(new XAttribute("Serial", _device.Serial));
                    // Hardware class and revision are written as two-digit numbers joined by a
                    // dot; for example, class 3 and revision 7 give "03.07".
                    config.Add(new XAttribute("HW_Rev", $"{_device.DeviceID.HWClass:D02}.{_device.DeviceID.HWRev:D02}"));
                configuration.Add(config);
            root.Add(configuration);
            return configuration;
        }

        /// <summary>
        /// Reads Parameter elements under root and pairs each with the user parameter whose Address
        /// matches; elements with an unparsable address or no matching parameter are skipped. A
        /// null root returns an empty dictionary.
        /// </summary>
        protected Dictionary<IParameter, SettingsData> LoadDataListUserSettings(XElement root, Dictionary<uint, IParameter> userParameters)
        {
            Dictionary<IParameter, SettingsData> userSettings = new Dictionary<IParameter, SettingsData>();
            if (root != null)
            {
                try
                {
                    foreach (XElement elem in root.Elements("Parameter"))
                    {
                        try
                        {
                            string strAddress = elem.Attribute("Address").Value;
                            // Only a lowercase "0x" prefix is removed before hex parsing; for
                            // example, "0x1A" becomes "1A", which parses to 26.
                            if (strAddress.StartsWith("0x"))
                                strAddress = strAddress.Substring(2);
                            if (uint.TryParse(strAddress, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint address))
                            {
                                // The match compares addresses, not dictionary keys, and takes the
                                // first parameter that matches.
                                IParameter parameter = userParameters.FirstOrDefault(x => x.Value != null && x.Value.Address == address).Value;
                                if (parameter != null)
                                {
                                    SettingsData settingData;
                                    string strValue = elem.Attribute("Value").Value;
                                    XAttribute attr = elem.Attribute("NumericValue");
                                    // A missing or non-integer NumericValue is stored as -1; a
                                    // missing Value or Address attribute throws, and the exception
                                    // ends the whole load.
                                    if (attr != null && int.TryParse(attr.Value, out int numValue))
                                    {
                                        settingData = new SettingsData(strValue, numValue);
                                    }
                                    else
                                    {
                                        settingData = new SettingsData(strValue, -1);
                                    }
                                    // Two Parameter elements that resolve to the same parameter
                                    // make Add throw, which ends the load.
                                    userSettings.Add(parameter, settingData);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return userSettings;
        }

        /// <summary>
        /// Queues a write for each writable parameter in userSettings, in the dictionary's
        /// enumeration order; null keys and read-only parameters are skipped.
        /// </summary>
        protected void WriteUserSettings(Dictionary<IParameter, SettingsData> userSettings, IParameterCommandSender sender)
        {
            if (userSettings != null)
            {

                foreach (KeyValuePair<IParameter, SettingsData> pair in userSettings)
                {
                    try
                    {
                        if (pair.Key != null && pair.Key.IsWritable)
                        {
                            sender.SendCmd_WriteSettingsParameter(pair.Key, pair.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one parameter is logged and the loop goes on to the next.
                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App,
                            Log.Core.LogEvents.Devices.SETTINGS, "{Device:l}: Failed to write settings parameter {Parameter:l}.", e, Parent.UniqueId, pair.Key.QualifiedName);
                    }
                }
            }
        }

        /// <summary>
        /// Lets code outside the class raise the inherited property-change notification for the
        /// given property.
        /// </summary>
        internal void FirePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
