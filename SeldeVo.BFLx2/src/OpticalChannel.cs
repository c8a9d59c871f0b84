using System;
using System.Collections.Generic;
using Brarolio.Core.DataList;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.Extensions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.BFLx2
{
    using Log = Norberio.Common.Log;

    /// <summary> Class to manage an optical channel </summary>
    public class OpticalChannel : Channel
    {
        /// <summary>
        /// Processor that owns this channel, used for logging the device name.
        /// </summary>
        protected Proc _proc;

        /// <summary> The channel number </summary>
        public int Index { get; private set; }

        /// <summary> The label is used to address the channel and is equal to A, B, C... </summary>
        public String Label { get; private set; }

        protected String _wavelength = String.Empty;

        /// <summary> Payload unique ID </summary>
        public ID ID { get; private set; } = new ID();

        /// <summary> Parameters to be confiugured by user </summary>
        public Parameters UserParameters { get; internal set; } = new Parameters();

        /// <summary> Read only diagnostic parameters </summary>
        public Parameters DiagnosticParameters { get; internal set; } = new Parameters();

        /// <summary> The link type </summary>
        public RfType Type { get; internal set; }                 

        /// <summary> The errors of the channel </summary>
        public Errors Errors { get; private set; }       

        /// <summary> The events of the channel </summary>
        public Events Events { get; private set; }           

        /// <summary> The serial number of the channel </summary>
        public Name SerialBoard { get; private set; }   

        /// <summary> User defined name of the link </summary>
        public String Name { get { return UserParameters[0xc8].GetStringValue(); } } // "lk_name"

        /// <summary> The gain of the link </summary>
        public Double Gain { get { return UserParameters[0xca].GetDoubleValue(); } } // "lk_gain"

        /// <summary> Indicate if booster was requested ON or OFF weather if its in ACT mode or not </summary>
        public bool IsBoosterOn { get { return  UserParameters[0xc9].GetBoolean(); }} // "lk_dbstr"


        /// <summary> Indicate if booster is ON and ACT mode was selected </summary>
        public bool IsBoosterActive
        {
            get
            {
                if (!IsBoosterOn)
                    return false;

                // A null Mode is not Ant, so an unreadable mode gives false.
                return Mode == RfMode.Ant;
            }
        }

        /// <summary> To indicate if the optical channel is ON, it should be overridden in RX class to return FE power state</summary>
        public virtual Boolean IsOn { get { return true; } }

        /// <summary> The RF mode </summary>
        public RfMode? Mode { get {
                // Returns null when the parameter is missing or cannot be read as an integer.
                try
                {
                    return (RfMode)UserParameters[0xcb].GetInt(); // "lk_mod"
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary> The wavelength of the channel </summary>
        public virtual string WaveLength => _wavelength;

        internal OpticalChannel(Proc proc, int index, byte address, WDevice.Endianness endianness)
            : base(address, endianness)
        {
            _proc = proc;
            Index = index;
            // Index 0 gives "A", 1 gives "B", and so on.
            Label = ((Char)(65 + (UInt16)Index)).ToString();
            Errors = new Errors();
            Events = new Events();
            SerialBoard = new Name(24);
        }

        public override bool HandleRxMsg(Msg msg)
        {
            bool result = true;

            // Expects a NETv21Msg; any other type makes v21msg null and the next line throws.
            NETv21Msg v21msg = msg as NETv21Msg;

            // Messages from other addresses are ignored and still report true.
            if (v21msg.Header.Source == Address)
            {
                try
                {
                    if (v21msg.Header.Group == (byte)NETv21Msg.Group.System)
                    {
                        switch ((NETv21Msg.Command)v21msg.Header.Command)
                        {
                            // Accepted as handled with no data, so it still raises a data change.
                            case NETv21Msg.Command.System_Status:
                                break;

                            case NETv21Msg.Command.System_Error:
                                if (v21msg.PayloadSize < 1) throw new MsgPayloadSizeException("Invalid payload size for channel errors");
                                Errors.SetFromPayload(v21msg.Payload, 0);
                                break;

                            case NETv21Msg.Command.System_Event:
                                Events.SetFromPayload(v21msg.Payload, 0);
                                // A configuration change event makes the channel read all its user
                                // parameters again.
                                if (Events.Codes.Contains(Events.Code.PAR_MODIFIED)) Browse(); // The group config was modified, re-read it!
                                break;

                            case NETv21Msg.Command.System_Id:
                                ID.SetFromNetv2Payload(v21msg.Payload, 0);
                                break;

                            case NETv21Msg.Command.System_SerialAux:
                                SerialBoard.SetFromPayload(v21msg.Payload, 0);
                                break;

                            default:
                                result = false;
                                break;
                        }
                    }
                    else
                    {
                        result = false;
                    }

                    // Listeners are told only about commands that were decoded without an
                    // exception.
                    if (result) OnDataChanged((NETv21Msg.Group)v21msg.Header.Group, (NETv21Msg.Command)v21msg.Header.Command);
                }
                catch (MsgPayloadSizeException ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(v21msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(v21msg, Msg.ParseError.RAISED_EX, ex);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Keeps only parameters for this channel index; the first entry for an id wins and later
        /// duplicates are ignored.
        /// </summary>
        internal virtual void SetUserParameters(IEnumerable<KeyValuePair<uint, Parameter>> parameters)
        {
            foreach (KeyValuePair<uint, Parameter> kvp in parameters)
            {
                if (kvp.Value.Index == Index)
                {
                    uint id = (uint)kvp.Value.ID;

                    if (!UserParameters.ContainsKey(id))
                    {
                        UserParameters.Add(id, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Same filtering as user parameters: this channel index only, first entry per id kept.
        /// </summary>
        internal void SetDiagnosticParameters(IEnumerable<KeyValuePair<uint, Parameter>> parameters)
        {
            foreach (KeyValuePair<uint, Parameter> kvp in parameters)
            {
                if (kvp.Value.Index == Index)
                {
                    uint id = (uint)kvp.Value.ID;

                    if (!DiagnosticParameters.ContainsKey(id))
                    {
                        DiagnosticParameters.Add(id, kvp.Value);
                    }
                }
            }
        }

        //Reads the ID of the laser channel (belonging to SN of the device)
        internal void BrowseIdentify() 
        {
            // Failures are only logged, so identification does not stop a browse.
            try
            {
                //Read laser link name
                _sender.SendCmd_DataListReadData(UserParameters[0xc8]); //lk_name
            }
            catch(Exception ex)
            {
                Log.TraceException(ex,"");
            }
        }
        //Read device data
        internal void BrowseBoardData()
        {
            _sender.SendCmd_ReadID();
            SendCmd_ReadSerialAux();
        }

        internal void Browse()
        {
            // Sends one read per user parameter; the answers arrive as separate messages.
            foreach (Parameter p in UserParameters.Values)
            {
                _sender.SendCmd_DataListReadData(p);
            }
        }

        internal void ReadDiagnostic()
        {
            foreach (Parameter p in DiagnosticParameters.Values)
            {
                _sender.SendCmd_DataListReadData(p);
            }
        }

        /// <summary> Reads this channel's status chunk (command, length, payload) and returns the bytes used </summary>
        internal virtual int SetStatus(byte[] data, int index)
        {
            return data[index + 1] + 2;
        }

        public void SendCmd_ReadErrors()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadErrors();
        }
        public void SendCmd_ReadEvents()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadEvents();
        }
        public void SendCmd_ReadSerialAux()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadSerialAux();
        }
    }
}
