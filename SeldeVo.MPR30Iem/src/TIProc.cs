/*
 * The unit's single NETv2 processor, which serves both the unit and its RF receiver from one
 * address. Each received reply goes first to DecodeRxMsg for version, bootloader, unit config and
 * channel-memory commands. Anything left unhandled goes to the RfRx channel and then to the base
 * Processor. The CONFIG reply builds the channel memory manager on first arrival, and the RXCONFIG
 * reply later sets its frequency validation limits. Most channel-memory members pass straight
 * through to that manager, so they need a CONFIG reply first. Browsing queues open, config and
 * receiver reads, then always ends with a WHO request.
 */
using System;
using System.Collections.Generic;

using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MPR30Iem
{
    public partial class TIProc : Processor, IChMemMgr, IChMemProcessor, IFwUpdateDevice
    {
        Version _verApp;

        Netv2FwUpgrader   _upgrader;
        ChMemMgr _chMemWrManager;
        /// <summary>
        /// Set from the latest CONFIG reply; null until one arrives.
        /// </summary>
        Config _config;

        RfRx _rx;

        /// <summary>
        /// One NETv2 address serves the unit and its receiver. The channel memory manager is built
        /// when the config reply gives the group and channel counts.
        /// </summary>
        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 1 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MPR30IEM)
        {
            _upgrader = new Netv2FwUpgrader(this);
            // The receiver shares the processor's only address, _ad[0], which the base constructor
            // was given as 1.
            _rx = new RfRx(this, _ad[0]);
        }

        #region IProcessor

        /// <summary>
        /// Message handler
        /// </summary>
        /// <param name="msg">Massage to be checked</param>
        public override bool HandleRxMsg(Norberio.Protocol.Msg mgs)
        {
            bool rCode = false;
            bool raiseEvt = true;
            NETv2Msg msg = mgs as NETv2Msg;

            // Replies without an OK response code are reported as errors and never decoded.
            if (msg.ResponseCode == NETv2Msg.RespCode.OK)
            {
                try
                {
                    // When DecodeRxMsg returns false, raiseEvt is reset to true so the fallback
                    // handlers always raise the event.
                    rCode = DecodeRxMsg(msg, out raiseEvt);

                    if (!rCode)
                    {
                        raiseEvt = true;
                        rCode = _rx.HandleRxMsg(msg);
                        if (rCode)
                        {
                            // The receiver's MHz limits become Hz for channel validation; 470 and
                            // 608 MHz give 470000000 and 608000000. A CONFIG reply must have built
                            // the manager before this runs.
                            if (msg.Command == NETv2Msg.Cmd.RXCONFIG)
                                _chMemWrManager.ValidationData = new ChMem.ValidationData(_rx.RxConfig.MinFreqMHz * 1000000,
                                    _rx.RxConfig.MaxFreqMHz * 1000000, _rx.RxConfig.PllStepHz, null);
                        }
                        else
                            rCode = base.HandleRxMsg(msg);  // Check if the message received is for superclass
                    }


                    // A reply that no handler claims is reported as an unhandled command. A
                    // handled one raises data-changed unless channel memory suppressed it.
                    if (!rCode)
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                    else
                        if (raiseEvt)
                            OnDataChanged((byte)msg.Command, (byte)msg.SubCommand);
                }
                catch (Norberio.Common.Exceptions.MsgPayloadSizeException ex)
                {
                    Norberio.Common.Log.TraceException(ex, SeldeVo.WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (System.Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex, SeldeVo.WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.RAISED_EX, ex);
                }
            }
            else
                OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null);

            return rCode;
        }

        /// <summary>
        /// Returns false for commands it does not own, so HandleRxMsg can hand them on. raiseEvt is
        /// false only for channel-memory replies the manager consumed.
        /// </summary>
        private bool DecodeRxMsg(NETv2Msg msg, out bool raiseEvt)
        {
            bool rCode = true;
            raiseEvt = true;

            switch (msg.Command)
            {
                case NETv2Msg.Cmd.APPVER:
                    // The APPVER payload holds two versions, read at offsets 0 and 4.
                    _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.RM300, true, 0);
                    _verApp = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.RM300, false, 0);
                    break;
                case NETv2Msg.Cmd.BOOTLOADER:
                    switch (msg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.BL_ERASE:
                        case NETv2Msg.SubCmd.BL_WRITE:
                        case NETv2Msg.SubCmd.BL_READ:
                            // Bootloader replies belong to the upgrader only while it is running;
                            // otherwise they fall through to the other handlers.
                            if (_upgrader.Running)
                                _upgrader.RxMsg(msg);
                            else
                                rCode = false;
                            break;
                        default:
                            rCode = false;
                            break;
                    }
                    break;
                case NETv2Msg.Cmd.CONFIG:
                    if (msg.PayloadSize == Config.PAYLOAD_SIZE)
                    {
                        _config = SeldeVo.MPR30Iem.Config.CreteFormPalyload(msg.Payload);
                        // The manager is created only once, from the first valid CONFIG reply;
                        // later CONFIG replies update _config but keep the manager's group and
                        // channel counts.
                        if (_chMemWrManager == null)
                            _chMemWrManager = new ChMemMgr(this, _config.ChMemGroups, _config.ChMemChannels, 250, _endianness, SyncGroup);
                    }
                    else
                        OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null);
                    break;
                case NETv2Msg.Cmd.MEMCHANNEL:
                case NETv2Msg.Cmd.MEMGROUP:
                    // When the manager consumes a MEMCHANNEL or MEMGROUP reply, the data-changed
                    // event is suppressed; it relies on the manager already existing.
                    raiseEvt = !_chMemWrManager.RxMsg(msg);
                    break;
                default:
                    rCode = false;             // Not recognized message
                    break;
            }

            return rCode;
        }

        protected override void ExecBrowse()
        {
            // The base browse runs first; the mode then decides which requests are queued after
            // it.
            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.BASIC_DATA:
                    // BASIC_DATA reads the tuned channel and receiver limits but not the receiver
                    // name.
                    SendCmd_Open(_browseData.Password);
                    SendCmd_ReadConfig();
                    _rx.SendCmd_ReadTuneCh();
                    _rx.SendCmd_ReadRxConfig();
                    break;

                // FAST and FULL queue the same requests: open, config, then receiver config, name
                // and tuned channel.
                case WDevice.BrowsingMode.FAST:
                    SendCmd_Open(_browseData.Password);
                    SendCmd_ReadConfig();
                    if (_rx != null)
                    {
                        _rx.SendCmd_ReadRxConfig();
                        _rx.SendCmd_ReadName();
                        _rx.SendCmd_ReadTuneCh();
                    }
                    break;
                case WDevice.BrowsingMode.FULL:
                    SendCmd_Open(_browseData.Password);
                    SendCmd_ReadConfig();
                    if (_rx != null)
                    {
                        _rx.SendCmd_ReadRxConfig();
                        _rx.SendCmd_ReadName();
                        _rx.SendCmd_ReadTuneCh();
                    }
                    break;
                case WDevice.BrowsingMode.CHANGE_PASSWORD:
                    // A password change only opens the session with the given password.
                    SendCmd_Open(_browseData.Password);
                    break;
            }

            // WHO is requested last in every mode.
            SendCmd_ReadWho();
        }

        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        protected override void OnNodeOpened(object sender, EventArgs e)
        {
            base.OnNodeOpened(sender, e);
        }

        #endregion


        #region Fw Upgrade Management

        public IFwUpdater FwUpdateManager
        {
            get { return _upgrader; }
        }
        #endregion

        #region Send Messages

        public void SendCmd_ReadConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadWho()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        #endregion

        #region IChMemMgr

        /// <summary>
        /// These events attach directly to the channel memory manager, so subscribing before a
        /// CONFIG reply has built it finds a null field.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add { _chMemWrManager.AllChMemRead += value; }
            remove { _chMemWrManager.AllChMemRead -= value; }
        }
        public event ActivityDoneEventHandler WrDone
        {
            add { _chMemWrManager.AllChMemWritten += value; }
            remove { _chMemWrManager.AllChMemWritten -= value; }
        }

        public event EventHandler Failed
        {
            add { _chMemWrManager.Failed += value; }
            remove { _chMemWrManager.Failed -= value; }
        }

        public bool WriteChMem(SeldeVo.ChMem ChMem, bool All = true)
        {
            return _chMemWrManager.WriteChMem(ChMem, All);
        }

        public bool WriteChMem(string file, bool All = true)
        {
            return _chMemWrManager.WriteChMem(file, All);
        }

        public bool ReadChMem(string file, bool All = true)
        {
            return _chMemWrManager.ReadChMem(file, All);
        }

        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true)
        {
            return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }

        public bool ReadChMem(bool All = true)
        {
            return _chMemWrManager.ReadChMem(All);
        }

        public bool ReadChNamesExp()
        {
            // Extended channel names are not available on this device; these members always throw.
            throw new System.Exception("Not supported by this device.");
        }

        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            throw new System.Exception("Not supported by this device.");
        }

        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            throw new System.Exception("Not supported by this device.");
        }

        public SeldeVo.ChMem ChMem
        {
            get 
            {
                return _chMemWrManager.ChMem; 
            }
        }
        #endregion

        #region IChMemProcessor

        public bool Running
        {
            // Like the other members in this region, these read from the manager and need a CONFIG
            // reply first.
            get { return _chMemWrManager.Running; }
        }

        public bool IsChNameExpSupported
        {
            get { return _chMemWrManager.IsChNameExpSupported; }
        }

        public bool IsChCompanderSupported
        {
            get { return _chMemWrManager.IsChCompanderSupported; }
        }

        public ChMem.ValidationData ChMemValidationData
        {
            get { return _chMemWrManager.ValidationData; }
        }

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }

        public void SendCmd_ReadGrHeader(int gr)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadGrHeader(gr);
        }

        public void SendCmd_ReadCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        }

        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        }

        public void SendCmd_ReadNCh(int gr, int ch)
        {
            // Channels must be read one at a time with SendCmd_ReadCh.
            throw new NotSupportedException("Mulpiple channels read not supported by MPR30-IEM.");
        }

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new System.Exception("Not supported by this device.");
        }
        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new System.Exception("Not supported by this device.");
        }
        #endregion

        #region ITunableDevice

        /// <summary>
        /// Channel frequency list
        /// </summary>
        public List<ITunableChannel> TunableChannels
        {
            // No tunable channel list is exposed; callers get null.
            get { return null; }
        }

        #endregion

        #region IWirelessControlDevice

        /// <summary>
        /// Synchronus groups
        /// </summary>
        public int SyncGroup
        {
            // Fixed at 100 and passed to the channel memory manager when it is built.
            get { return 100; }
        }
        #endregion

        /// <summary>
        /// Setting the sender wraps the transport sender twice, once for the processor and once for
        /// the receiver. Both use address _ad[0], so both reach the same node.
        /// </summary>
        public override Norberio.Transport.Sender Sender
        {
           set 
            {
                _sender = new NetV2CmdSender(value, _ad[0], _endianness, false);
                _rx.Sender = new NetV2CmdSender(value, _ad[0], _endianness, false);
            }
        }

        public Config Config
        {
            // Null until the first CONFIG reply with a valid payload size.
            get { return _config; }
        }
    }
}
