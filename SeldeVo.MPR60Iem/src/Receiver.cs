using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using ReactiveUI;

using Norberio.Common;
using Norberio.Common.Data;
using SeldeVo.MPR60Iem.Data;
using Norberio.Protocol;

namespace SeldeVo.MPR60Iem
{
    using Log = Norberio.Common.Log;

    /// <summary>Manages a receiver channel in a group.</summary>
    public class Receiver : Channel, ITunableChannel, INamedChannel, IRemoteScanChannel
    {
        #region Events and EvtArgs
        /// <summary>Notifies when the tuned channel parameters change.</summary>
        public event EventHandler TunedChannelParameterChanged;
        #endregion

        #region Events Dispatchers
        private void OnTunedChannelParameterChanged()
        {
            TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        private Proc _proc;

        #region Attributes and Properties
        /// <summary>Receiver parameters.</summary>
        public Dictionary<ParameterId, IParameter> Parameters { get; private set; }
        /// <summary>Tuned channel.</summary>
        public TunedChannel TunedChannel { get; private set; }
        /// <summary>Receiver name.</summary>
        public Name Name { get; private set; }
        /// <summary>Receiver name parameter.</summary>
        public StringParameter NameParameter { get; private set; }
        /// <summary>Tuned frequency.</summary>
        public TunedFreq TunedFreq { get; private set; }
        /// <summary>Receiver status.</summary>
        public RxStatus Status { get; private set; }
        /// <summary>Last scan data received.</summary>
        public EvalScanData EvalScanData { get; private set; }
        /// <summary>Remote scan data.</summary>
        public RemoteScanData RemoteScanData { get; private set; }
        #endregion

        #region Constructors and Init
        /// <summary>Creates an instance of Receiver class.</summary>
        public Receiver(Proc proc, byte ad, WDevice.Endianness endianness)
            : base(ad, endianness)
        {
            _proc = proc;
            Status = new RxStatus(_endianness);
            EvalScanData = new EvalScanData();
            RemoteScanData = new RemoteScanData(_endianness, false);
            TunedChannel = new TunedChannel(_endianness);
            Name = new Name(12);
            TunedFreq = new TunedFreq(_endianness);
            Parameters = new Dictionary<ParameterId, IParameter>();
        }
        #endregion

        internal void SetParameters(Dictionary<ParameterId, IParameter> parameters)
        {
             Parameters = parameters;

            // The name is read from the parameter keyed RF__GROUP_FIRST. Every key used here must
            // be present or the dictionary lookup throws.
            NameParameter = Parameters[ParameterId.RF__GROUP_FIRST] as StringParameter;
            var tuneGr = Parameters[ParameterId.RF_GROUP] as UInt8Parameter;
            var tuneCh = Parameters[ParameterId.RF_CHANNEL] as UInt8Parameter;
            var tuneFreq = Parameters[ParameterId.RF_TUNED_FREQ] as UInt32Parameter;
            // update tuned channel from the tuning parameters
            tuneGr.WhenAnyValue(x => x.Value).Subscribe(
                (x) =>
                {
                    this.TunedChannel.Group = x;
                });

            tuneCh.WhenAnyValue(x => x.Value).Subscribe(
                (x) =>
                {
                    this.TunedChannel.Channel = x;
                });
            tuneFreq.WhenAnyValue(x => x.Value).Subscribe(
                (x) =>
                {
                    this.TunedChannel.FreqHz = (int)x;
                    // The tuned frequency is written to both TunedChannel and TunedFreq so the two
                    // stay in step.
                    this.TunedFreq.FreqHz = (int)x;
                });
            // read antenna tip if tune channel parameter change (debounced 1 seconds)
            TunedChannel.WhenAnyValue(x => x.FreqHz).Skip(1).Throttle(TimeSpan.FromMilliseconds(1000)).Subscribe(
                (_) =>
                {
                    _proc.SendCmd_DataListReadData(_proc.Parameters[ParameterId.RF_ANTENNA_TIP]);
                });

            // read name and other parameters if tuned channel changed (debounced 100 ms)
            TunedChannel.WhenAnyValue(x => x.Channel).Skip(1).Throttle(TimeSpan.FromMilliseconds(100)).Subscribe(
                (_) =>
                {
                    _proc.SendCmd_DataListReadData(_proc.Parameters[ParameterId.RF__GROUP_FIRST]);
                    _proc.SendCmd_DataListReadData(_proc.Parameters[ParameterId.AUDIO_IFB_LEGACY]);
                });
      }

        internal void AttachParametersPropertyChangedEvent()
        {
        }

        private void TuneChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
           
        }

        /// <summary>Proccesses the received messages assigned to the receiver.</summary>
        /// <param name="msg">Received message.</param>
        public override bool HandleRxMsg(Msg msg)
        {
            bool raiseDataChangedEvent = true;
            NETv21Msg.Group rxGroup = 0x00;
            NETv21Msg.Command rxCmd = 0x00;
            NETv21Msg nmsg = msg as NETv21Msg;
            // Messages from any other source address are ignored and return true without raising
            // an event.
            if (nmsg.Header.Source == this.Address)
            {
                try
                {
                    rxGroup = (NETv21Msg.Group)nmsg.Header.Group;
                    switch (rxGroup)
                    {
                        // RF Common Commands
                        case NETv21Msg.Group.System:
                            rxCmd = (NETv21Msg.Command)nmsg.Header.Command;
                            switch (rxCmd)
                            {
                            }
                            // No RF group command is handled yet, so these messages never raise a
                            // data-changed event.
                            raiseDataChangedEvent = false;
                            break;

                        // RF Commands
                        case NETv21Msg.Group.Control:

                            rxCmd = (NETv21Msg.Command)nmsg.Header.Command;
                            switch (rxCmd)
                            {
                                // Channels and Power
                                case (NETv21Msg.Command.Control_ScanStart):
                                    RemoteScanData.SetFromPayload((((NetMsg)nmsg).Payload), 0);
                                    // After scan status arrives, an extended status read is
                                    // requested.
                                    _proc.SendCmd_ReadStatusExt();
                                    break;
                                case (NETv21Msg.Command.Control_TunedCh):
                                    TunedChannel.SetFromPayload((((NetMsg)nmsg).Payload), 0);
                                    // Listeners are told first, then the group, channel and
                                    // frequency parameters are read back so the subscriptions
                                    // above refresh TunedChannel.
                                    OnTunedChannelParameterChanged();
                                    _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_GROUP].Address);
                                    _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_CHANNEL].Address);
                                    _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_TUNED_FREQ].Address);
                                    break;
                                    
                                default:
                                    raiseDataChangedEvent = false;
                                    break;
                            }
                            break;
                        default:
                            raiseDataChangedEvent = false;
                            break;
                    }

                    // The event is raised only for the handled RX commands, CmdScanStatus and
                    // CmdTuneCh.
                    if (raiseDataChangedEvent)
                    {
                        OnDataChanged((NETv21Msg.Group)(int)nmsg.Header.Group, (NETv21Msg.Command)(int)nmsg.Header.Command);
                    }
                }
                catch (Norberio.Common.Exceptions.MsgPayloadSizeException ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.RAISED_EX, ex);
                }
            }
            // This returns false for unhandled groups or commands and true otherwise, including
            // messages from other sources.
            return raiseDataChangedEvent;
        }

        internal void BrowseIdentify()
        {
            _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF__GROUP_FIRST].Address);
            _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_GROUP].Address);
            _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_CHANNEL].Address);
            _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_TUNED_FREQ].Address);
        }
        internal void Browse()
        {
     
        }

        private void UpdateStatus(byte[] data, int index)
        {
            // The status is parsed first. Scan data is then forwarded only if the payload carried
            // a scan frequency rather than the non-scan block.
            Status.SetFromPayload(data, index);
            if (Status.Common.IsScanData)
            {       
                OnNewScanData(Status.Common.Rssi[0], Status.Common.Rssi[1], Status.Scan.Freq);
            }
        }

        internal void SetStatus(byte[] data, int index, bool raiseEvt)
        {            
            UpdateStatus(data, index);
            if (raiseEvt)
            {
                // The event is raised as RF/DC_RF_STATUS whatever message delivered the status
                // bytes.
                OnDataChanged(NETv21Msg.Group.System, NETv21Msg.Command.System_Status);
            }
        }
        #region Methods - Protocol Commands

        /// <summary>
        /// Sends a read request to get error and event pending status - ErrEvtPendingRead -
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        /// <summary>
        /// Sends a read request to the get transmitter error and event pending status - TxErrEvtPendingRead -
        /// </summary>
        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        /// <summary>
        /// Sends a read request of RF tuning frequency - RfTuneFreqRead -
        /// </summary>
        public void SendCmd_ReadTuneFreq()
        {
            _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_TUNED_FREQ].Address);
        }

        /// <summary>
        /// Sends a write request of RF tuning frequency - RfTuneFreqWrite -
        /// </summary>
        /// <param name="freq">RF channel frequency in MHz.</param>
        public void SendCmd_WriteTuneFreq(double freq)
        {
            _sender.SendCmd_WriteParameter(Parameters[ParameterId.RF_TUNED_FREQ], (uint)Math.Round(freq * 1000000.0));
        }

        /// <summary>
        /// Sends a start scan write request of RF tuning frequency - RfScanStart -
        /// </summary>
        /// <param name="start">Start frequency.</param>
        /// <param name="stop">Stop frequency.</param>
        /// <param name="step">Frequency step.</param>
        /// <param name="timeout">Scan timeout (s).</param>
        /// <param name="bw">Scan filter bandwidth.</param>
        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None)
        {
            ((NetV2CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
        }

        /// <summary>
        /// Sends a stop scan write request of RF tuning frequency - RfScanStop -
        /// </summary>
        public void SendCmd_StopRemoteScan()
        {
            ((NetV2CmdSender)_sender).SendCmd_StopRemoteScan();
        }

        /// <summary>
        /// Sends a group scan request.
        /// </summary>
        /// <param name="gr">Group to scan.</param>    
        /// <param name="timeout">Remote scan timeout (s).</param>
        public void SendCmd_StartRemoteGroupScan(int gr, int timeout)
        {
            ((NetV21CmdSender)_sender).SendCmd_StartRemoteGroupScan(gr, timeout);
        }

        /// <summary>
        /// Sends a read request of level detection mode - RfRssiDetectorRead -
        /// </summary>
        public void SendCmd_ReadRssiDetector()
        {
            _sender.SendCmd_DataListReadData(Parameters[ParameterId.RF_RSSI_DETECTOR].Address);
        }

        /// <summary>
        /// Sends a write request of level detection mode - RfRssiDetectorWrite -
        /// </summary>
        /// <param name="detector">Requested detection mode.</param>
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
 
        }

        /// <summary>
        /// Sends a write request of Rx name - RfNameWrite -
        /// </summary>
        /// <param name="name">Rx name.</param>
        public void SendCmd_WriteName(string name)
        {
            // The name is written with the descriptor's effective maximum length, so the
            // descriptor must be a StringParameterDescriptor.
            _sender.SendCmd_DataListWriteData(NameParameter.Descriptor.Address, ((StringParameterDescriptor)NameParameter.Descriptor).EffectiveMaxLength, name);
        }

        /// <summary>
        /// Sends a read request of tune channel - RfTuneChRead -
        /// </summary>
        public void SendCmd_ReadTuneCh()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        /// <summary>
        /// Sends a write request of tune channel - RfTuneChWrite -
        /// </summary>
        /// <param name="gr">Group.</param>
        /// <param name="ch">Channel.</param>
        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }
        #endregion

    

        #region PollableChannel implementation

        /// <summary>Notifies when there is new scan data received</summary>
        public event EventHandler ScanData;

        public bool IsScanRunning
        {
            // This reflects only the last status payload, so it is stale until the next status
            // arrives.
            get => Status.Common.IsScanRunning;
        }

        internal void OnNewScanData(int rssiA, int rssiB, int freq)
        {
            System.Console.WriteLine(string.Format("OnNewScanData: Freq={0}, RssiA={1}, RssiB={2}", freq, rssiA, rssiB));
            // All three values are stored before ScanData is raised, so handlers read a consistent
            // set.
            this.EvalScanData.FreqHz = freq;
            this.EvalScanData.RssiA = rssiA;
            this.EvalScanData.RssiB = rssiB;
            ScanData?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
