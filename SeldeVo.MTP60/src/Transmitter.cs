/*
 * Models one transmitter channel of a processor and keeps its data list Parameters (name, tune
 * group, tune channel, frequency) in step with the device by sending read and write requests
 * through the inherited sender. HandleRxMsg takes replies addressed from this channel. On a
 * tuned-channel reply it raises TunedChannelParameterChanged, re-reads group and channel at once,
 * and starts a timer that re-reads the frequency two seconds later. Parameters can be replaced
 * with SetParameters. AttachParametersPropertyChangedEvent subscribes to the entries of whatever
 * Parameters holds at that moment, so it belongs after the replacement.
 */
using System;
using System.Timers;
using Brarolio.Core.DataList;
using Norberio.Common;
using Norberio.Protocol;

using SeldeVo.MTP61;

namespace SeldeVo.MTP60
{
    using Log = Norberio.Common.Log;
    using Common = Norberio.Common;
    using Protocol = Norberio.Protocol;

    public class Transmitter : Channel, ITunableChannel, INamedChannel
    {
        /// <summary>
        /// Used here only to look up the device model's commercial name when logging exceptions.
        /// </summary>
        private Proc _proc;

        public Parameters Parameters { get; private set; }

        public TxStatus Status { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }

        readonly Timer _tmrReadTunedFreq;
        public event EventHandler TunedChannelParameterChanged;

        public Transmitter(Proc proc, byte ad, WDevice.Endianness endianness) : base(ad, endianness)
        {
            _proc = proc;
            
            Status = new TxStatus(_endianness);
            Errors = new Errors();
            Events = new Events();

            // Interval is in milliseconds. The Elapsed handler stops the timer on its first tick,
            // so each Start yields one delayed frequency read.
            _tmrReadTunedFreq = new Timer { Interval = 2000 };
            _tmrReadTunedFreq.Elapsed += OnTmrReadTunedFreq_Elapsed;
            
            Parameters = new Parameters();
        }

        internal void SetParameters(Parameters parameters)
        {
            Parameters = parameters;
        }

        internal void AttachParametersPropertyChangedEvent()
        {
            // Only the Name, FreqMHz and TuneGroup entries are subscribed. A change to the
            // TuneChannel entry alone raises nothing through this path.
            Parameters[(uint)TransmitterParameterIndex.Name].PropertyChanged += TuneChannel_PropertyChanged;
            Parameters[(uint)TransmitterParameterIndex.FreqMHz].PropertyChanged += TuneChannel_PropertyChanged;
            Parameters[(uint)TransmitterParameterIndex.TuneGroup].PropertyChanged += TuneChannel_PropertyChanged;
        }

        void TuneChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnTunedChannelParameterChanged();
        }

        #region Handling messages by group

        public override bool HandleRxMsg(Norberio.Protocol.Msg msg)
        {
            // Messages whose source is not this channel's Address skip all parsing and return this
            // initial true.
            Boolean parsed = true;
            
            var nmsg = msg as NETv21Msg;
            if (nmsg.Header.Source == Address)
            {
                try
                {
                    switch (nmsg.Header.Group)
                    {
                        #region First response processing: Status

                        // Ping needs no payload handling but counts as parsed, so it still raises
                        // OnDataChanged below.
                        case (int)NETv21Msg.Group.System:
                            switch (nmsg.Header.Command)
                            {
                                case (int)NETv21Msg.Command.System_Ping:
                                    parsed = true;
                                    break;

                                default:
                                    parsed = false;
                                    break;
                            }
                            break;

                        #endregion First response processing: Status


                        #region RSP command

                        case (int)NETv21Msg.Group.Control:
                            if (nmsg.Header.Command == (int)NETv21Msg.Command.Control_TunedCh)
                            {
                                this.TunedChannel.SetFromPayload(((Norberio.Protocol.NetMsg)nmsg).Payload, 0);

                                // Update parameters
                                OnTunedChannelParameterChanged();
                                // Group and channel are re-read at once; the frequency read is
                                // deferred to the timer started next.
                                _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.TuneGroup]);
                                _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.TuneChannel]);

                                _tmrReadTunedFreq.Start();
                            }
                            else
                            {
                                parsed = false;
                            }
                            break;

                        #endregion RSP command

                        default:
                            parsed = false;
                            break;
                    }

                    // Only handled group/command pairs raise the data-changed notification;
                    // unknown ones return false without it.
                    if (parsed)
                    {
                        OnDataChanged((NETv21Msg.Group)nmsg.Header.Group, (NETv21Msg.Command)nmsg.Header.Command);
                    }
                }
                catch (Common.Exceptions.MsgPayloadSizeException e)
                {
                    // A payload-size mismatch is reported as WRONG_PAYLOAD_SIZE and any other
                    // exception as RAISED_EX. In either case parsed keeps the value it had when
                    // the throw happened.
                    Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(nmsg, Protocol.Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(nmsg, Protocol.Msg.ParseError.RAISED_EX, e);
                }
            }

            return parsed;
        }

        #endregion Handling messages by group


        #region Recurrent commands for cyclic read.

        /// <summary>
        /// Reads the four identifying entries in a fixed order: name, group, channel, then
        /// frequency.
        /// </summary>
        internal void BrowseIdentify()
        {
            _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.Name]);

            _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.TuneGroup]);
            _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.TuneChannel]);
            
            _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.FreqMHz]);
        }

        /// <summary>
        /// Asks for the tuned channel with a protocol command, then queues a data-list read for
        /// every entry currently in Parameters.
        /// </summary>
        internal void Browse()
        {
            SendCmd_ReadTuneCh();
            
            foreach (var x in Parameters.Values)
            {
                _sender.SendCmd_DataListReadData(x);
            }
        }

        #endregion Recurrent commands for cyclic read.


        #region 'Set' commands and 'Get' accessors

        /// <summary>
        /// Updates local copy with new status
        /// </summary>
        private void UpdateStatus(byte[] data, int index)
        {
            Status.SetFromPayload(data, index);
        }

        /// <summary>
        /// Updates local copy with new status
        /// Invokes data notify event if requested.
        /// </summary>
        internal int SetStatus(byte[] data, int index, Boolean raiseEvt)
        {
            UpdateStatus(data, index);

            if (raiseEvt)
            {
                OnDataChanged(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext);
            }

            return 2;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the inherited sender is a NetV2CmdSender.
        /// The other cast-based senders below share this requirement.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadTuneFreq()
        {
            _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.FreqMHz]);
        }

        public void SendCmd_WriteTuneFreq(double freq)
        {
            // The value is converted from MHz to whole hertz, for example 518.025 becomes
            // 518025000. For this reason the getters below read the FreqMHz entry as FreqHz.
            _sender.SendCmd_DataListWriteData(Parameters[(uint)TransmitterParameterIndex.FreqMHz], Math.Round(freq * 1000000, 0));
        }


        public Name Name
        {
            get
            {
                // Each access builds a new Name from the entry's current string, so changing the
                // returned object does not alter Parameters.
                return new Name(12) { Value = Parameters[(uint)TransmitterParameterIndex.Name].GetStringValue() };
            }
        }

        public TunedChannel TunedChannel
        {
            get
            {
                // Each access builds a fresh object by truncating the entries' double values to
                // int. A stored 518025000.0 gives FreqHz 518025000.
                return new TunedChannel(_endianness)
                {
                    Group = (int)Parameters[(uint)TransmitterParameterIndex.TuneGroup].GetDoubleValue(),
                    Channel = (int)Parameters[(uint)TransmitterParameterIndex.TuneChannel].GetDoubleValue(),
                    FreqHz = (int)Parameters[(uint)TransmitterParameterIndex.FreqMHz].GetDoubleValue()
                };
            }
        }

        public TunedFreq TunedFreq
        {
            get
            {
                return new TunedFreq(_endianness)
                {
                    FreqHz = (int)Parameters[(uint)TransmitterParameterIndex.FreqMHz].GetDoubleValue()
                };
            }
        }




        public void SendCmd_WriteName(string name)
        {
            _sender.SendCmd_DataListWriteData(Parameters[(uint)TransmitterParameterIndex.Name], name);
        }

        public void SendCmd_ReadTuneCh()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        #endregion 'Set' commands and 'Get' accessors

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }

        private void OnTunedChannelParameterChanged()
        {
            TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Event Handler

        /// <summary>
        /// Stopping first keeps the timer from repeating on its AutoReset default. The Elapsed
        /// handler runs on a thread-pool thread, not on the thread that started the timer.
        /// </summary>
        private void OnTmrReadTunedFreq_Elapsed(object sender, ElapsedEventArgs e)
        {
            _tmrReadTunedFreq.Stop();

            _sender.SendCmd_DataListReadData(Parameters[(uint)TransmitterParameterIndex.FreqMHz]);
        }

        #endregion Event Handler


    }
}
