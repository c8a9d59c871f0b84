/*
 * SiProc talks to an MRK unit over NETv2 at a single big-endian base address and keeps its latest
 * reported state in the properties below. HandleRxMsg accepts only replies from this unit's
 * address. DecodeRxMsg fills the name, product version, real-time device list, booster and
 * temperature objects from them, the base class gets the bootloader version reply and any reply
 * not decoded here, and a data-changed notification follows. The command wrappers cast _sender to
 * the NetV2CmdSender built by the Sender setter. ExecBrowse queues the opening reads.
 */
using System;
using System.Collections.Generic;
using Norberio.Transport;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Common.Exceptions;
using Norberio.Common;

namespace SeldeVo.MRK9x0
{
    using Log = Norberio.Common.Log;

    #region Ausilliary Datatypes
    public enum OutSel { Line=0, Count=1};
    public enum OutType { Codec=0, AesEbu=1};
    public enum WordClk { None=0, ExtLocked=1, Int48KHz=2 };
    #endregion

    /// <summary>
    /// Processor for the MrkSiT and MrkSiR models, which the constructor passes to the base as its
    /// model list.
    /// </summary>
    public class SiProc : Processor
    {
        #region Properties

        /// <summary>
        /// Get the Name of the connected device
        /// </summary>
        public Name Name { get; protected set; }

        /// <summary>
        /// Get the Errors of the connected device
        /// </summary>
        public Errors Errors { get; private set; }

        /// <summary>
        /// Get the Events of the connected device
        /// </summary>
        public Events Events { get; private set; }

        /// <summary>
        /// Get the Booster Status and Control of the connected device
        /// </summary>
        public AbiasData Abias { get; private set; }

        /// <summary>
        /// Get the Temperature Status of the connected device
        /// </summary>
        public TempData Temp { get; private set; }

        /// <summary>
        /// Get the List of Real Time Devices enabled on MRK connected device
        /// </summary>
        public List<byte> RealTimeDevices { get; private set; }

        /// <summary>
        /// Filled when a successful BOOTVER reply is decoded in DecodeRxMsg, whereas BootloaderVer
        /// is read from DeviceData.
        /// </summary>
        virtual public Version ProductVer => _verMain;
        virtual public Version BootloaderVer => DeviceData.BLVer;

        #endregion

        #region Construction

        /// <summary>
        /// The single base address is wrapped in a one-element array, which is why the Sender
        /// setter later uses _ad[0].
        /// </summary>
        public SiProc(WDevice device, byte baseAd, WDevice.Device model) :
            base(device, Norberio.Physical.ConnectionData.ApplicationProtocol.NETv2, new byte[] { baseAd }, null, WDevice.Endianness.BigEndian, model,
                new List<WDevice.Device>() { WDevice.Device.MrkSiT, WDevice.Device.MrkSiR }, InquireFirstCommand.Id)
        {
            // The capacity given here is read back through Name.Size when SendCmd_WriteName builds
            // its request.
            Name = new Name(8);
            Errors = new Errors();
            Events = new Events();

            Abias = new AbiasData();
            Temp = new TempData();
            RealTimeDevices = new List<byte>();
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Returns true when this class or the base consumed the message. Decoding failures are
        /// reported through OnErrorResponse instead of being thrown to the caller.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            bool raiseEvt = true;

            NETv2Msg nmsg = msg as NETv2Msg;

            // Messages from other sources are ignored and the method returns false, so another
            // processor can take them.
            if (IsMsgForMe(nmsg.Header.Source) == true)
            {
                try
                {
                    raiseEvt = true;

                    // Returns false only for successful replies whose command is not in the decode
                    // switch, which is the signal to forward the message to the base.
                    handled = DecodeRxMsg(nmsg, out raiseEvt);
                    // The node keeps identity, serial, versions and who and drives the browse, so
                    // it also gets the bootloader version and every reply not decoded here.
                    if (!handled || (nmsg.ResponseCode == NetMsg.RespCode.OK && nmsg.Command == NETv2Msg.Cmd.BOOTVER))
                    {
                        // The "|| handled" keeps a BOOTVER reply counted as handled even if the
                        // base does not claim it, since _verMain was already set.
                        handled = base.HandleRxMsg(msg) || handled;
                    }

                    if (handled == true)
                    {
                        if (raiseEvt)
                        {
                            // Listeners get the command and subcommand bytes so they can tell
                            // which part of the state changed.
                            OnDataChanged((byte)nmsg.Command, (byte)nmsg.SubCommand);
                        }
                    }
                }
                catch (MsgPayloadSizeException x)
                {
                    Log.TraceException(x, "");

                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, x);
                }
                catch (Exception x)
                {
                    Log.TraceException(x, "");

                    OnErrorResponse(msg, Msg.ParseError.RAISED_EX, x);
                }
            }

            return handled;
        }

        /// <summary>
        /// For an OK response, known commands return true and unknown ones false. Any non-OK
        /// response is reported as an error and still returns true, so the caller does not pass it
        /// on to the base.
        /// </summary>
        private bool DecodeRxMsg(NETv2Msg msg, out bool raiseEvt)
        {
            bool handled = true;
            raiseEvt = true;

            handled = true;

            if (msg.ResponseCode == NetMsg.RespCode.OK)
            {
                switch (msg.Command)
                {
                    //0x00: System
                    case NETv2Msg.Cmd.BOOTVER:
                        // Parses the version from the start of the payload, using the device model
                        // of the owning device.
                        _verMain = Version.CreateFromPayload(false, msg.Payload, 0, _device.DeviceModel, true);

                        break;
                    // ERRORS and EVENTS replies are counted as handled here but not decoded, so
                    // the Errors and Events objects are not updated by this method.
                    case NETv2Msg.Cmd.ERRORS:
                        break;
                    case NETv2Msg.Cmd.EVENTS:
                        break;
                    // The name reply holds the unit name from the first payload byte.
                    case NETv2Msg.Cmd.NAME:
                        Name.SetFromPayload(msg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.AUTOSTATUS_SI:
                        //RealTimeDevices
                        RealTimeDevices.Clear();
                        // Each payload byte becomes one list entry. For example, a 3-byte payload
                        // gives 3 entries and an empty payload leaves the list empty. The Clear
                        // above keeps entries from an earlier reply from surviving.
                        for (var i = 0; i < msg.PayloadSize; i++)
                        {
                            RealTimeDevices.Add(msg.Payload[i]);
                        }

                        break;
                    case NETv2Msg.Cmd.ABIAS_SI:
                        // Throws MsgPayloadSizeException if the payload is shorter than one byte;
                        // HandleRxMsg catches it.
                        Abias.SetFromPayload(msg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.TEMP_SI:
                        Temp.SetFromPayload(msg.Payload, 0);
                        break;
                    default:
                        handled = false;
                        break;
                }
            }
            else
            {
                // Reported as UNHANDLED_CMD whatever the command was, because no payload is
                // decoded for failed responses.
                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
            }

            return handled;
        }

        #endregion

        #region CmdMessages

        //0x00: System

        /// <see cref="NetV2CmdSender.SendCmd_ReadBlVer"/>
        public void SendCmd_ReadBlVer()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadBlVer();
        }

        /// <see cref="NetV2CmdSender.SendCmd_ReadWho"/>
        public void SendCmd_ReadWho()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }
        /// <see cref="NetV2CmdSender.SendCmd_ReadErrors"/>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }
        /// <see cref="NetV2CmdSender.SendCmd_ReadEvents"/>
        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }


        //0x03: RWServ

        /// <see cref="NetV2CmdSender.SendCmd_ReadName"/>
        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        /// <see cref="NetV2CmdSender.SendCmd_WriteName"/>
        public void SendCmd_WriteName(string name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        //0x06: Power

        /// <see cref="NetV2CmdSender.SendCmd_ReadAbias"/>
        public void SendCmd_ReadAbias()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadAbias();
        }



        /// <see cref="NetV2CmdSender.SendCmd_WriteAbias"/>
        public void SendCmd_WriteAbias(bool enBoostA, bool enBoostB)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteAbias(enBoostA, enBoostB);
        }

        //0x08: Temperature
        /// <see cref="NetV2CmdSender.SendCmd_ReadTempSi"/>
        public void SendCmd_ReadTempSi()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTempSi();
        }

        //0x10: NET

        /// <see cref="NetV2CmdSender.SendCmd_ReadAutostatusSi"/>
        internal void SendCmd_ReadAutostatusSi()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadAutostatusSi();
        }

        /// <see cref="NetV2CmdSender.SendCmd_WriteAutostatusSi"/>
        internal void SendCmd_WriteAutostatusSi(List<byte> devices)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteAutostatusSi(devices);
        }

        /// <see cref="NetV2CmdSender.SendCmd_ReadStatus"/>
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus();
        }


        /// <summary>
        /// Queues requests in a fixed order. Open with the password comes first unless the mode is
        /// Cache, then the base browse, then the Easy-mode reads. The who request goes last in
        /// every mode. Only Easy adds reads of its own, and their replies land in Name, Temp, Abias
        /// and RealTimeDevices.
        /// </summary>
        protected override void ExecBrowse()
        {
            if (_browseData.Mode != WDevice.BrowsingMode.Cache)
            {
                SendCmd_Open(_browseData.Password);
            }
            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Easy:
                    SendCmd_ReadName(); 
                    SendCmd_ReadTempSi();
                    SendCmd_ReadAbias();
                    SendCmd_ReadAutostatusSi();
                    break;
                case WDevice.BrowsingMode.Normal:
                    break;
                case WDevice.BrowsingMode.Full:
                    break;
                case WDevice.BrowsingMode.Cache:
                    break;
                case WDevice.BrowsingMode.Grfx:
                    break;
                case WDevice.BrowsingMode.Ctrl:
                    break;
            }


            SendCmd_ReadWho();
        }

        public override Sender Sender
        {
            set
            {
                // Setting Sender replaces any previous sender. The new one is tied to the first
                // base address and this processor's endianness, and every SendCmd wrapper depends
                // on this type for its cast.
                _sender = new NetV2CmdSender(value, _ad[0],_endianness);
            }
        }

        #endregion

        #region Special data types

        /// <summary>
        /// Ausiliary data type for Booster Status and Control
        /// </summary>
        public class AbiasData : ISetFromPayload
        {
            /// <summary>
            /// One byte carries both boosters: the low nibble is booster A and the high nibble is
            /// booster B, with the same four-bit layout in each.
            /// </summary>
            internal const int PAYLOAD_SIZE = 1;

            #region Data Types
            public class Data
            {
                #region Properties
                public bool BoosterOn { get; internal set; }
                public bool BoosterOnFromRemote { get; internal set; }
                public bool BoosterOk { get; internal set; }
                public bool CurrentOk { get; internal set; }
                #endregion
            }
            #endregion

            #region Properties
            public Data BoosterA { get; private set; }
            public Data BoosterB { get; private set; }
            #endregion

            #region Construction

            public AbiasData()
            {
                BoosterA = new Data();
                BoosterB = new Data();
            }

            #endregion

            #region ISetFromPayload

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("AbiasData: null payload data.");
                }
                // Checks that at least one byte remains at index.
                if ((data.Length - index) < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("AbiasData: invalid payload data length.");
                }

                byte tmp;

                // Masking keeps booster A's nibble. For example, 0x35 gives 0x5, so BoosterOn and
                // BoosterOk are true and BoosterOnFromRemote and CurrentOk are false.
                tmp = (byte)(data[index] & 0x0F);

                BoosterA.BoosterOn = (tmp & 0x01) != 0;
                BoosterA.BoosterOnFromRemote = (tmp & 0x02) != 0;
                BoosterA.BoosterOk = (tmp & 0x04) != 0;
                BoosterA.CurrentOk = (tmp & 0x08) != 0;

                // Shifting the high nibble down lets the same bit tests be used. For 0x35 this
                // gives 0x3, so booster B has BoosterOn and BoosterOnFromRemote set.
                tmp = (byte)((data[index] & 0xF0) >> 4);
                
                BoosterB.BoosterOn = (tmp & 0x01) != 0;
                BoosterB.BoosterOnFromRemote = (tmp & 0x02) != 0;
                BoosterB.BoosterOk = (tmp & 0x04) != 0;
                BoosterB.CurrentOk = (tmp & 0x08) != 0;
            }

            #endregion
        }

        /// <summary>
        /// Ausiliary data type for Temperature Status
        /// </summary>
        public class TempData : ISetFromPayload
        {
            /// <summary>
            /// Two bytes are expected: a signed temperature followed by a fan flag byte.
            /// </summary>
            internal const int PAYLOAD_SIZE = 2;
            #region Properties
            public int Temperature;
            public bool Fan1Active { get; private set; }
            public bool Fan1Error { get; private set; }
            public bool Fan2Active { get; private set; }
            public bool Fan2Error { get; private set; }
            #endregion

            #region ISetFromPayload

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("TempData: null payload data.");
                }
                // Needs two bytes from index onward, because index+1 is read below.
                if ((data.Length - index) < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("TempData: invalid payload data length.");
                }

                // The sbyte cast lets the byte encode values below zero. For example, 0xF6 becomes
                // -10, while 0x2D stays 45.
                Temperature = (sbyte)data[index];

                byte tmp;
                tmp = data[index+1];

                // Only the low four bits are used: bits 0 and 1 for fan 1 (active, error) and bits
                // 2 and 3 for fan 2. For example, 0x05 means both fans are active with no errors,
                // and the upper nibble is ignored.
                Fan1Active = (tmp & 0x01) != 0;
                Fan1Error = (tmp & 0x02) != 0;
                Fan2Active = (tmp & 0x04) != 0;
                Fan2Error = (tmp & 0x08) != 0;
            }

            #endregion
        }

        #endregion
    }
}
