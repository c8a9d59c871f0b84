/*
 * Drives the MPA221 main processor. It builds one RfTx per transmit set, gives the unit and each
 * set its own NETv2 command sender, and routes every reply to a set by its source address.
 * Unit-level replies are decoded through SetUnitData and the power table here. Errors and events
 * are passed to the set that sent them, and anything else falls to that set and then to the base
 * processor. Browsing only queues reads, and their replies return through HandleRxMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MPA221
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MPA221 (NETv2, big-endian): its two transmit sets answer on addresses
    /// 0 and 1, the unit itself on address 0. Replies are routed by source address to the
    /// transmit set; errors and events are decoded here and handed to the set that sent them.
    /// </summary>
    public partial class FSProc : Processor
    {
        public enum TX
        {
            TX1 = 0,
            TX2 = 1,
        }

        internal List<RfTx> Transmitters { get; } = new List<RfTx>();

        /// <summary>
        /// Power levels the unit can be set to, from PWR / PWR_SET_ENUM.
        /// </summary>
        public PwrTable PwrTable { get; private set; }

        public FSProc(MPA221 device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0, 1 }, new List<DeviceMemory>(), WDevice.Endianness.Big, WDevice.Device.MPA221)
        {
            PwrTable = new PwrTable(_endianness);
            InitUnitData();
            // Sets are added in TX order, so Transmitters[(int)TX.TX1] is the first set, which the
            // unit's Errors property reads.
            Transmitters.Add(new RfTx(device, _ad[(int)TX.TX1]));
            Transmitters.Add(new RfTx(device, _ad[(int)TX.TX2]));
        }

        public override Sender Sender
        {
            set
            {
                // Unit commands go out on the first address, while each transmit set gets a sender
                // for its own address. A null value clears every sender.
                _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
                foreach (var tx in Transmitters)
                    tx.Sender = (value == null) ? null : new NetV2CmdSender(value, tx.Address, _endianness);
            }
        }

        public override List<Channel> Channels => Transmitters.Cast<Channel>().ToList();

        /// <summary>
        /// The power table has no frequency bands: the highest level read from it is allowed on
        /// every frequency (0 until the table is read).
        /// </summary>
        public int GetMaxPowerOnFreq(int freqHz)
        {
            return PwrTable.MaxPower;
        }

        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv2Msg;
            if (netMsg == null || !IsMsgForMe(netMsg.Header.Source))
                return false;
            var tx = Transmitters.First(t => t.Address == netMsg.Header.Source);
            // A negative response is not decoded here. The transmit set at that address handles
            // and reports it, outside the try block.
            if (!NetMsg.IsPositiveResponse(netMsg.ResponseCode))
                return tx.HandleRxMsg(netMsg);

            try
            {
                switch (netMsg.Command)
                {
                    case NETv2Msg.Cmd.ERRORS:
                        tx.SetErrors(netMsg.Payload, 0);
                        return true;
                    case NETv2Msg.Cmd.EVENTS:
                        tx.SetEvents(netMsg.Payload, 0);
                        return true;
                    case NETv2Msg.Cmd.APPVER:
                    case NETv2Msg.Cmd.PWR_SUPPLY:
                    case NETv2Msg.Cmd.CONFIG:
                    case NETv2Msg.Cmd.TEMP:
                    case NETv2Msg.Cmd.V_MONITOR:
                    case NETv2Msg.Cmd.CURRENT:
                    case NETv2Msg.Cmd.DISPLAY:
                    case NETv2Msg.Cmd.LOCK:
                    case NETv2Msg.Cmd.PWR_LIMIT:
                        // When SetUnitData returns false for a sub-command it does not hold, the
                        // break lets the message fall back to the set and then to the base class.
                        if (!SetUnitData(netMsg))
                            break;
                        OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                        return true;
                    case NETv2Msg.Cmd.PWR:
                        // Only the PWR_SET_ENUM reply fills the power table, and its parsing
                        // starts at payload offset 1. A payload larger than the table size is read
                        // as the whole table, and a shorter one as a single entry.
                        if (netMsg.SubCommand != NETv2Msg.SubCmd.PWR_SET_ENUM)
                            break;
                        // The whole table, or one entry (index, level) of it.
                        if (netMsg.PayloadSize > PwrTable.PAYLOAD_SIZE)
                            PwrTable.SetFromPayload(netMsg.Payload, 1);
                        else
                            PwrTable.SetFromPayload2(netMsg.Payload, 1);
                        OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                        return true;
                }
                return tx.HandleRxMsg(netMsg) || base.HandleRxMsg(netMsg);
            }
            catch (MsgPayloadSizeException ex)
            {
                // A payload of the wrong size is logged and reported as an error response, but the
                // message still counts as handled.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            return true;
        }

        protected override void ExecBrowse()
        {
            base.ExecBrowse();
            // Firmware upgrade mode adds no reads, and identify mode reads only the set names.
            // Every other mode reads the power table, the unit's data and then each set. All modes
            // end with the who read.
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.FwUpgrade:
                    break;
                case WDevice.BrowsingMode.Identify:
                    foreach (var tx in Transmitters)
                        tx.SendCmd_ReadName();
                    break;
                default:
                    ((NetV2CmdSender)_sender).SendCmd_ReadPwrSetEnum();
                    BrowseUnit();
                    foreach (var tx in Transmitters)
                        tx.Browse();
                    break;
            }
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        public override void SaveAllParameters()
        {
            // Saving is requested set by set, with one command on each set's own sender.
            foreach (var tx in Transmitters)
                tx.SendCmd_SaveParam();
        }
    }
}
