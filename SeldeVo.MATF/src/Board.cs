/*
 * Represents one addressed board of a MATF device: it holds the board's identity data (ID, serial
 * number, auxiliary serial), parses NETv21 replies addressed to it, and writes its configuration
 * to XML. Browse sends read requests for ID, serial and auxiliary serial, and the replies come
 * back through HandleRxMsg, which fills ID, Serial and OlBoard. HandleRxMsg also passes alarm
 * state and alarm queue payloads to the parent processor's AlarmManager. ReadAlarmsState asks for
 * one alarm state per alarm type in that manager's descriptor. Slot and InterconnectionBoard build
 * on this class.
 */
using System;
using Norberio.Common;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common.Exceptions;
using Norberio.Common.Data;
using SeldeVo.MATF;
using SeldeVo.Alarms;
using System.Xml.Linq;
using SeldeVo.MATF.Data;
using static SeldeVo.WDevice;

namespace SeldeVo.MATF
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Define all the common point the MATF devices boards
    /// </summary>
    public abstract class Board : Channel, IDeviceSaveConfig
    {
        #region Public control
        /// <summary>
        /// Decides whether NodeSaveConfig writes the identity attributes; Slot sets it from its
        /// constructor argument.
        /// </summary>
        public Data.SlotDetectionState SlotDetectionState { get; internal set; }
        #endregion

        #region Protected and private control
        /// <summary>
        /// Gives access to the AlarmManager, the device model used in log entries, and the
        /// application message sender used by subclasses.
        /// </summary>
        protected Proc ParentProcessor { get; set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentProcessor"></param>
        /// <param name="ad"></param>
        /// <param name="endianness"></param>
        /// <param name="label"></param>
        protected Board(Proc parentProcessor, byte ad, Endianness endianness, string label) : base(ad, endianness)
        {
            ParentProcessor = parentProcessor;
            // The label is passed to AlarmManager.SetState with every alarm payload, and
            // NodeSaveConfig writes it as the Name attribute.
            Label = label;
        }

        #region Properties
        #region KMFT specific

        public string BoardName { get; protected set; }
        public string Label { get; private set; }
        public ID ID { get; private set; } = new ID();
        /// <summary>
        /// Falls back to an empty string when ID is null, so callers never get a null model.
        /// </summary>
        public string Model => ID?.Model ?? string.Empty;
        public Serial Serial { get; private set; } = new Serial();
        public Name OlBoard { get; private set; } = new Name(24);

        #endregion

        #endregion
        #region Behavior

        /// <summary>
        /// Returns true when the message is addressed to this board and its group and command are
        /// recognised here, and false otherwise, which lets Slot try its own commands after this
        /// one.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool rc = true;
            // The header is read without a null check, so the message is expected to be a
            // NETv21Msg.
            NETv21Msg rxMsg = msg as NETv21Msg;
            // Only messages whose source is this board's address are handled; anything else
            // returns false without being parsed.
            if (rxMsg.Header.Source == Address)
            {
                try
                {
                    switch ((NETv21Msg.Group)rxMsg.Header.Group)
                    {
                        case NETv21Msg.Group.System:
                            switch ((NETv21Msg.Command)rxMsg.Header.Command)
                            {
                                case NETv21Msg.Command.System_Id:
                                    // Replies to the SendCmd_ReadID request that Browse sends; the
                                    // payload is parsed from offset 0.
                                    ID.SetFromNetv2Payload(rxMsg.Payload, 0);
                                    break;
                                case NETv21Msg.Command.System_Serial:
                                    Serial.SetFromPayload(rxMsg.Payload, 0);
                                    break;
                                case NETv21Msg.Command.System_SerialAux:
                                    // Replies to SendCmd_ReadSerialAux; the text goes into the
                                    // 24-character OlBoard name.
                                    OlBoard.SetFromPayload(rxMsg.Payload, 0);
                                    break;
                                default:
                                    rc = false;
                                    break;
                            }
                            break;
                        case NETv21Msg.Group.Alarm:
                            switch ((NETv21Msg.Command)rxMsg.Header.Command)
                            {
                                case NETv21Msg.Command.Alarms_Reset:
                                    // A reset reply is accepted with no state change, but it still
                                    // counts as handled, so OnDataChanged is raised for it.
                                    break;
                                case NETv21Msg.Command.Alarms_State:
                                    // An empty alarm payload is skipped, yet the message still
                                    // counts as handled.
                                    if (rxMsg.PayloadSize > 0)
                                    {
                                        int startIndex = 0;
                                        // Passes the sender's address and this board's label with
                                        // the payload from offset 0; the final false separates a
                                        // state reply from the queue reply below, which passes
                                        // true.
                                        ParentProcessor.AlarmManager.SetState(rxMsg.Header.Source, Label, rxMsg.Payload, ref startIndex, false);
                                    }
                                    break;
                                case NETv21Msg.Command.Alarms_Queue:
                                    if (rxMsg.PayloadSize > 0)
                                    {
                                        int startIndex = 0;
                                        ParentProcessor.AlarmManager.SetState(rxMsg.Header.Source, Label, rxMsg.Payload, ref startIndex, true);
                                    }
                                    break;
                                default:
                                    rc = false;
                                    break;
                            }
                            break;
                        default:
                            rc = false;
                            break;
                    }
                    // Listeners are notified only for recognised commands, after the payload has
                    // been stored.
                    if (rc)
                    {
                        OnDataChanged((NETv21Msg.Group)(int)rxMsg.Header.Group, (NETv21Msg.Command)(int)rxMsg.Header.Command);
                    }
                }
                catch (MsgPayloadSizeException ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(ParentProcessor.Parent.DeviceModel));
                    OnErrorResponse(rxMsg, NETv21Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(ParentProcessor.Parent.DeviceModel));
                    OnErrorResponse(rxMsg, NETv21Msg.ParseError.RAISED_EX, ex);
                }
            }
            else
            {
                rc = false;
            }
            return rc;
        }

        /// <summary>
        /// Only sends the three read requests; the results arrive later through HandleRxMsg.
        /// </summary>
        internal virtual void Browse()
        {
            SendCmd_ReadID();
            SendCmd_ReadSerial();
            SendCmd_ReadSerialAux();
        }

        /// <summary>
        /// Does nothing when no sender is attached; otherwise the sender must be a NetV21CmdSender
        /// at run time, or the cast throws InvalidCastException.
        /// </summary>
        internal void SendCmd_ReadAlarmQueue()
        {
            if (_sender == null)
            {
                return;
            }
            ((NetV21CmdSender)_sender).SendCmd_ReadAlarmQueue();
        }

        /// <summary>
        /// Unlike the alarm commands, this one does not check for a missing sender.
        /// </summary>
        private void SendCmd_ReadSerial()
        {
            _sender.SendCmd_ReadSerial();
        }

        private void SendCmd_ReadSerialAux()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadSerialAux();
        }

        private void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        /// <summary>
        /// The type byte selects one alarm type; ReadAlarmsState passes each descriptor code
        /// truncated to a byte.
        /// </summary>
        public void SendCmd_ReadAlarmState(byte type)
        {
            if (_sender == null)
            {
                return;
            }
            ((NetV21CmdSender)_sender).SendCmd_ReadAlarmState(type);
        }

        /// <summary>
        /// Sends one SendCmd_ReadAlarmState per alarm type in the descriptor, and sends nothing
        /// when the processor or the descriptor is null.
        /// </summary>
        protected void ReadAlarmsState()
        {
            var alarmManager = ParentProcessor;
            if (alarmManager is not null)
            {
                if (alarmManager.AlarmManager.Descriptor is not null)
                {
                    foreach (var at in alarmManager.AlarmManager.Descriptor.AlarmTypes)
                    {
                        SendCmd_ReadAlarmState((byte)at.Code);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Appends one Config element to root with the board name, label and detection state.
        /// </summary>
        public void NodeSaveConfig(XElement root)
        {
            XElement config = new XElement("Config");
            config.Add(new XAttribute("Board", BoardName));
            config.Add(new XAttribute("Name", Label));
            config.Add(new XAttribute("State", SlotDetectionState));
            // Identity attributes are written only for a detected board, because ID, Serial and
            // OlBoard are filled only from that board's replies.
            if(SlotDetectionState == Data.SlotDetectionState.Detected)
            {
                config.Add(new XAttribute("Model", ID.Model));
                config.Add(new XAttribute("Serial", Serial.ToString()));
                config.Add(new XAttribute("OLBoard", OlBoard.ToString()));
                // Each field is padded to two digits, so HWClass 3 and HWRev 7 give "03.07".
                config.Add(new XAttribute("HW_Rev", $"{ID.HWClass:D02}.{ID.HWRev:D02}"));
            }
            root.Add(config);
        }

    }
}
