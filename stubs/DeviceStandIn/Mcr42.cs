// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. This file holds the one model it plays, the MCR42 receiver, as far as the
// program's connection, browse, settings, channel memory, remote scan and firmware upgrade ask it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norberio.Protocol;

namespace DeviceStandIn
{
    /// <summary>
    /// The MCR42 as the stand-in plays it: a two-receiver unit on NETv2 whose multi-byte fields go
    /// high byte first; the unit and the first receiver answer on address 0, the second receiver on 1.
    /// Every setting is a value kept per address and command, for some commands behind a key (the
    /// sub-command; the group; the group and channel): a request carrying only the key reads the
    /// value, one carrying more writes those bytes over the start of the value, and both are answered
    /// with key and value. The firmware upgrader's bootloader commands fill a flash image.
    /// </summary>
    internal class Mcr42 : IDeviceModel
    {
        public const string Model = "MCR42";

        // The stand-in's own choices: channel memory size, RF band and serial number.
        private const int Groups = 4;
        private const int Channels = 8;
        private const int MinFreqMHz = 470;
        private const int MaxFreqMHz = 790;
        private const int PllStepHz = 25000;
        private const string Serial = "STANDIN001";

        /// <summary>
        /// Frequencies travel as 24 bits in 250 Hz units.
        /// </summary>
        private const int FreqUnitHz = 250;
        private const byte UnitAd = 0;
        private static readonly byte[] ReceiverAds = { 0, 1 };

        /// <summary>
        /// Status byte of an answer: response code OK with the ack flag (bit 6, NETv2Msg.IsCmdAck).
        /// </summary>
        private const byte AnswerStatus = 0x40 | (byte)NetMsg.RespCode.OK;

        /// <summary>
        /// Bootloader requests: sub-command, then address and size as 32-bit values.
        /// </summary>
        private const int BlHeaderSize = 1 + 4 + 4;

        private static readonly Dictionary<NETv2Msg.Cmd, int> KeyLengths = new Dictionary<NETv2Msg.Cmd, int>
        {
            { NETv2Msg.Cmd.NRSYSTEM, 1 },
            { NETv2Msg.Cmd.MEMGROUP, 1 },
            { NETv2Msg.Cmd.MEMCHANNEL, 2 },
        };

        private static readonly HashSet<NETv2Msg.Cmd> ReadOnly = new HashSet<NETv2Msg.Cmd>
        {
            NETv2Msg.Cmd.ID, NETv2Msg.Cmd.SERIAL, NETv2Msg.Cmd.WHO, NETv2Msg.Cmd.APPVER, NETv2Msg.Cmd.BOOTVER,
            NETv2Msg.Cmd.CONFIG, NETv2Msg.Cmd.RXCONFIG, NETv2Msg.Cmd.STATUS,
        };

        private readonly TextWriter _log;
        private readonly object _lock = new object();
        private readonly Dictionary<string, byte[]> _values = new Dictionary<string, byte[]>();
        private readonly Dictionary<int, byte> _flash = new Dictionary<int, byte>();
        private int _firmwareBytes;
        // The frequency each scanning receiver reports next.
        private readonly Dictionary<byte, int> _scanFreqHz = new Dictionary<byte, int>();

        public Mcr42(TextWriter log)
        {
            _log = log;

            // Model (7 characters), option, hardware class and revision, localization.
            Set(UnitAd, NETv2Msg.Cmd.ID, Ascii(Model, 7, '\0').Concat(new byte[] { (byte)'A', 1, 1 }).Concat(Ascii("Eu", 2, ' ')));
            Set(UnitAd, NETv2Msg.Cmd.SERIAL, Ascii(Serial, 10, ' '));
            Set(UnitAd, NETv2Msg.Cmd.APPVER, new byte[] { 1, 0, 0, 0 });
            Set(UnitAd, NETv2Msg.Cmd.BOOTVER, new byte[] { 1, 0, 0, 0 });
            // Receiver node, bootloader supported (not running): the processor reads it last in a browse.
            Set(UnitAd, NETv2Msg.Cmd.WHO, new byte[] { 2, 0x01 });
            // Receivers, groups, channels, no base, no top feed (model and 3-character name), line
            // output present, first display type.
            Set(UnitAd, NETv2Msg.Cmd.CONFIG, new byte[] { (byte)ReceiverAds.Length, Groups, Channels, 0, 0, 0, 0, 0, 0x01, 0x00 });
            Set(UnitAd, NETv2Msg.Cmd.LINE_MODE, new byte[] { 0 });

            for (int gr = 0; gr < Groups; gr++)
            {
                // Visible and unlocked, 8-character name, 32-character description.
                Set(UnitAd, NETv2Msg.Cmd.MEMGROUP, new[] { (byte)gr }, new byte[] { 0x03 }.Concat(Ascii("", 8, ' ')).Concat(Ascii("", 32, '\0')));
                for (int ch = 0; ch < Channels; ch++)
                    Set(UnitAd, NETv2Msg.Cmd.MEMCHANNEL, new[] { (byte)gr, (byte)ch }, new byte[] { 0x03 }.Concat(Freq24(ChannelFreqHz(gr, ch))));
            }

            foreach (byte ad in ReceiverAds)
            {
                Set(ad, NETv2Msg.Cmd.NAME, Ascii("RX" + (ad + 1), 12, ' '));
                // TSQ selection and its four flag bytes.
                Set(ad, NETv2Msg.Cmd.AUDIOMATRIX, new byte[5]);
                Set(ad, NETv2Msg.Cmd.RXCONFIG, UInt16(MinFreqMHz).Concat(UInt16(MaxFreqMHz)).Concat(UInt16(PllStepHz)));
                // Each receiver starts tuned to its channel of group 0.
                Set(ad, NETv2Msg.Cmd.TUNECHANNEL, new byte[] { 0, ad }.Concat(Freq24(ChannelFreqHz(0, ad))));
                Set(ad, NETv2Msg.Cmd.TUNEFREQUENCY, Freq24(ChannelFreqHz(0, ad)));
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
        /// The answer to a request, or null for one the stand-in doesn't understand.
        /// </summary>
        public NETv2Msg Answer(NETv2Msg request)
        {
            byte[] payload;
            lock (_lock)
                payload = AnswerPayload(request.Header.Dest, request.Command, request.Payload ?? new byte[0]);
            if (payload == null)
                return null;
            var header = new NETv2Msg.Hdr(request.Header.Dest, request.Header.Source, request.Header.Token, (byte)payload.Length, AnswerStatus);
            return new NETv2Msg(header, request.Command, payload);
        }

        /// <summary>
        /// A firmware upgrade ends with the run command or with the link: the bytes written since the
        /// last report are reported.
        /// </summary>
        public void LinkClosed()
        {
            lock (_lock)
                ReportFirmware();
        }

        private byte[] AnswerPayload(byte ad, NETv2Msg.Cmd cmd, byte[] p)
        {
            switch (cmd)
            {
                case NETv2Msg.Cmd.OPEN:
                    // INFO byte with bit 0 clear: the session is open.
                    return ad == UnitAd ? new byte[] { 0 } : null;
                case NETv2Msg.Cmd.CLOSE:
                case NETv2Msg.Cmd.SAVE_PARAM:
                    return ReceiverAds.Contains(ad) && p.Length == 0 ? new byte[0] : null;
                case NETv2Msg.Cmd.STATUS_EXT:
                    // Unit status (nothing pending), then the status of each receiver.
                    if (ad != UnitAd || p.Length != 0)
                        return null;
                    return new byte[] { 0 }.Concat(ReceiverAds.SelectMany(rx => ReceiverStatus(rx))).ToArray();
                case NETv2Msg.Cmd.BOOTLOADER:
                    return ad == UnitAd ? Bootloader(p) : null;
                case NETv2Msg.Cmd.TUNECHANNEL:
                    if (p.Length == 2)
                        return TuneChannel(ad, p);
                    break;
                case NETv2Msg.Cmd.STATUS:
                    if (p.Length == 0 && _scanFreqHz.ContainsKey(ad))
                        return ReceiverStatus(ad);
                    break;
                case NETv2Msg.Cmd.SCAN:
                    byte[] settings = Setting(ad, cmd, p);
                    if (settings != null && p.Length > 0)
                        SetScan(ad, settings);
                    return settings;
            }
            return Setting(ad, cmd, p);
        }

        private byte[] Setting(byte ad, NETv2Msg.Cmd cmd, byte[] p)
        {
            KeyLengths.TryGetValue(cmd, out int keyLength);
            if (p.Length < keyLength || !_values.TryGetValue(Key(ad, cmd, p.Take(keyLength)), out byte[] value))
                return null;
            int written = p.Length - keyLength;
            if (written > value.Length || (written > 0 && ReadOnly.Contains(cmd)))
                return null;
            Array.Copy(p, keyLength, value, 0, written);
            return p.Take(keyLength).Concat(value).ToArray();
        }

        /// <summary>
        /// Tuning a receiver to a group and channel tunes it to that channel's frequency.
        /// </summary>
        private byte[] TuneChannel(byte ad, byte[] grCh)
        {
            if (!ReceiverAds.Contains(ad) || !_values.TryGetValue(Key(UnitAd, NETv2Msg.Cmd.MEMCHANNEL, grCh), out byte[] channel))
                return null;
            byte[] freq = channel.Skip(1).ToArray();
            Setting(ad, NETv2Msg.Cmd.TUNEFREQUENCY, freq);
            return Setting(ad, NETv2Msg.Cmd.TUNECHANNEL, grCh.Concat(freq).ToArray());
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
        private byte[] ReceiverStatus(byte ad)
        {
            byte[] status = _values[Key(ad, NETv2Msg.Cmd.STATUS, new byte[0])];
            if (!_scanFreqHz.TryGetValue(ad, out int freqHz))
                return status;
            byte[] settings = _values[Key(ad, NETv2Msg.Cmd.SCAN, new byte[0])];
            int next = freqHz + Freq(settings, 6);
            _scanFreqHz[ad] = next > Freq(settings, 3) ? Freq(settings, 0) : next;
            return new byte[] { (byte)(status[0] | 0x30), status[1], status[2] }.Concat(Freq24(freqHz)).ToArray();
        }

        private byte[] Bootloader(byte[] p)
        {
            if (p.Length == 0)
                return null;
            switch ((NETv2Msg.SubCmd)p[0])
            {
                case NETv2Msg.SubCmd.BL_ERASE:
                    if (p.Length != BlHeaderSize || Int32(p, 5) < 0)
                        return null;
                    foreach (int a in Enumerable.Range(Int32(p, 1), Int32(p, 5)))
                        _flash.Remove(a);
                    return p;
                case NETv2Msg.SubCmd.BL_WRITE:
                    if (p.Length < BlHeaderSize || p.Length - BlHeaderSize != Int32(p, 5))
                        return null;
                    for (int i = BlHeaderSize; i < p.Length; i++)
                        _flash[Int32(p, 1) + i - BlHeaderSize] = p[i];
                    _firmwareBytes += p.Length - BlHeaderSize;
                    return p.Take(BlHeaderSize).ToArray();
                case NETv2Msg.SubCmd.BL_READ:
                    // Sub-command and the bytes read; erased flash reads 0xFF.
                    if (p.Length != BlHeaderSize || Int32(p, 5) < 0 || Int32(p, 5) > NETv2Msg.MAX_SIZE - NETv2Msg.NO_DATA_SIZE - 1)
                        return null;
                    return new[] { p[0] }.Concat(Enumerable.Range(Int32(p, 1), Int32(p, 5)).Select(a => _flash.TryGetValue(a, out byte b) ? b : (byte)0xFF)).ToArray();
                case NETv2Msg.SubCmd.BL_RESET:
                case NETv2Msg.SubCmd.BL_MICRO:
                    if (p.Length != 2)
                        return null;
                    ReportFirmware();
                    return p;
            }
            return null;
        }

        private void ReportFirmware()
        {
            if (_firmwareBytes == 0)
                return;
            _log.WriteLine($"DeviceStandIn: received {_firmwareBytes} firmware bytes");
            _firmwareBytes = 0;
        }

        private void Set(byte ad, NETv2Msg.Cmd cmd, IEnumerable<byte> value)
        {
            Set(ad, cmd, new byte[0], value);
        }

        private void Set(byte ad, NETv2Msg.Cmd cmd, byte[] key, IEnumerable<byte> value)
        {
            _values[Key(ad, cmd, key)] = value.ToArray();
        }

        private static string Key(byte ad, NETv2Msg.Cmd cmd, IEnumerable<byte> key)
        {
            return $"{ad}/{(int)cmd}/{BitConverter.ToString(key.ToArray())}";
        }

        private static int ChannelFreqHz(int gr, int ch)
        {
            return (MinFreqMHz + gr * Channels + ch) * 1000000;
        }

        private static byte[] Ascii(string text, int size, char pad)
        {
            return Encoding.ASCII.GetBytes(text.PadRight(size, pad).Substring(0, size));
        }

        private static byte[] UInt16(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Freq24(int freqHz)
        {
            int f = freqHz / FreqUnitHz;
            return new[] { (byte)(f >> 16), (byte)(f >> 8), (byte)f };
        }

        private static int Freq(byte[] data, int index)
        {
            return ((data[index] << 16) | (data[index + 1] << 8) | data[index + 2]) * FreqUnitHz;
        }

        private static int Int32(byte[] data, int index)
        {
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }
    }
}
