/*
 * Identifies an unknown device by trying protocols in turn. Replies arrive through HandleRxMsg,
 * which passes identity replies to the base processor and completes the browse when the base
 * accepts one. NETv2.1 bridge replies are unwrapped and handled as the inner NETv1 or NETv2
 * message. Each probe timeout during a browse goes through OnConnectionTimeout, which moves the
 * command sender to the next protocol or open password and returns true only when nothing is left
 * to try. The Sender setter resets the command sender to NETv2 whenever a new transport sender is
 * assigned.
 */
using Log.Core;

using SeldeVo;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;


namespace Norberio.Discovery
{
    #region Processor
    internal class VirtualProcessor : Processor
    {
        private const int MIC_DEV_NUM = 2; //microphone family device numeber; [0]: open 'normal'; [1]: change open password and open 'bootloader'

        /// <summary>
        /// The protocol the probe is currently using; after construction only OnConnectionTimeout
        /// changes it.
        /// </summary>
        public ConnectionData.ApplicationProtocol AppProtocol { get; private set; }

        /// <summary>
        /// Open passwords are tried in order under NETv1. _micOpeningIdx points at the one last
        /// sent and is reset to 0 on each switch to NETv1.
        /// </summary>
        string[] _micAppPsw;
        int _micOpeningIdx;

        Netv21BridgeDecoder _netv21BridgeDecoder;
        /// <summary>
        /// Starts on NETv2 with address byte 0, little-endian, and no device model yet.
        /// </summary>
        public VirtualProcessor(WDevice device) : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[]{ 0 }, null, WDevice.Endianness.Little, WDevice.Device.INVALID)
        {
            this.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;

            _micAppPsw = new string[] { "MTP30_PW", "MTH300PW", "BOTMTPUS", "BOTMTP40", "BOOTLOAD" };
            _micOpeningIdx = 0;

            _netv21BridgeDecoder = new Netv21BridgeDecoder();
        }

        /// <summary>
        /// Message types other than these three are not handled and return false.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool r = false;
            if (msg is NETv1Msg)
            {
                r = HandleRxNetv1Msg(msg as NETv1Msg);
            }
            else if (msg is NETv2Msg)
            {
                r = HandleRxNetv2Msg(msg as NETv2Msg);
            }
            else if (msg is NETv21Msg)
            {
                r = HandleRxNetv21Msg(msg as NETv21Msg);
            }
            return r;
        }
        private bool HandleRxNetv1Msg(NETv1Msg msg)
        {
            // Each reply reaches the base processor once; an open reply is followed by the ID
            // read even when the base does not accept it.
            bool r = base.HandleRxMsg(msg);
            {
                NETv1Msg.Cmd command = msg.Header.Command;
                switch (command)
                {
                    case NETv1Msg.Cmd.ID_RD:
                        if (r)
                        {
                            this.OnBrowseCompleted();
                        }                        
                        break;

                    case NETv1Msg.Cmd.OPEN:
                        // A successful open is followed by reading the ID, which later arrives as
                        // an ID_RD reply.
                        SendCmd_ReadID();
                        r = true;
                        break;

                    default:
                        break;
                }
            }

            return r;
        }
        private bool HandleRxNetv2Msg(NETv2Msg msg)
        {
            bool r = false;
            // Only ID replies count; any other NETv2 command returns false without reaching the
            // base processor.
            if (msg.Command == NETv2Msg.Cmd.ID)
            {
                r = base.HandleRxMsg(msg);
                if (r)
                {
                    this.OnBrowseCompleted();
                }     
            }
            return r;
        }
        private bool HandleRxNetv21Msg(NETv21Msg msg)
        {
            bool r = false;

            // Groups other than System and Net return false.
            NETv21Msg.Group group = (NETv21Msg.Group)msg.Header.Group;
            switch (group)
            {
                case NETv21Msg.Group.System:
                    if (msg.Header.Command == (byte)NETv21Msg.Command.System_Id)
                    {
                        r = base.HandleRxMsg(msg);
                        if (r)
                        {
                            OnBrowseCompleted();
                        }
                    }
                    break;

                case NETv21Msg.Group.Net:
                    if(msg.Header.Command == (byte)NETv21Msg.Command.Net_Bridge)
                    {
                        // On a bridge reply, OK carries a bridged NETv1 or NETv2 frame,
                        // while TIMEOUT means the far device did not answer and is treated as a
                        // probe timeout.
                        NetMsg.RespCode respCode = (msg as NetMsg).ResponseCode;
                        switch (respCode)
                        {
                            case NetMsg.RespCode.OK:
                                //MIC (and MRK!) bridge;
                                Msg decMsg = _netv21BridgeDecoder.Extract(msg);
                                if (decMsg is NETv1Msg)
                                {
                                    r = HandleRxNetv1Msg(decMsg as NETv1Msg);
                                }
                                else if (decMsg is NETv2Msg)
                                {
                                    r = HandleRxNetv2Msg(decMsg as NETv2Msg);
                                }
                                break;

                            case NetMsg.RespCode.TIMEOUT:
                                //TibboTCU bridge also UPK300;
                                if (OnConnectionTimeout())
                                {
                                    (_device as SearchingDevice).FireConnectionTimeoutEvent();
                                }
                                // Returns false either way; any retry has already been sent by
                                // OnConnectionTimeout.
                                break;

                            default:
                                break;
                        }
                    }
                    break;
            }

            return r;
        }



        /// <summary>
        /// Left empty: probing advances only through the reply handlers and OnConnectionTimeout.
        /// </summary>
        protected override void ExecBrowse()
        {
        }

 
        /// <summary>
        /// Returns true when a timeout is final and should be reported, and false when a retry was
        /// sent or no browse is running. Trace for an Ethernet, UPK300 or Serial logical port:
        /// timeout 1 switches NETv2 to NETv1 and opens with password 0. Timeouts 2 to 5 move to
        /// passwords 1 to 4. Timeout 6 finds the list exhausted, sets AppProtocol back to NETv2 and
        /// returns true.
        /// </summary>
        internal bool OnConnectionTimeout()
        {
            if (_browseData.Browsing == false)
            {
                //probe timeout not occurs between MainProcessor.BrowseStart() and MainProcessor.ExecBrowse();                
                return false;
            }

            bool r = true;
            switch (this.AppProtocol)
            {
                case ConnectionData.ApplicationProtocol.NETv2:      //switch to NETv1;
                    switch (((IDeviceConnection)_device).ConnectionData.LogicalPort)
                    {
                        case ConnectionData.LogicPort.Ethernet:
                        case ConnectionData.LogicPort.UPK300:
                        case ConnectionData.LogicPort.Serial:
                            AppProtocol = ConnectionData.ApplicationProtocol.NETv1;
                            r = false;
                            // The underlying Sender is told the new protocol and kept; only the
                            // command wrapper around it is replaced.
                            _sender.Sender.AppProtocol = this.AppProtocol;
                            _sender = new NetV1CmdSender(_sender.Sender);
                            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "Virtual Processor {Link:l}: switch to NETv1 protocol.", ((IDeviceConnection)_device).ConnectionData.LinkName);

                            _micOpeningIdx = 0;
                            _sender.SendCmd_Open(_micAppPsw[_micOpeningIdx]);
                            break;

                        case ConnectionData.LogicPort.IR:
                        case ConnectionData.LogicPort.XSND_IR:
                            //silabs? switch from NETv2 to NETv21 without openning;
                            if (_sender.Sender.AppProtocol == ConnectionData.ApplicationProtocol.NETv2)
                            {
                                AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                                r = false;
                                _sender.Sender.AppProtocol = this.AppProtocol;
                                _sender = new NetV21CmdSender(_sender.Sender, _ad[0], _endianness);
                                _sender.SendCmd_ReadID();
                            }
                            break;

                        // Any other logical port has no fallback, so its first timeout is final.
                        default:
                            break;
                    }
                    break;

                case ConnectionData.ApplicationProtocol.NETv1:      //reconduct the test with change open password;
                    // Index 4 is the last password; a timeout after it ends the probe.
                    if (_micOpeningIdx < _micAppPsw.Length - 1)
                    {
                        _micOpeningIdx++;
                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "Virtual Processor {Link:l}: NETv1 change open password.", ((IDeviceConnection)_device).ConnectionData.LinkName);

                        r = false;
                        // Indices 0 and 1 are sent as the first open argument with
                        // ForceBootloaderRunning cleared. Indices 2 to 4 are sent as the second
                        // argument with it set.
                        if(_micOpeningIdx < MIC_DEV_NUM)
                        {
                            ForceBootloaderRunning = false;                            
                            SendCmd_Open(_micAppPsw[_micOpeningIdx], "");
                        }
                        else
                        {
                            ForceBootloaderRunning = true;
                            SendCmd_Open("", _micAppPsw[_micOpeningIdx]);
                        }
                    }
                    else
                    {
                        // r stays true here, so SearchingDevice raises its Timeout event.
                        AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "Virtual Processor {Link:l}: discovery timeout.", ((IDeviceConnection)_device).ConnectionData.LinkName);
                    }
                    break;

                // NETv21, reached only through the IR path, has no further fallback, so its
                // timeout is final.
                default:
                    break;
            }

            return r;
        }


        public override Sender Sender
        {
            set
            {
                // Every assignment, including the one made on each reconnect, replaces the command
                // sender with a NETv2 one using address _ad[0] and the processor's endianness.
                _sender = new NetV2CmdSender(value, _ad[0], _endianness);
            }
        }
    }
    #endregion
}
