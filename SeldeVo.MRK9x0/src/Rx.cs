/*
 * Keeps one receiver channel of an MRK9x0 device in step with the hardware over the NETv2
 * protocol, and feeds walk-test samples from its status. HandleRxMsg accepts only replies whose
 * source is this channel's address and dispatches them by command into typed state objects.
 * Replies it does not decode go to the base Channel, and any consumed reply ends in OnDataChanged.
 * A STATUS reply can trigger follow-up reads of events or errors, and a PAR_MODIFIED event
 * triggers Browse, which queues a read of every setting the model and processor support. The NR
 * system selected in the last NRSYSTEM reply is copied into RxStatus, where it picks the curve
 * that turns audio deviation into a percentage. Outgoing commands go through wrappers that check
 * ranges and then call a NetV2CmdSender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;

using Norberio.Common;
using SeldeVo.MRK9x0;
using Norberio.Physical;
using Norberio.Protocol;


using Norberio.Common.Exceptions;
using System.IO.Ports;

namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// Needs a non-null owning device, because DISPLAY replies and Browse read its model and main
    /// processor through _device.
    /// </summary>
    public class Rx : Channel, ITunableChannel, INamedChannel, IWalkTestChannel
    {
#pragma warning disable 0414
        /// <summary>
        /// Used only for DeviceModel checks and for the MainProcessor that Browse casts to FSProc.
        /// </summary>
        MRK9x0 _device = null;
#pragma warning restore 0414
        /// <summary>
        /// Built with null device and channel. UpdateWalkTest feeds it samples, DETECTOR replies
        /// set its RssiDetector, and the walk-test members of this class forward to it.
        /// </summary>
        public WalkTestMgr _walkTestMgr;

        /// <summary>
        /// Decodes the 6-byte STATUS payload. Byte 0 and the RSSI bytes always update Common, but
        /// only one of NoScan or Scan is rewritten, depending on the scan-data bit, and the other
        /// keeps its previous values.
        /// </summary>
        public class RxStatus : DeviceData, ISetFromPayload
        {
            #region Nested classes
            public class CommonData
            {
                /// <summary>
                /// The range works out to 70 - (-10) = 80 dB, and 255 / 3.1875 = 80, so a full raw
                /// byte spans that whole range. RssiToDbUv repeats -10.0 and 3.1875 as literals, so
                /// changing these constants alone does not change the conversion.
                /// </summary>
                internal const int RSSI_DBUV_MAX = 70;
                internal const int RSSI_DBUV_MIN = -10;
                internal const int RSSI_DBUV_RANGE = RSSI_DBUV_MAX - RSSI_DBUV_MIN;
                internal const double RSSI_VALUE_TO_DBUV = 3.1875;

                //info
                public bool EventsPending { get; internal set; }
                /// <summary>
                /// These flags and EventsPending come from single bits of payload byte 0 (0x01,
                /// 0x02, 0x04, 0x08, 0x10, 0x40 and 0x80); bit 0x20 is not decoded.
                /// </summary>
                public bool ErrorsPending { get; internal set; }
                public bool PllLocked { get; internal set; }
                public bool RemoteLocked { get; internal set; }
                public bool IsBusy { get; internal set; }
                public bool ScanRunning { get; internal set; }
                public bool ScanData { get; internal set; }

                //RF measurement
                internal int RssiA { get; set; }
                /// <summary>
                /// The raw RSSI bytes are kept so that SetFromPayload recomputes the dBuV values
                /// only when a byte differs from the one last seen.
                /// </summary>
                internal int RssiB { get; set; }
                public double RssiAdBuV { get; internal set; }
                public double RssiBdBuV { get; internal set; }

                /// <summary>
                /// Reports the PLL as locked until the first status payload clears the bit.
                /// </summary>
                public CommonData()
                {
                    PllLocked = true;
                }
            }

            /// <summary>
            /// Filled from payload bytes 3 to 5, and only when the scan-data bit of byte 0 is
            /// clear.
            /// </summary>
            public class NoScanData
            {
                public int Dev { get; internal set; }
                public int DevRmsPerc { get; internal set; }

                /// <summary>
                /// Taken from the two low bits of byte 4, so the value is always one of the four
                /// Diversity members.
                /// </summary>
                public Diversity Diversity { get; internal set; }

                //output status
                public bool LineOn { get; internal set; }
                public bool ComOn { get; internal set; }
                public bool GpiOn { get; internal set; }

                public bool CalToneOn { get; internal set; }

                public bool TsqOn { get; internal set; }
                public bool TsqRx { get; internal set; }

                public bool BatteryValueActive { get; internal set; }
                public bool BatteryValueOk { get; internal set; }
                /// <summary>
                /// A 3-bit level from bits 4 to 6 of byte 5, giving 0 to 7.
                /// </summary>
                public int BatteryValue { get; internal set; }
                /// <summary>
                /// Set from BatteryValue in eighths of full charge, rounded down. It is 0 whenever
                /// the battery-ok bit is clear.
                /// </summary>
                public int BatteryPercentage { get; internal set; }

                public bool FreqDiv { get; internal set; }

                public NoScanData()
                {
                }
            }

            /// <summary>
            /// Filled only while the scan-data bit of byte 0 is set.
            /// </summary>
            public class ScanData
            {
                public int Freq { get; internal set; }

                public ScanData()
                {
                }
            }
            #endregion

            #region Payload data
            /// <summary>
            /// A minimum, not an exact size: longer payloads are accepted and bytes past the sixth
            /// are ignored.
            /// </summary>
            internal const int PAYLOAD_SIZE = 6;

            public CommonData Common { get; private set; }
            public NoScanData NoScan { get; private set; }
            public ScanData Scan { get; private set; }
            /// <summary>
            /// Written by Rx from each NRSYSTEM select reply. Until then it holds the default NR
            /// value, which picks whichever branch of DevToPercentage matches that value.
            /// </summary>
            internal NR Compander { get; set; }
            #endregion

            /// <summary>
            /// Creates all three sections up front, so callers can read Common, NoScan and Scan
            /// before any payload has arrived.
            /// </summary>
            public RxStatus(WDevice.Endianness endiannes)
                : base(endiannes)
            {
                Common = new CommonData();
                Common.PllLocked = true;
                NoScan = new NoScanData();
                Scan = new ScanData();
            }

            /// <summary>
            /// Reads six bytes starting at index. Any earlier scan or non-scan values stay in place
            /// when the other mode's data arrives.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Status: null payload data.");

                // Throws MsgPayloadSizeException when fewer than six bytes remain after index;
                // nothing is changed in that case.
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");

                // Common status
                byte bVal = data[index];
                Common.EventsPending = ((bVal & 0x01) == 0x01);
                Common.ErrorsPending = ((bVal & 0x02) == 0x02);
                Common.PllLocked = ((bVal & 0x04) == 0x04);
                Common.RemoteLocked = ((bVal & 0x08) == 0x08);
                Common.IsBusy = ((bVal & 0x10) == 0x10);
                Common.ScanRunning = ((bVal & 0x40) == 0x40);
                Common.ScanData = ((bVal & 0x80) == 0x80);

                // RF measurement
                int tmpVal = data[index + 1];
                // For example, raw 255 gives 255 / 3.1875 = 80, so 70 dBuV. Raw 51 gives 16, so 6
                // dBuV.
                if (tmpVal != Common.RssiA)
                {
                    Common.RssiA = tmpVal;
                    Common.RssiAdBuV = RssiToDbUv(Common.RssiA);
                }
                tmpVal = data[index + 2];
                if (tmpVal != Common.RssiB)
                {
                    Common.RssiB = tmpVal;
                    Common.RssiBdBuV = RssiToDbUv(Common.RssiB);
                }

                // Scan Data or Audio level
                if (Common.ScanData == true)
                {
                    // In scan mode, the bytes from index + 3 carry a frequency that
                    // ChMem.GetFreqFromMsgPayload decodes with this channel's byte order.
                    // Deviation, outputs and battery are left as they were.
                    Scan.Freq = ChMem.GetFreqFromMsgPayload(data, index + 3, 250, _endianness);
                }
                else
                {
                    // Dev keeps the raw byte. Only the percentage uses the halved value, and that
                    // percentage depends on Compander being set before this status arrives.
                    NoScan.Dev = data[index + 3];
                    // The raw deviation byte is halved before conversion, so a raw 60 becomes 30.0
                    // kHz. That is 40 % under the A_NONE (off) or A_FLAT (Shure R) curve.
                    NoScan.DevRmsPerc = DevToPercentage(NoScan.Dev / 2.0);

                    // Byte 4 packs diversity into bits 0 and 1 and six output or tone-squelch
                    // flags into bits 2 to 7.
                    bVal = data[index + 4];

                    // Diversity info.
                    NoScan.Diversity = (Diversity)(bVal & 0x03);
                    NoScan.LineOn = ((bVal & 0x04) == 0x04);
                    NoScan.ComOn = ((bVal & 0x08) == 0x08);
                    NoScan.GpiOn = ((bVal & 0x10) == 0x10);
                    NoScan.CalToneOn = ((bVal & 0x20) == 0x20);
                    NoScan.TsqOn = ((bVal & 0x40) == 0x40);
                    NoScan.TsqRx = ((bVal & 0x80) == 0x80);

                    // Battery info, battery value active.
                    bVal = data[index + 5];

                    NoScan.BatteryValueActive = ((bVal & 0x01) == 0x01);
                    NoScan.BatteryValueOk = ((bVal & 0x02) == 0x02);
                    NoScan.FreqDiv = ((bVal & 0x04) == 0x04);

                    // For example, a byte of 0x52 has bit 0x02 set, so the battery is OK, and
                    // (0x52 >> 4) & 7 = 5, which gives 75 %. Bits 3 and 7 are not decoded.
                    NoScan.BatteryValue = (bVal >> 4) & 0x07;

                    if (NoScan.BatteryValueOk)
                    {
                        // Level n maps to (n + 1) * 12.5 % truncated. For example, level 2 gives
                        // 37.5, stored as 37, and level 7 gives 100.
                        switch (NoScan.BatteryValue)
                        {
                            case 0:
                                NoScan.BatteryPercentage = 12;
                                break;
                            case 1:
                                NoScan.BatteryPercentage = 25;
                                break;
                            case 2:
                                NoScan.BatteryPercentage = 37;
                                break;
                            case 3:
                                NoScan.BatteryPercentage = 50;
                                break;
                            case 4:
                                NoScan.BatteryPercentage = 62;
                                break;
                            case 5:
                                NoScan.BatteryPercentage = 75;
                                break;
                            case 6:
                                NoScan.BatteryPercentage = 87;
                                break;
                            case 7:
                                NoScan.BatteryPercentage = 100;
                                break;
                            default:
                                NoScan.BatteryPercentage = 0;
                                break;
                        }
                    }
                    else
                        NoScan.BatteryPercentage = 0;
                }
            }

            /// <summary>
            /// Rounds the scaled value to two decimals before adding the -10 offset. For example,
            /// raw 100 gives 100 / 3.1875 = 31.37, so 21.37 dBuV.
            /// </summary>
            private double RssiToDbUv(int rssi)
            {
                return -10.0 + Math.Round(rssi / 3.1875, 2);
            }

            /// <summary>
            /// This is an ordered table of deviation in kHz to percentage, used by the A_NR (client)
            /// curve. DevToPercentage reads it by position with ElementAt, so the entries must stay
            /// sorted by ascending key, and at least two entries are needed for interpolation.
            /// </summary>
            static Dictionary<double, int> devLedNrShureR = new Dictionary<double, int>()
            {
                { 14.0, 5 }, { 20.0, 10 }, { 26.0, 20 }, { 30.0, 30 }, { 36.0, 50 }, { 43.0, 70 }, { 50.0, 100 }, { 58.0, 125 }, { 75.0, 141 }
            };

            /// <summary>
            /// Turns deviation in kHz into a percentage by the active compander: full scale is 75
            /// kHz for A_NONE and A_FLAT, 28.4 for A_ENR, 25.12 for A_75us and 40 for any other
            /// value. A_NR uses the table above instead. Results are truncated toward zero, so
            /// A_ENR at 14.2 kHz gives 50, and values can exceed 100.
            /// </summary>
            private int DevToPercentage(double devKHz)
            {
                int res;
                int indx;

                switch (Compander)
                {
                    case NR.A_NONE:
                    case NR.A_FLAT:
                        res = (int)((devKHz / 75.0) * 100.0);
                        break;
                    case NR.A_ENR:
                        res = (int)((devKHz / 28.4) * 100.0);
                        break;
                    case NR.A_75us:
                        res = (int)((devKHz / 25.12) * 100.0);
                        break;
                    case NR.A_NR:
                        // Above the last key, the value scales linearly from the last point. For
                        // example, 80 kHz gives 80 / 75 * 141 = 150.4, stored as 150.
                        if (devKHz > devLedNrShureR.Keys.ElementAt<double>(devLedNrShureR.Keys.Count - 1))
                        {
                            res = (int)((devKHz / devLedNrShureR.Keys.ElementAt<double>(devLedNrShureR.Keys.Count - 1)) * devLedNrShureR.Values.ElementAt<int>(devLedNrShureR.Values.Count - 1));
                        }
                        else if (devKHz < devLedNrShureR.Keys.ElementAt<double>(0))
                        {
                            // Below the first key, the value scales from the first point toward
                            // zero. For example, 7 kHz gives 7 / 14 * 5 = 2.5, stored as 2.
                            res = (int)((devKHz / devLedNrShureR.Keys.ElementAt<double>(0)) * devLedNrShureR.Values.ElementAt<int>(0));
                        }
                        else
                        {
                            // Searches downward from the second-to-last key for the first key
                            // strictly below devKHz. A value equal to a key therefore falls into
                            // the segment below it: 30 kHz stops at index 2 (26 kHz) and
                            // interpolates 26 to 30.
                            indx = devLedNrShureR.Keys.Count - 2;
                            for (; indx >= 0; --indx)
                            {
                                if (devKHz > devLedNrShureR.Keys.ElementAt(indx))
                                {
                                    break;
                                }
                            }
                            // Only a value equal to the first key leaves the loop at -1. Clamping
                            // to 0 makes it use the first segment, so 14 kHz gives (5 * 6 + 10 *
                            // 0) / 6 = 5.
                            if (indx < 0)
                                indx = 0;
                            // Each weighted term is truncated on its own, the divisor is the key
                            // span cast to int, and the division is integer. So 40 kHz gives (50 *
                            // 3 + 70 * 4) / 7 = 430 / 7 = 61. Table keys must stay whole numbers
                            // for the span to be exact.
                            res = (int)((devLedNrShureR.Values.ElementAt<int>(indx) * (devLedNrShureR.Keys.ElementAt<double>(indx + 1) - devKHz)));
                            res += (int)((devLedNrShureR.Values.ElementAt<int>(indx + 1) * (devKHz - devLedNrShureR.Keys.ElementAt<double>(indx))));
                            res /= (int)(devLedNrShureR.Keys.ElementAt<double>(indx + 1) - devLedNrShureR.Keys.ElementAt<double>(indx));
                        } break;
                    default:
                        res = (int)((devKHz / 40.0) * 100.0);
                        break;
                }

                return res;
            }
        }

        /// <summary>
        /// Decodes the 2-byte OUTPUT payload. Byte 0 is the line level, and bits 0x01 and 0x02 of
        /// byte 1 are the calibration-tone flags for LINE and COM.
        /// </summary>
        public class OutData : ISetFromPayload
        {
            #region Enums
            /// <summary>
            /// The member order is the wire value (0, 1, 2). SendCmd_WriteOutput sends it cast to
            /// byte, and a received byte above 2 is stored as an unnamed value, because the enum
            /// cast does no range check.
            /// </summary>
            public enum OutLevel
            {
                Lev_0dBu,
                Lev_6dBu,
                Lev_12dBu
            }
            #endregion

            #region Payload data
            internal const int PAYLOAD_SIZE = 2;

            public bool IsCalToneActiveOnLine { get; private set; }
            public bool IsCalToneActiveOnCom { get; private set; }
            public OutLevel Level { get; private set; }
            #endregion

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("OutData: null payload data.");

                // Unlike Dpy950, this accepts payloads longer than two bytes.
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("OutData: invalid payload data length.");

                Level = (OutLevel)data[index];
                IsCalToneActiveOnLine = ((data[index + 1] & 0x01) != 0);
                IsCalToneActiveOnCom = ((data[index + 1] & 0x02) != 0);
            }
        }

        /// <summary>
        /// Holds display settings for models other than MRK964. HandleRxMsg routes DISPLAY replies
        /// here or to Display960, depending on the device model.
        /// </summary>
        public class Dpy950 : DeviceData, ISetFromPayload
        {
            #region Payload
            protected const int PAYLOAD_SIZE = 2;
            #endregion

            public Dpy950(WDevice.Endianness endianness)
                : base(endianness)
            {
            }

            public int Backlight { get; private set; }
            public int Contrast { get; private set; }

            #region Methods
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Display: null payload data.");

                // Requires exactly two bytes after index; a longer payload throws here, unlike the
                // status and output parsers.
                if (data.Length - index != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Display: invalid payload data length.");

                Backlight = data[index];
                Contrast = data[index + 1];
            }
            #endregion
        }

        /// <summary>
        /// The values 0 to 3 match the two diversity bits of status byte 4.
        /// </summary>
        public enum Diversity
        {
            None,
            RxA,
            RxB,
            RxAB     // Both
        }

        #region Device data
        /// <summary>
        /// Created in the constructor with size 12. SendCmd_WriteName passes that size to the
        /// sender.
        /// </summary>
        public Name Name { get; protected set; }
        public RxStatus Status { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public TsqConfig TsqConfig { get; private set; }
        public TunedChannel TunedChannel { get; private set; }
        public TunedFreq TunedFreq { get; private set; }
        /// <summary>
        /// Each NRSYSTEM select reply also copies this value into Status.Compander, so later status
        /// payloads use its deviation curve.
        /// </summary>
        public NR SelectedExpander { get; private set; }
        /// <summary>
        /// Set only from SQUELCH replies with an index below 49.
        /// </summary>
        public int SquelchIndex { get; private set; }

        public RemoteScanData RemoteScanData { get; private set; }
        public RssiDetector RssiDetector { get; private set; }
        public OutData Output { get; private set; }
        public bool IsFreqDivActive { get; private set; }
        public Display Display960 { get; private set; }
        public Dpy950 Display950 { get; private set; }
        /// <summary>
        /// Holds the reply byte times 5. The write command divides by 5, so a written 23 is sent as
        /// 4 and reads back as 20.
        /// </summary>
        public int DisplayOffTimeout { get; private set; }
        public bool IsPanelLocked { get; private set; }
        public TsqDelay TsqDelay { get; private set; }

        /// <summary>
        /// This is the OutLevel type in scope of Rx, not the OutData.OutLevel enum. It is filled
        /// from AUDIO_OUT_GAIN replies starting at payload byte 3, for the Codec output here and
        /// for AesEbu in OutLineDigLevel.
        /// </summary>
        public OutLevel OutLineAnLevel { get; private set; }
        public OutLevel OutLineDigLevel { get; private set; }

        public BoolData IsTxBattDecEnabled { get; private set; }

        /// <summary>
        /// Looked up in FSProc.SQUELCH_VALUES from SquelchIndex. It stays at its last value when
        /// the index is outside SQUELCH_TAB.
        /// </summary>
        public int SquelchLevel { get; private set; }

        #endregion
        #region Events
        /// <summary>
        /// Raised after NAME, TUNECHANNEL and TUNEFREQUENCY replies have been stored.
        /// </summary>
        public event EventHandler TunedChannelParameterChanged;
        #endregion

        private void OnTunedChannelParameterChanged()
        {
            TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Methods
        /// <summary>
        /// Fixes the channel to little-endian and creates every data object before any reply
        /// arrives, so the HandleRxMsg branches can call SetFromPayload without null checks.
        /// </summary>
        public Rx(MRK9x0 device, byte ad)
            : base(ad, WDevice.Endianness.LittleEndian)
        {
            _device = device;

            Name = new Name(12);
            TunedChannel = new TunedChannel(_endianness);
            TunedFreq = new TunedFreq(_endianness);
            Status = new RxStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            TsqConfig = new TsqConfig();
            RemoteScanData = new RemoteScanData(_endianness, true);
            RssiDetector = new RssiDetector();
            Output = new OutData();
            TsqDelay = new TsqDelay(_endianness, 0, 2000, 100);
            Display960 = new Display(_endianness);
            Display950 = new Dpy950(_endianness);
            OutLineAnLevel = new OutLevel();
            OutLineDigLevel = new OutLevel();
            IsTxBattDecEnabled = new BoolData();
            _walkTestMgr = new WalkTestMgr(false, (IWalkTestDevice)null, (IWalkTestChannel)null);
        }

        /// <summary>
        /// Returns true for any reply from this channel's address that it or the base class
        /// handles, including non-OK responses. Replies from other addresses are left untouched and
        /// return false.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool msgConsumed = false;

            NETv2Msg pkt = msg as NETv2Msg;

            if (pkt.Header.Source == Address)
            {
                msgConsumed = true;

                // Only OK responses update state. Any other response code goes to OnErrorResponse,
                // and the message still counts as consumed.
                if (pkt.ResponseCode == NetMsg.RespCode.OK)
                {
                    switch (pkt.Command)
                    {
                        case NETv2Msg.Cmd.ERRORS:
                            Errors.SetFromPayload(pkt.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.EVENTS:
                            Events.SetFromPayload(pkt.Payload, 0);
                            // A parameter change on the device makes Browse re-read the full
                            // configuration.
                            if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                Browse();
                            break;

                        case NETv2Msg.Cmd.STATUS:
                            Status.SetFromPayload(pkt.Payload, 0);
                            // Pending events are read before pending errors. Errors are requested
                            // only by a later status in which the events flag has cleared.
                            if (Status.Common.EventsPending == true)
                                SendCmd_ReadEvents();
                            else if (Status.Common.ErrorsPending == true)
                            {
                                SendCmd_ReadErrors();
                            }

                            // Walk-test samples are taken only from non-scan status, because scan
                            // status leaves RSSI-derived NoScan values stale.
                            if (Status.Common.ScanData == false)
                                UpdateWalkTest(Status);
                            break;

                        case NETv2Msg.Cmd.NAME:
                            Name.SetFromPayload(pkt.Payload, 0);
                            OnTunedChannelParameterChanged();
                            break;

                        case NETv2Msg.Cmd.AUDIOMATRIX:
                            TsqConfig.SetFromPayload(pkt.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.TUNECHANNEL:
                            TunedChannel.SetFromPayload(pkt.Payload, 0);
                            OnTunedChannelParameterChanged();
                            break;

                        case NETv2Msg.Cmd.TUNEFREQUENCY:
                            TunedFreq.SetFromPayload(pkt.Payload, 0);
                            OnTunedChannelParameterChanged();
                            break;

                        case NETv2Msg.Cmd.DISPLAY:
                            // The MRK964 uses the Display layout; every other model uses the
                            // 2-byte Dpy950 layout.
                            if (_device.DeviceModel == MRK9x0Models.MRK964)
                                Display960.SetFromPayload(pkt.Payload, 0);
                            else
                                Display950.SetFromPayload(pkt.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.LOCK:
                            // Any non-zero byte means locked. A payload that is not exactly one
                            // byte throws, and nothing is changed.
                            if (pkt.PayloadSize == 1)
                                IsPanelLocked = (pkt.Payload[0] != 0);
                            else
                                throw new MsgPayloadSizeException("Lock: invalid payload data length.");
                            break;

                        case NETv2Msg.Cmd.DETECTOR:
                            RssiDetector.SetFromPayload(pkt.Payload, 0);
                            // Passes the reported detector to the walk-test manager so its samples
                            // follow the device's actual setting.
                            _walkTestMgr.RssiDetector = RssiDetector.Value;
                            break;

                        case NETv2Msg.Cmd.OUTPUT:
                            Output.SetFromPayload(pkt.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.NRSYSTEM:
                            // Only the select subcommand is decoded, with the NR value in payload
                            // byte 1. Other subcommands fall through to the base class.
                            if (pkt.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_SELECT)
                            {
                                if (pkt.PayloadSize == 2)
                                {
                                    SelectedExpander = (NR)pkt.Payload[1];
                                    Status.Compander = SelectedExpander;
                                }
                                else
                                    throw new MsgPayloadSizeException("Invalid Nr Selection payload size.");
                            }
                            else
                                msgConsumed = false;
                            break;

                        case NETv2Msg.Cmd.SCAN:
                            RemoteScanData.SetFromPayload(pkt.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.SQUELCH:
                            if (pkt.PayloadSize == 1)
                            {
                                // The index must be below 49, which is the same limit
                                // SendCmd_WriteSquelch applies. It is then checked against
                                // SQUELCH_TAB before SQUELCH_VALUES is read.
                                if (pkt.Payload[0] < 49)
                                {
                                    SquelchIndex = pkt.Payload[0];
                                    if (SquelchIndex >= 0 && SquelchIndex < FSProc.SQUELCH_TAB.Length)
                                        SquelchLevel = FSProc.SQUELCH_VALUES[SquelchIndex];
                                }
                                else
                                    throw new MsgPayloadSizeException("Invalid squlch tab index.");
                            }
                            else
                                throw new MsgPayloadSizeException("Invalid squlch tab index payload size.");
                            break;
                        case NETv2Msg.Cmd.FREQ_DIV:
                            // Convert.ToBoolean treats any non-zero byte as active.
                            if (pkt.PayloadSize == 1)
                                IsFreqDivActive = Convert.ToBoolean(pkt.Payload[0]);
                            else
                                throw new MsgPayloadSizeException("Invalid Frequency diversity payload size.");
                            break;

                        case NETv2Msg.Cmd.DISPLAY_OFF_TIMEOUT:
                            if (pkt.PayloadSize == 1)
                                DisplayOffTimeout = pkt.Payload[0] * 5;
                            else
                                throw new MsgPayloadSizeException("Invalid Display OFF timeout payload size.");
                            break;

                        case NETv2Msg.Cmd.BATTERY:
                            // Only the transmitter-battery-decode subcommand is handled, with its
                            // value read from payload byte 1.
                            if (pkt.SubCommand == NETv2Msg.SubCmd.BATTERY_TX_BATT_DEC_EN)
                                IsTxBattDecEnabled.SetFromPayload(pkt.Payload, 1);
                            else
                                msgConsumed = false;
                            break;

                        case NETv2Msg.Cmd.AUDIO:
                            switch (pkt.SubCommand)
                            {
                                // The device byte must be 0, matching the 0 that
                                // SendCmd_ReadOutGain sends. The output type in byte 2 picks the
                                // target, and that target reads from byte 3.
                                case NETv2Msg.SubCmd.AUDIO_OUT_GAIN:
                                    // first byte - device
                                    if (pkt.Payload[1] == 0)
                                    {
                                        // second byte - electrical outputs
                                        switch ((OutType)pkt.Payload[2])
                                        {
                                            case OutType.Codec:
                                                OutLineAnLevel.SetFromPayload(pkt.Payload, 3);
                                                break;
                                            case OutType.AesEbu:
                                                OutLineDigLevel.SetFromPayload(pkt.Payload, 3);
                                                break;
                                            default:
                                                msgConsumed = false;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        msgConsumed = false;
                                    }
                                    break;
                                case NETv2Msg.SubCmd.AUDIO_TSQ_DELAY:
                                    // The TSQ on-delay arrives under the AUDIO command with its
                                    // own subcommand, and its data starts at byte 1.
                                    TsqDelay.SetFromPayload(pkt.Payload, 1);
                                    break;
                                default:
                                    msgConsumed = false;
                                    break;
                            }
                            break;
                        default:
                            msgConsumed = false;
                            break;
                    }

                    // Unhandled commands and subcommands get one chance in the base class.
                    // OnDataChanged fires only when something consumed the message, and after the
                    // state is already stored.
                    if (!msgConsumed)
                        msgConsumed = base.HandleRxMsg(pkt);
                    if (msgConsumed)
                        OnDataChanged((byte)pkt.Command, (byte)pkt.SubCommand);
                }
                else
                {
                    OnErrorResponse(pkt, Msg.ParseError.NONE, null);
                }
            }

            return msgConsumed;
        }

        internal void SetErrors(byte[] data, int index)
        {

        }

        internal void SetEvents(byte[] data, int index)
        {

        }

        /// <summary>
        /// Applies a status payload carried outside a STATUS reply, with the same follow-up reads
        /// and walk-test update as HandleRxMsg. Here OnDataChanged fires before those follow-ups,
        /// and only when raiseEvt is true.
        /// </summary>
        internal void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            Status.SetFromPayload(data, index);

            if (raiseEvt)
                OnDataChanged((byte)NETv2Msg.Cmd.STATUS, (byte)NETv2Msg.SubCmd.UNDEF);

            if (Status.Common.EventsPending == true)
                SendCmd_ReadEvents();
            else if (Status.Common.ErrorsPending == true)
            {
                SendCmd_ReadErrors();
            }

            if (Status.Common.ScanData == false)
                UpdateWalkTest(Status);
        }

        /// <summary>
        /// Queues read requests only, and each reply updates state later through HandleRxMsg. The
        /// cast throws InvalidCastException if the main processor is not an FSProc, and optional
        /// reads are gated by model and by processor capability flags.
        /// </summary>
        internal void Browse()
        {
            FSProc proc = (FSProc)_device.MainProcessor;

            SendCmd_ReadStatus();
            SendCmd_ReadName();
            SendCmd_ReadTsq();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadDisplay();

            SendCmd_ReadRssiDetector();
            SendCmd_ReadOutput();
            SendCmd_ReadSelectedNr();
            SendCmd_ReadSquelch();

            if (_device.DeviceModel == MRK9x0Models.MRK964)
            {
                SendCmd_ReadFreqDiv();
                SendCmd_ReadDisplayOffTimeout();
            }
            SendCmd_ReadRemoteLock();
            if (proc.IsTsqOnDelaySupported)
                SendCmd_ReadTsqDelay();

            if (proc.IsOutGainSupported)
            {
                SendCmd_ReadOutGain(OutType.Codec);
                SendCmd_ReadOutGain(OutType.AesEbu);
            }

            if (proc.IsTxBattDecodeEnSupported)
                SendCmd_ReadBatteryTxBattDecEn();
        }
        #endregion

        #region NETv2 commands
        /// <summary>
        /// Each command wrapper in this region casts _sender to NetV2CmdSender, and the cast throws
        /// InvalidCastException for any other sender type.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        /// <summary>
        /// Status is requested at high transmit priority, unlike the other reads here.
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.High);
        }

        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        public void SendCmd_WriteName(string name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadTsq()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTsq();
        }

        public void SendCmd_WriteTsqConfig(TsqConfig config)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTsqConfig(config);
        }

        public void SendCmd_ReadTuneCh()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }

        public void SendCmd_ReadTuneFreq()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneFreq();
        }

        public void SendCmd_WriteTuneFreq(double freq)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneFreq(freq);
        }

        public void SendCmd_ReadDisplay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplay();
        }

        /// <summary>
        /// Contrast is checked first, so when both values are out of range the contrast error is
        /// thrown. The timeout must be 5 to 120 and is sent before the contrast.
        /// </summary>
        public void SendCmd_WriteDisplay960(int timeout, int contrast)
        {
            if ((contrast >= 0) && (contrast <= 15))
            {
                if ((timeout >= 5) && (timeout <= 120))
                {
                    ((NetV2CmdSender)_sender).SendCmd_WriteDisplay((byte)timeout, (byte)contrast);
                }
                else
                {
                    throw new Exception("Invalid timeout value.");
                }
            }
            else
            {
                throw new Exception("Invalid contrast value.");
            }
        }
        /// <summary>
        /// Contrast must be 0 to 15 and backlight 0 to 10. Contrast goes first in the payload, the
        /// reverse of the MRK964 order.
        /// </summary>
        public void SendCmd_WriteDisplay950(int contrast, int backlight)
        {
            if ((contrast >= 0) && (contrast <= 15))
            {
                if ((backlight >= 0) && (backlight <= 10))
                {
                    ((NetV2CmdSender)_sender).SendCmd_WriteDisplay2((byte)contrast, (byte)backlight);
                }
                else
                {
                    throw new Exception("Invalid backlight value.");
                }
            }
            else
            {
                throw new Exception("Invalid contrast value.");
            }
        }

        public void SendCmd_WriteRemoteLock(bool enabled)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRemoteLock(enabled);
        }

        public void SendCmd_ReadRemoteLock()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRemoteLock();
        }

        public void SendCmd_ReadRssiDetector()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRssiDetector();
        }

        /// <summary>
        /// Any detector value at or beyond UHF in the enum order is replaced by UA880 before
        /// sending.
        /// </summary>
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
            if (detector >= RssiDetector.Detector.UHF)
                detector = RssiDetector.Detector.UA880;

            ((NetV2CmdSender)_sender).SendCmd_WriteRssiDetector((byte)detector);
        }

        public void SendCmd_ReadOutput()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadOutput();
        }

        public void SendCmd_WriteOutput(bool calToneOnLine, bool calToneOnCom, OutData.OutLevel outLevel)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteOutput(calToneOnLine, calToneOnCom, (byte)outLevel);
        }

        public void SendCmd_WriteMessage(string text)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteMessage(text);
        }

        public void SendCmd_ReadSelectedNr()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSelectedNr();
        }

        public void SendCmd_WriteSelectNr(NR nr)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteSelectNr(nr);
        }

        /// <summary>
        /// Switches the RSSI detector to UA880 before starting the scan. SendCmd_StopRemoteScan
        /// stops the scan first and then sets the detector to None.
        /// </summary>
        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout)
        {
            SendCmd_WriteRssiDetector(RssiDetector.Detector.UA880);
            ((NetV2CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
        }

        public void SendCmd_StopRemoteScan()
        {
            ((NetV2CmdSender)_sender).SendCmd_StopRemoteScan();

            SendCmd_WriteRssiDetector(RssiDetector.Detector.None);
        }
        public void SendCmd_ReadSquelch()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSquelch();
        }

        /// <summary>
        /// Rejects indices of 49 and above before anything is sent.
        /// </summary>
        public void SendCmd_WriteSquelch(int index)
        {
            if (index < 49)
                ((NetV2CmdSender)_sender).SendCmd_WriteSquelch(index);
            else
                throw new Exception("Invalid squelch indx.");
        }
        public void SendCmd_ReadFreqDiv()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadFreqDiv();
        }

        public void SendCmd_WriteFreqDiv(bool active)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteFreqDiv(active);
        }
        public void SendCmd_ReadDisplayOffTimeout()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplayOffTimeout();
        }

        /// <summary>
        /// Accepts 0 to 240 and sends value / 5 with integer division, so the device receives 0 to
        /// 48.
        /// </summary>
        public void SendCmd_WriteDisplayOffTimeout(int value)
        {
            if ((value >= 0) && (value <= 240))
            {
                ((NetV2CmdSender)_sender).SendCmd_WriteDisplayOffTimeout(value / 5);
            }
            else
            {
                throw new Exception("Invalid timeout value.");
            }
        }

        public void SendCmd_ReadBatteryTxBattDecEn()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadBatteryTxBattDecEn();
        }

        public void SendCmd_WriteBatteryTxBattDecEn(bool enable)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteBatteryTxBattDecEn(enable);
        }

        /// <summary>
        /// Always addresses device 0, which is the only device byte that AUDIO_OUT_GAIN replies are
        /// decoded for.
        /// </summary>
        public void SendCmd_ReadOutGain(OutType outMode)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadOutGain(0, (int)outMode);
        }

        /// <summary>
        /// Only the Codec and AesEbu outputs are accepted, with a gain of -24 to 24. The output
        /// type is checked first.
        /// </summary>
        public void SendCmd_WriteOutGain(OutType outMode, int value)
        {
            if ((outMode == OutType.Codec) || (outMode == OutType.AesEbu))
            {
                if ((value >= -24) && (value <= 24))
                {
                    ((NetV2CmdSender)_sender).SendCmd_WriteOutGain(0, (int)outMode, value);
                }
                else
                {
                    throw new InvalidParamException("Invalid analog LINE out level.");
                }
            }
            else
            {
                throw new InvalidParamException("Invalid LINE out mode.");
            }
        }

        public void SendCmd_ReadTsqDelay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTsqDelay();
        }

        public void SendCmd_WriteTsqDelay(int value)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTsqDelay(value);
        }
        #endregion

        #region Walk test
        /// <summary>
        /// Subscriptions go straight to the walk-test manager, which raises this event itself.
        /// </summary>
        public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
        {
            add { _walkTestMgr.SampleDataReceived += value; }
            remove { _walkTestMgr.SampleDataReceived -= value; }
        }

        /// <summary>
        /// The dBuV values are cast to int, which truncates toward zero, so 21.37 becomes 21 and
        /// -3.7 becomes -3. Noise, margin and peak fields are set to 0, and nothing is added unless
        /// the manager is running.
        /// </summary>
        internal void UpdateWalkTest(RxStatus status)
        {
            if (_walkTestMgr.IsRunning && !status.Common.ScanData)
            {
                WalkTestDataItem item = new WalkTestDataItem()
                {
                    RssiA = (int)status.Common.RssiAdBuV,
                    RssiB = (int)status.Common.RssiBdBuV,
                    ChannelNoiseA = 0,
                    ChannelNoiseB = 0,
                    ChannelMarginA = 0,
                    ChannelMarginB = 0,
                    BatteryLevel = status.NoScan.BatteryPercentage,
                    AudioDevRms = status.NoScan.DevRmsPerc,
                    AudioDevPeak = 0,
                    SubCarrier = status.NoScan.TsqRx
                };
                _walkTestMgr.AddData(item);
            }
        }

        /// <summary>
        /// The detector is sent to the device before the manager starts. SendCmd_WriteRssiDetector
        /// may send UA880 in place of the requested value, while the manager still receives the
        /// value as passed.
        /// </summary>
        public void StartWalkTest(RssiDetector.Detector detector)
        {
            SendCmd_WriteRssiDetector(detector);
            _walkTestMgr.Start(detector);
        }

        public void StopWalkTest()
        {
            _walkTestMgr.Stop();
        }

        public bool IsWalkTestRunning
        {
            get { return _walkTestMgr.IsRunning; }
        }

        public bool IsLinkQSupported
        {
            get { return _walkTestMgr.IsLinkQualitySupported; }
        }

        /// <summary>
        /// These capability flags are constants and do not depend on the device model.
        /// </summary>
        public bool IsTxBatterySupported
        {
            get { return true; }
        }

        public bool IsPttSupported
        {
            get { return true; }
        }

        public bool IsModPeakSupported
        {
            get { return false; }
        }

        public WalkTestDataItem GetData()
        {
            return _walkTestMgr.GetData();
        }

        /// <summary>
        /// Returns the detector from the last DETECTOR reply, not the one passed to StartWalkTest.
        /// </summary>
        public RssiDetector.Detector WalkTestDetector
        {
            get { return RssiDetector.Value; }
        }

        /// <summary>
        /// Returns the squelch level looked up from the last SQUELCH reply, or 0 before any such
        /// reply.
        /// </summary>
        public double GetRfSquelchLevel()
        {
            return SquelchLevel;
        }

        /// <summary>
        /// Always 0; this channel keeps no noise squelch value.
        /// </summary>
        public double GetNoiseSquelchLevel()
        {
            return 0.0;
        }
        #endregion
    }
}
