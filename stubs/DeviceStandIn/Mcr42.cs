// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. This file holds the one model it plays, the MCR42 receiver, as far as the
// program's connection, browse, settings, channel memory, remote scan and firmware upgrade ask it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norberio.Protocol;

namespace DeviceStandIn
{
    /// <summary>
    /// The MCR42 as the stand-in plays it: a two-receiver unit on NETv2 (NetV2Model); the unit and the
    /// first receiver answer on address 0, the second receiver on 1. Its settings are kept behind a key
    /// for some commands (the sub-command; the group; the group and channel); the firmware upgrader's
    /// bootloader commands fill a flash image that takes any address.
    /// </summary>
    internal class Mcr42 : NetV2Model
    {
        public const string Model = "MCR42";

        // The stand-in's own choices: channel memory size, RF band and serial number.
        private const int Groups = 4;
        private const int Channels = 8;
        private const int MinFreqMHz = 470;
        private const int MaxFreqMHz = 790;
        private const int PllStepHz = 25000;
        private const string Serial = "STANDIN001";
        private static readonly byte[] ReceiverAds = { 0, 1 };

        /// <summary>
        /// Commands whose requests start with a sub-command.
        /// </summary>
        private static readonly HashSet<NETv2Msg.Cmd> SubCommanded = new HashSet<NETv2Msg.Cmd> { NETv2Msg.Cmd.NRSYSTEM };

        /// <summary>
        /// Key lengths other than none (plain commands) or the sub-command alone.
        /// </summary>
        private static readonly Dictionary<string, int> KeyLengths = new Dictionary<string, int>
        {
            { Rule(NETv2Msg.Cmd.MEMGROUP), 1 },
            { Rule(NETv2Msg.Cmd.MEMCHANNEL), 2 },
        };

        private static readonly HashSet<string> ReadOnly = new HashSet<string>
        {
            Rule(NETv2Msg.Cmd.ID), Rule(NETv2Msg.Cmd.SERIAL), Rule(NETv2Msg.Cmd.WHO), Rule(NETv2Msg.Cmd.APPVER), Rule(NETv2Msg.Cmd.BOOTVER),
            Rule(NETv2Msg.Cmd.CONFIG), Rule(NETv2Msg.Cmd.RXCONFIG), Rule(NETv2Msg.Cmd.STATUS),
        };

        // The frequency each scanning receiver reports next.
        private readonly Dictionary<byte, int> _scanFreqHz = new Dictionary<byte, int>();

        public Mcr42(TextWriter log)
            : base(log, ReceiverAds, SubCommanded, KeyLengths, ReadOnly)
        {
            // Hardware class 1 revision 1.
            SetIdentity(Model, 1, Serial);
            Set(UnitAd, NETv2Msg.Cmd.APPVER, new byte[] { 1, 0, 0, 0 });
            // Receiver node, bootloader supported (not running): the processor reads it last in a browse.
            Set(UnitAd, NETv2Msg.Cmd.WHO, new byte[] { 2, 0x01 });
            // Receivers, groups, channels, no base, no top feed (model and 3-character name), line
            // output present, first display type.
            Set(UnitAd, NETv2Msg.Cmd.CONFIG, new byte[] { (byte)ReceiverAds.Length, Groups, Channels, 0, 0, 0, 0, 0, 0x01, 0x00 });
            Set(UnitAd, NETv2Msg.Cmd.LINE_MODE, new byte[] { 0 });

            for (int gr = 0; gr < Groups; gr++)
            {
                SetGroup(gr);
                for (int ch = 0; ch < Channels; ch++)
                    SetChannel(gr, ch, ChannelFreqHz(gr, ch));
            }

            foreach (byte ad in ReceiverAds)
            {
                Set(ad, NETv2Msg.Cmd.NAME, Ascii("RX" + (ad + 1), 12, ' '));
                // TSQ selection and its four flag bytes.
                Set(ad, NETv2Msg.Cmd.AUDIOMATRIX, new byte[5]);
                Set(ad, NETv2Msg.Cmd.RXCONFIG, UInt16(MinFreqMHz).Concat(UInt16(MaxFreqMHz)).Concat(UInt16(PllStepHz)));
                // Each receiver starts tuned to its channel of group 0.
                SetTuned(ad, ChannelFreqHz(0, ad));
                Set(ad, NETv2Msg.Cmd.NRSYSTEM, new[] { (byte)NETv2Msg.SubCmd.NRSYSTEM_SELECT }, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.SQUELCH, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.COM_LEVEL, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.LINE_LEVEL, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.AES3_LEVEL, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.DETECTOR, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.SIG_INVERSION, new byte[] { 0 });
                // Active, mode, level.
                Set(ad, NETv2Msg.Cmd.CAL_TONE, new byte[3]);
                // Remote scan start, stop and step frequency, timeout: all zero, not scanning.
                Set(ad, NETv2Msg.Cmd.SCAN, new byte[3 * 3 + 2]);
                // PLL locked; RSSI A and B in dBm; A receiving, line on; battery valid at level 5;
                // RMS and peak deviation.
                Set(ad, NETv2Msg.Cmd.STATUS, new byte[] { 0x04, unchecked((byte)-60), unchecked((byte)-62), 0x05, 0x52, 0, 0, 0, 0 });
            }
        }

        /// <summary>
        /// Unit status: nothing pending.
        /// </summary>
        protected override byte[] UnitStatus => new byte[] { 0 };

        protected override byte[] AnswerPayload(byte ad, NETv2Msg.Cmd cmd, byte[] p)
        {
            switch (cmd)
            {
                case NETv2Msg.Cmd.CLOSE:
                    return ReceiverAds.Contains(ad) && p.Length == 0 ? new byte[0] : null;
                case NETv2Msg.Cmd.STATUS:
                    if (p.Length == 0 && _scanFreqHz.ContainsKey(ad))
                        return NodeStatus(ad);
                    break;
                case NETv2Msg.Cmd.SCAN:
                    byte[] settings = Setting(ad, cmd, p);
                    if (settings != null && p.Length > 0)
                        SetScan(ad, settings);
                    return settings;
            }
            return base.AnswerPayload(ad, cmd, p);
        }

        /// <summary>
        /// Scan settings written to a receiver start its scan at the start frequency; a zero start
        /// (or step) stops it.
        /// </summary>
        private void SetScan(byte ad, byte[] settings)
        {
            if (!ReceiverAds.Contains(ad))
                return;
            if (Freq(settings, 0) == 0 || Freq(settings, 6) <= 0)
                _scanFreqHz.Remove(ad);
            else
                _scanFreqHz[ad] = Freq(settings, 0);
        }

        /// <summary>
        /// A receiver's status; while it scans, a scan status (scan running, scan data) with the
        /// RSSI of its status and the frequency scanned, which then moves on by the step, back to
        /// the start after the stop frequency.
        /// </summary>
        protected override byte[] NodeStatus(byte ad)
        {
            byte[] status = Value(ad, NETv2Msg.Cmd.STATUS);
            if (!_scanFreqHz.TryGetValue(ad, out int freqHz))
                return status;
            byte[] settings = Value(ad, NETv2Msg.Cmd.SCAN);
            int next = freqHz + Freq(settings, 6);
            _scanFreqHz[ad] = next > Freq(settings, 3) ? Freq(settings, 0) : next;
            return new byte[] { (byte)(status[0] | 0x30), status[1], status[2] }.Concat(Freq24(freqHz)).ToArray();
        }

        private static int ChannelFreqHz(int gr, int ch)
        {
            return (MinFreqMHz + gr * Channels + ch) * 1000000;
        }
    }
}
