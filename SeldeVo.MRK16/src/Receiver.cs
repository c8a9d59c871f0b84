/*
 * Defines the MRK16 enumerations for antennas, inputs, boosters, RF paths and LEDs, and a Receiver
 * channel that handles remote frequency scans. HandleRxMsg accepts only messages from this
 * channel's address. Scan start and stop replies update RemoteScanData and IsScanRunning, while
 * scan-data payloads are decoded into EvalScanData lists and raised through MultipleFreqScanData.
 * Outgoing scan commands go through the inherited sender cast to NetV21CmdSender, and the name
 * write goes through the owning Proc. Parse failures are traced and passed to OnErrorResponse
 * instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using Norberio.Protocol;
using Norberio.Common;
using SeldeVo.MRK16;
using Log.Core;
using Norberio.Common.Exceptions;
using Brarolio.Core.DataList;


namespace SeldeVo.MRK16
{
    /// <summary>
    /// Antenna_Num equals the count of the real antennas before it, as do AntennaInput.Num and
    /// RfPath.RfPath_Count for their enums.
    /// </summary>
    public enum AntennaId
    {
        Antenna_1 = 0,
        Antenna_2 = 1,
        Antenna_Num = 2
    }

    public enum AntennaInput
    {
        AntennaIn_1A = 0,
        AntennaIn_1B = 1,
        AntennaIn_2A = 2,
        AntennaIn_2B = 3,
        Num = 4
    }

    /// <summary>
    /// AB has the value A | B (1 | 2 = 3), so the combined setting sets both single bits.
    /// </summary>
    public enum Booster
    {
        Off = 0,
        A = 1,
        B = 2,
        AB = 3
    }

    public enum ExpBoardType
    {
        None = 0,
        Exp1 = 1,
        Exp2 = 2,
        Exp3 = 3
    }

    public enum LedColor
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Blue = 3
    }

    public enum RF
    {
        A = 0,
        B = 1,
        AB = 2,
    }

    public enum RfMatrix
    {
        RfMatrix_1 = 0,
        RfMatrix_2 = 1,
        RfMatrix_12 = 2
    }

    public enum RfPath
    {
        RfPath_A1 = 0,
        RfPath_B1 = 1,
        RfPath_A2 = 2,
        RfPath_B2 = 3,
        RfPath_Count = 4
    }

    public class Receiver : Channel, IRemoteScanChannelExt
    {
        /// <summary>
        /// The owning Proc supplies the channel name, the parent device identity used in log and
        /// trace text, and the user parameters used by SendCmd_WriteName.
        /// </summary>
        private Proc _proc;

        public Name Name => _proc.Name;

        //Legacy handled data
        public EvalScanData EvalScanData { get; private set; }

        //Current handled scan data
        public RemoteScanData RemoteScanData { get; private set; }

        /// <summary>
        /// _endianness is set by the base constructor, so RemoteScanData can use it here.
        /// </summary>
        public Receiver(Proc proc, byte ad, WDevice.Endianness endianness) : base(ad, endianness)
        {
            _proc = proc;

            RemoteScanData = new RemoteScanData(_endianness, false);
            EvalScanData = new EvalScanData();
        }

        #region MsgProcessor members
        /// <summary>
        /// Returns true for messages from other sources without touching any state, true for
        /// recognised Control commands, and false for any other group or command.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool retVal = true;
            NETv21Msg m = msg as NETv21Msg;
            if (m.Header.Source != Address)
            {
                return retVal;
            }
            try
            {
                switch (m.Header.Group)
                {
                    case (byte)NETv21Msg.Group.Control:
                        {
                            switch ((NETv21Msg.Command)m.Header.Command)
                            {
                                case NETv21Msg.Command.Control_ScanStart:
                                case NETv21Msg.Command.Control_ScanStop:
                                    {
                                        RemoteScanData.SetFromPayload(m.Payload, 0);
                                        // The payload is parsed first, then the flag is set from
                                        // the command: true on ScanStart and false on ScanStop.
                                        IsScanRunning = m.Header.Command == (byte)NETv21Msg.Command.Control_ScanStart;
                                        LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.FREQ_SCAN,
                                            _proc.Parent.UniqueId + ": SpectrumAnalyzer: Scan " + (IsScanRunning ? "started" : "stopped"));
                                        break;
                                    }
                                case NETv21Msg.Command.Control_SaData:
                                    {
                                        SetScanData(m.Payload);
                                        break;
                                    }
                                default:
                                    retVal = false;
                                    break;
                            }
                            break;
                        }
                    default:
                        retVal = false;
                        break;
                }

                // OnDataChanged fires only for recognised commands that did not throw, because an
                // exception jumps straight to the catch blocks.
                if (retVal)
                {
                    OnDataChanged((NETv21Msg.Group)m.Header.Group, (NETv21Msg.Command)m.Header.Command);
                }
            }
            catch (MsgPayloadSizeException e)
            {
                // This more specific catch must come before the general one, or payload size
                // errors would be reported as RAISED_EX.
                Norberio.Common.Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
            }
            catch (Exception e)
            {
                // retVal keeps whatever value it had when the exception was thrown, so a failed
                // recognised command still returns true.
                Norberio.Common.Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.RAISED_EX, e);
            }

            return retVal;
        }
        #endregion

        #region IRemoteScanChannelExt

        /// <summary>
        /// Only the wide filter is accepted. The step argument is not forwarded; 50000 is sent in
        /// its place.
        /// </summary>
        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.Wide)
        {
            if (bw != ScanFilterBw.Wide)
            {
                throw new Exception("Filter bandwidth not supported.");
            }
            ((NetV21CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, 50000, timeout);
        }

        public void SendCmd_StopRemoteScan()
        {
            ((NetV21CmdSender)_sender).SendCmd_StopRemoteScan();
        }

        /// <summary>
        /// Writes the name into the DEVICE_NAME user parameter through the Proc's data-list write
        /// command.
        /// </summary>
        public void SendCmd_WriteName(string name)
        {
            _proc.SendCmd_DataListWriteData(_proc.UserParameters[(uint)DataId.UserBasic.UserId.DEVICE_NAME], name);
        }
        public void SendCmd_ReadTuneCh() { }
        public void SendCmd_WriteTuneCh(int gr, int ch) { }
        public void SendCmd_ReadTuneFreq() { }
        public void SendCmd_WriteTuneFreq(double freq) { }
        public void SendCmd_ReadRssiDetector() { }
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector) { }

        /// <summary>
        /// This vent is used for receiving new frequencies to the legacy eval scan data which
        /// has been replaced by RemoteScanData
        /// </summary>
        public event EventHandler ScanData;
        public event EventHandler<MultipleFreqScanDataEventArgs> MultipleFreqScanData;

        /// <summary>
        /// Set only from HandleRxMsg when a ScanStart or ScanStop reply arrives.
        /// </summary>
        public bool IsScanRunning { get; internal set; }

        private void SetScanData(byte[] data)
        {
            // Maps a raw byte to value/2 − 10, which the log labels dBuV. For example, 0 → −10,
            // 100 → 40 and 255 → 117.5.
            double TransformToDouble(byte value) => ((double)value / 2) - 10;

            if (data != null)
            {
                int i = 0;
                List<EvalScanData> dl = new List<EvalScanData>();
                // Each record is 6 bytes: a 4-byte frequency, then RSSI A, then RSSI B. The test i
                // < Length − 5 admits only complete records. A 12-byte payload yields records at i
                // = 0 and i = 6. An 11-byte payload yields one record and ignores the 5 trailing
                // bytes. An empty payload yields none.
                while (i < (data.Length - 5))
                {
                    // BitConverter reads in the machine's byte order, not _endianness. The top bit
                    // is masked off, so the frequency is never negative.
                    int freq = BitConverter.ToInt32(data, i) & 0x7fffffff;
                    i += 4;
                    byte rssiA = data[i++];
                    byte rssiB = data[i++];
                    dl.Add(new EvalScanData()
                    {
                        FreqHz = freq,
                        RssiA = TransformToDouble(rssiA),
                        RssiB = TransformToDouble(rssiB)
                    });
                }
                // The event fires only when at least one record was decoded, and only the first
                // record is logged.
                if (dl.Count > 0)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.FREQ_SCAN,
                        $"{_proc.Parent.UniqueId}: ScanData: Freq= {dl[0].FreqHz}Hz, A={dl[0].RssiA}dBuV, B={dl[0].RssiB}dBuV");
                    MultipleFreqScanData?.Invoke(this, new MultipleFreqScanDataEventArgs() { ScanData = dl });
                }
            }
        }

        /// <summary>
        /// Overwrites the single shared EvalScanData object in place, so ScanData subscribers read
        /// the values from the property, and the next call replaces them. Nothing is written when
        /// there are no subscribers.
        /// </summary>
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
        #endregion
    }
}
