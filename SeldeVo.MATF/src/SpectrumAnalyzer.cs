/*
 * Drives the spectrum analyser board: it sends remote scan start and stop commands and decodes
 * replies addressed to it. HandleRxMsg lets the base Board class try each message from this
 * board's address first. Scan start and stop replies then refresh RemoteScanData and
 * IsScanRunning, and SA data messages go to SetScanData, which turns them into a list of frequency
 * and RSSI entries raised through MultipleFreqScanData. Messages handled here raise a data-changed
 * notice, and decoding exceptions become error responses.
 */
using System;
using System.Collections.Generic;
using Log.Core;
using Serilog.Events;
using SeldeVo.MATF.Data;
using Norberio.Protocol;
using WNetCmd = Norberio.Protocol.NETv21Msg.Command;
using Common = Norberio.Common;

namespace SeldeVo.MATF
{
    public class SpectrumAnalyzer : Board, IRemoteScanChannelExt
    {
        /// <summary>
        /// Passes "SA" to the base board and creates the scan data holders once; every scan start
        /// or stop reply refills the same RemoteScanData instance.
        /// </summary>
        public SpectrumAnalyzer(Proc proc, byte ad, WDevice.Endianness endianness) : base(proc, ad, endianness, "SA")
        {
            RemoteScanData = new RemoteScanData(_endianness, false);
            EvalScanData = new EvalScanData();
            Name = new Name(12);
            BoardName = "Spectrum Analyzer";
        }

        /// <summary>
        /// Identifiers
        /// </summary>
        public Name Name { get; private set; }
        public EvalScanData EvalScanData { get; private set; }
        public RemoteScanData RemoteScanData { get; private set; }

        #region Events

        public event EventHandler ScanData;
        /// <summary>
        /// Event used when the scan is retrieving data with more than 1 frequency per msg.
        /// Example: TWM scan
        /// </summary>
        public event EventHandler<MultipleFreqScanDataEventArgs> MultipleFreqScanData;
        #endregion
        #region Properties
        /// <summary>
        /// Set only from replies. Control_ScanStart sets it true and Control_ScanStop sets it
        /// false.
        /// </summary>
        public bool IsScanRunning { get; internal set; }
        #endregion Properties

        /// <summary>
        /// Returns false for a message from another source or for a group or command not handled
        /// here. It returns true otherwise, including when the base class handled the message or
        /// when a decoding exception was reported.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handle = true;
            NETv21Msg m = msg as NETv21Msg;

            //Asserts that this is indeed a response to this object
            if (m.Header.Source == Address)
            {
                try
                {
                    // Only when the base class declines the message does this class switch on
                    // group and command; a message the base class handled raises no data-changed
                    // notice here.
                    if (!base.HandleRxMsg(m))
                    {
                        switch (m.Header.Group)
                        {
                            case (byte)NETv21Msg.Group.Control:
                                // check command
                                switch ((WNetCmd)m.Header.Command)
                                {
                                    case WNetCmd.Control_ScanStart:
                                    case WNetCmd.Control_ScanStop:
                                        // Both start and stop replies are decoded from payload
                                        // offset 0.
                                        RemoteScanData.SetFromPayload(m.Payload, 0);
                                        IsScanRunning = m.Header.Command == (byte)WNetCmd.Control_ScanStart;
                                        LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.FREQ_SCAN,
                                            ((Processor)ParentProcessor).Parent.UniqueId + ": SpectrumAnalyzer: Scan " + (IsScanRunning ? "started" : "stopped"));
                                        break;
                                    case WNetCmd.Control_SaData:
                                        SetScanData(m.Payload);
                                        break;
                                    default:
                                        handle = false;
                                        break;
                                }

                                break;
                            default:
                                handle = false;
                                break;
                        }

                        if (handle)
                            OnDataChanged((NETv21Msg.Group)m.Header.Group, (NETv21Msg.Command)m.Header.Command);
                    }

                }
                catch (Common.Exceptions.MsgPayloadSizeException ex)
                {
                    // The payload-size exception is caught before the general one, so it is
                    // reported as WRONG_PAYLOAD_SIZE; any other exception is reported as
                    // RAISED_EX.
                    Common.Log.TraceException(ex, WDevice.GetCommercialName(((Processor)ParentProcessor).Parent.DeviceModel));
                    OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Common.Log.TraceException(ex, WDevice.GetCommercialName(((Processor)ParentProcessor).Parent.DeviceModel));
                    OnErrorResponse(m, Msg.ParseError.RAISED_EX, ex);
                }
            }
            else
            {
                handle = false;
            }

            return handle;
        }

        #region Commands  
        /// <summary>
        /// The step and bw arguments are ignored: the step sent is always fixed at 50000. Any
        /// filter bandwidth other than None throws before anything is sent.
        /// </summary>
        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None)
        {
            if (bw != ScanFilterBw.None) throw new Exception("Filter bandwidth not supported.");
            
            ((NetV21CmdSender)_sender).SendCmd_StartRemoteScan(
                start,
                stop,
                50000,
                timeout);
        }

        public void SendCmd_StopRemoteScan()
        {
            ((NetV21CmdSender)_sender).SendCmd_StopRemoteScan();
        }

        /// <summary>
        /// Splits the payload into 6-byte records: a 4-byte frequency with its top bit masked off,
        /// then one RSSI byte for channel A and one for channel B. A null payload does nothing, and
        /// the event is raised only when at least one record was read.
        /// </summary>
        internal void SetScanData(byte[] data)
        {
            double TransformToDouble(byte value)
            {
                // Converts a raw RSSI byte in half-unit steps offset by -10: 0 gives -10, 100
                // gives 40 and 255 gives 117.5, which are logged as dBuV.
                return value / 2.0 - 10.0;
            }

            if (data != null)
            {
                int index = 0;
                List<EvalScanData> sdList = new List<EvalScanData>();

                // Each pass needs 6 bytes left: 12 bytes are read at 0 and 6 and the loop stops at
                // 12; with 13 bytes the extra byte is ignored; 5 bytes or fewer give no records.
                while (index < data.Length-5)
                {
                    // BitConverter reads in the host byte order; clearing bit 31 keeps the
                    // frequency non-negative, so 2^31 + 470000000 gives 470000000.
                    int freq = BitConverter.ToInt32(data, index) & (int)~(1 << 31);
                    index += 4;
                    byte rssiA = data[index++];
                    byte rssiB = data[index++];

                    sdList.Add(
                        new EvalScanData()
                        {
                            FreqHz = freq,
                            RssiA = TransformToDouble(rssiA),
                            RssiB = TransformToDouble(rssiB)
                        });                    
                }

                if (sdList.Count > 0)
                {
                    // Only the first record goes to the log; the event carries the whole list.
                    LogWrapper.LogMessage(
                        LogEventLevel.Verbose,
                        LogDomains.ID.Devices,
                        LogEvents.Devices.FREQ_SCAN,
                        $"{((Processor)ParentProcessor).Parent.UniqueId}: ScanData: Freq= {sdList[0].FreqHz}Hz, A={sdList[0].RssiA}dBuV, B={sdList[0].RssiB}dBuV");
                    MultipleFreqScanData?.Invoke(this, new MultipleFreqScanDataEventArgs() { ScanData = sdList });
                }
            }
        }

        private void OnNewScanData(int rssiA, int rssiB, int freq)
        {
            if (ScanData != null)
            {
                EvalScanData.FreqHz = freq;
                EvalScanData.RssiA = rssiA;
                EvalScanData.RssiB = rssiB;
                Console.WriteLine($"MRK16 scan: {freq} - {rssiA}; {rssiB}");
                ScanData(this, EventArgs.Empty);
            }
        }

        #endregion Commands

        #region IRemoteScanChannel members implementation

        public void SendCmd_WriteName(string name)
        {
        }

        public void SendCmd_ReadTuneCh()
        {
        }

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
        }

        public void SendCmd_ReadTuneFreq()
        {
        }

        public void SendCmd_WriteTuneFreq(double freq)
        {
        }

        public void SendCmd_ReadRssiDetector()
        {
        }

        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
        }

        #endregion IRemoteScanChannel members implementation
    }
}
