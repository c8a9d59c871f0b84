/*
 * Transmitter holds the transmitting channel's state for an RPU500 processor. HandleRxMsg accepts
 * only tuned-channel notices from its own address. On one, it notifies listeners, reads group and
 * channel at once, and starts a 2 s timer that reads the frequency. Every System command is left
 * unacked, and status is fed in through SetStatus. Parameter reads go through
 * SendCmd_DataListReadData, which skips parameters the product version does not support.
 * CanFreqBeTuned weighs a frequency against the receiver's power and tuning.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using SeldeVo.DataList;
using System;
using System.Timers;

namespace SeldeVo.RPU500
{
    using Log = Norberio.Common.Log;

    public class Transmitter : Channel, ITunableChannel, INamedChannel
    {
        private Proc _proc;

        /// <param name="ad"></param>
        /// <param name="endianness"></param>
        public Transmitter(Proc proc, byte ad, WDevice.Endianness endianness)
            : base(ad, endianness)
        {
            _proc = proc;
            Status = new TxStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            // Not started here. Each tuned-channel message starts it and its handler stops it, so
            // it fires once, 2000 ms later.
            _tmrReadTunedFreq = new Timer() { Interval = 2000.0 };

            _tmrReadTunedFreq.Elapsed += new ElapsedEventHandler(this.OnTmrReadTunedFreq_Elapsed);
        }

        /// <summary>
        /// Null until SetParameters runs. The tuning properties and browse methods index into it.
        /// </summary>
        public Parameters Parameters { get; private set; }
        public TxStatus Status { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }

        public event EventHandler TunedChannelParameterChanged;

        /// <param name="parameters"></param>
        internal void SetParameters(Parameters parameters)
        {
            Parameters = parameters;
        }


        internal void AttachParametersPropertyChangedEvent()
        {
            // Needs SetParameters first. Name, frequency and group index changes raise
            // TunedChannelParameterChanged.
            Parameters[(int)Proc.TxPgn.TxHeader_Name].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TuneChannel_PropertyChanged);
            Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TuneChannel_PropertyChanged);
            Parameters[(int)Proc.TxPgn.TxManageTuningParameters_GroupIndex].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TuneChannel_PropertyChanged);
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TuneChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnTunedChannelParameterChanged();
        }

        private void OnTunedChannelParameterChanged()
        {
            if (TunedChannelParameterChanged != null)
                TunedChannelParameterChanged(this, EventArgs.Empty);
        }


        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool HandleRxMsg(Msg msg)
        {
            // Starts true, so messages from another source are skipped but reported as handled.
            // Exceptions also leave it true.
            bool acked = true;
            NETv21Msg rxMsg = msg as NETv21Msg;

            if (SourceAddrIsValid(rxMsg))
            {
                try
                {
                    switch ((NETv21Msg.Group)rxMsg.Header.Group)
                    {
                        case NETv21Msg.Group.System:
                            NETv21Msg.Command netCmd = (NETv21Msg.Command)rxMsg.Header.Command;
                            switch (netCmd)
                            {
                                // No System command is handled here, so every one is unacked.
                                default:
                                    acked = false;
                                    break;
                            }
                            break;

                        case NETv21Msg.Group.Control:
                            if (rxMsg.Header.Command == (byte)NETv21Msg.Command.Control_TunedCh)
                            {
                                TunedChannel.SetFromPayload(rxMsg.Payload, 0);
                                OnTunedChannelParameterChanged();
                                // Group and channel are read now, while the frequency read waits
                                // for the timer.
                                SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_GroupIndex]);
                                SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_ChIndex]);
                                _tmrReadTunedFreq.Start();
                            }
                            else
                                acked = false;
                            break;

                        default:
                            acked = false;
                            break;
                    }
                    if (acked)
                        OnDataChanged((NETv21Msg.Group)rxMsg.Header.Group, (NETv21Msg.Command)rxMsg.Header.Command);
                }
                catch (MsgPayloadSizeException e)
                {
                    // Size errors map to WRONG_PAYLOAD_SIZE and others to RAISED_EX. Both are
                    // logged with the device's commercial name.
                    Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(rxMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(rxMsg, Msg.ParseError.RAISED_EX, e);
                }
            }
            return acked;
        }


        internal void BrowseIdentify()
        {
            // Reads only name, group, channel and frequency, skipping unsupported parameters.
            SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxHeader_Name]);
            SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_GroupIndex]);
            SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_ChIndex]);
            SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz]);
        }


        internal void Browse()
        {
            // Sends no config or status read. It requests the tuned channel, then every parameter
            // the target supports.
            SendCmd_ReadTuneCh();
            foreach (Parameter p in Parameters.Values) SendCmd_DataListReadData(p);
        }


        /// <param name="data"></param>
        /// <param name="index"></param>
        private void UpdateStatus(byte[] data, int index)
        {
            Status.SetFromPayload(data, index);
        }


        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="raiseEvt"></param>
        /// <returns></returns>
        internal int SetStatus(byte[] data, int index, bool raiseEvt)
        {
            // raiseEvt decides whether listeners hear of the update, reported as
            // System_Status_Ext. The return value is the constant 8 whatever the payload holds.
            UpdateStatus(data, index);
            if (raiseEvt) OnDataChanged(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext);
            return 8;
        }

        public void SendCmd_ReadErrors()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadEvents();
        }

        /// <param name="parameter"></param>
        public void SendCmd_DataListReadData(Parameter parameter)
        {
            // Parameters not supported by the parent's product version are silently skipped.
            if (parameter.IsSupportedByTarget(_proc.Parent.ProductVer))
                _sender.SendCmd_DataListReadData(parameter);
        }


        public void SendCmd_ReadTuneFreq()
        {
            // Frequency is read as a data-list parameter, not by a dedicated command.
            SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz]);
        }


        /// <param name="freq"></param>
        public void SendCmd_WriteTuneFreq(double freq)
        {
            // freq is in MHz and is written in Hz, rounded to a whole number. For example, 470.125
            // gives 470125000 even if the product lands just below it. Writes do not pass the
            // version check used for reads.
            _sender.SendCmd_DataListWriteData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz], Math.Round((freq * 1000000), 0));
        }

        public Name Name
        {
            get
            {
                return new Name(12)
                {
                    Value = ((StringParameter) Parameters[(int)Proc.TxPgn.TxHeader_Name]).Value
                };
            }
        }


        /// <param name="name"></param>
        public void SendCmd_WriteName(string name)
        {

            // The name is written as a data-list parameter value.
            _sender.SendCmd_DataListWriteData(Parameters[(int)Proc.TxPgn.TxHeader_Name], name);

        }


        public void SendCmd_ReadTuneCh()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadTuneCh();
        }


        /// <param name="gr"></param>
        /// <param name="ch"></param>
        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }


        public TunedChannel TunedChannel
        {
            get
            {
                // A new snapshot built from the parameter values on every read.
                return new TunedChannel(_endianness)
                {
                    Group = (int)((IntParameter)Parameters[(int)Proc.TxPgn.TxManageTuningParameters_GroupIndex]).Value,
                    Channel = (int)((IntParameter)Parameters[(int)Proc.TxPgn.TxManageTuningParameters_ChIndex]).Value,
                    FreqHz = (int)((IntParameter)Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz]).Value
                };
            }
        }


        public TunedFreq TunedFreq
        {
            get
            {
                return new TunedFreq(_endianness)
                {
                    FreqHz = (int)((IntParameter)Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz]).Value
                };
            }
        }


        #region Private Variables

        private Timer _tmrReadTunedFreq;

        #endregion

        #region Private Methods

        private bool SourceAddrIsValid(NETv21Msg msg)
        {
            return msg.Header.Source == Address;
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTmrReadTunedFreq_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first makes the repeating timer act once per start.
            _tmrReadTunedFreq.Stop();
            SendCmd_DataListReadData(Parameters[(int)Proc.TxPgn.TxManageTuningParameters_Frequency_Hz]);
        }

        /// <param name="freqHz"></param>
        /// <returns></returns>
        public bool CanFreqBeTuned(int freqHz)
        {
            // Limits apply only when an rx board is present, the transmitter is on air and the
            // receiver power parameter reads on.
            if (_proc.Config.IsRxBoardPresent)
            {
                if (Status.IsOnAir)
                {
                    if (((IntParameter)(_proc.Receiver.Parameters[(int)Proc.RxPgn.RxRx_Power])).GetBoolValue())
                    {
                        // Any frequency below 300000000 Hz passes, so 250000000 returns true.
                        // Otherwise freqHz must exceed the lower limit Proc derives from the
                        // receiver's tuned frequency.
                        if (freqHz < 300000000) return true;
                        else
                            return freqHz > _proc.GetTransmitterLowerTunableFreq(_proc.Receiver.TunedFreq.FreqHz);
                    }
                    else
                        return true; //rx is OFF
                }
            }
            return true;
        }

        #endregion
    }
}
