// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. This file holds what every NETv2 model the stand-in plays does alike (the
// MCR42 and the MTK952_PLUS): the answer frame, the settings store, the channel memory and tuning, the
// bootloader's flash image and the byte layouts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norberio.Protocol;

namespace DeviceStandIn
{
    /// <summary>
    /// A two-node unit on NETv2 whose multi-byte fields go high byte first; the unit and its first
    /// receiver or transmitter answer on address 0, the others on their own addresses. Every setting
    /// is a value kept per address and command, for some commands behind a key (the sub-command and
    /// the bytes it names; the group; the group and channel): a request carrying only the key reads
    /// the value, one carrying more writes those bytes over the value, and both are answered with key
    /// and value. The bootloader commands fill a flash image.
    /// </summary>
    internal abstract class NetV2Model : IDeviceModel
    {
        /// <summary>
        /// Frequencies travel as 24 bits in 250 Hz units.
        /// </summary>
        protected const int FreqUnitHz = 250;
        protected const byte UnitAd = 0;

        /// <summary>
        /// Status byte of an answer: response code OK with the ack flag (bit 6, NETv2Msg.IsCmdAck).
        /// </summary>
        private const byte AnswerStatus = 0x40 | (byte)NetMsg.RespCode.OK;

        /// <summary>
        /// Bootloader requests: sub-command, then address and size as 32-bit values.
        /// </summary>
        private const int BlHeaderSize = 1 + 4 + 4;

        private readonly TextWriter _log;
        private readonly object _lock = new object();
        private readonly Dictionary<string, byte[]> _values = new Dictionary<string, byte[]>();
        private readonly Dictionary<int, byte> _flash = new Dictionary<int, byte>();
        private int _firmwareBytes;
        private readonly HashSet<NETv2Msg.Cmd> _subCommanded;
        private readonly Dictionary<string, int> _keyLengths;
        private readonly HashSet<string> _readOnly;

        /// <summary>
        /// nodeAds: the addresses of the receivers or transmitters. subCommanded: the commands whose
        /// requests start with a sub-command (its key unless keyLengths names another length).
        /// keyLengths and readOnly go by Rule: a command, or a command and sub-command.
        /// </summary>
        protected NetV2Model(TextWriter log, byte[] nodeAds, HashSet<NETv2Msg.Cmd> subCommanded,
            Dictionary<string, int> keyLengths, HashSet<string> readOnly)
        {
            _log = log;
            NodeAds = nodeAds;
            _subCommanded = subCommanded;
            _keyLengths = keyLengths;
            _readOnly = readOnly;
        }

        protected byte[] NodeAds { get; }

        /// <summary>
        /// The unit's own status, at the start of STATUS_EXT before each receiver's or transmitter's.
        /// </summary>
        protected abstract byte[] UnitStatus { get; }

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
            var header = new NETv2Msg.Hdr(AnswerSource(request.Header.Dest), request.Header.Source, request.Header.Token, (byte)payload.Length, AnswerStatus);
            return new NETv2Msg(header, request.Command, payload);
        }

        /// <summary>
        /// A firmware upgrade ends with a reset or run command or with the link: the bytes written
        /// since the last report are reported.
        /// </summary>
        public void LinkClosed()
        {
            lock (_lock)
                ReportFirmware();
        }

        /// <summary>
        /// The address an answer comes from: the one asked.
        /// </summary>
        protected virtual byte AnswerSource(byte dest)
        {
            return dest;
        }

        /// <summary>
        /// The commands both models answer alike; a model answers its own first and hands the rest here.
        /// </summary>
        protected virtual byte[] AnswerPayload(byte ad, NETv2Msg.Cmd cmd, byte[] p)
        {
            switch (cmd)
            {
                case NETv2Msg.Cmd.OPEN:
                    // Any password opens the session: INFO byte with bit 0 clear.
                    return ad == UnitAd ? new byte[] { 0 } : null;
                case NETv2Msg.Cmd.SAVE_PARAM:
                    return NodeAds.Contains(ad) && p.Length == 0 ? new byte[0] : null;
                case NETv2Msg.Cmd.STATUS_EXT:
                    // Unit status, then the status of each receiver or transmitter.
                    if (ad != UnitAd || p.Length != 0)
                        return null;
                    return UnitStatus.Concat(NodeAds.SelectMany(NodeStatus)).ToArray();
                case NETv2Msg.Cmd.BOOTLOADER:
                    return ad == UnitAd ? Bootloader(p) : null;
                case NETv2Msg.Cmd.TUNECHANNEL:
                    if (p.Length == 2)
                        return TuneChannel(ad, p);
                    break;
            }
            return Setting(ad, cmd, p);
        }

        /// <summary>
        /// A receiver's or transmitter's status in STATUS_EXT: its STATUS.
        /// </summary>
        protected virtual byte[] NodeStatus(byte ad)
        {
            return Value(ad, NETv2Msg.Cmd.STATUS);
        }

        /// <summary>
        /// The bytes written after the key that go before the value's start (none).
        /// </summary>
        protected virtual int ValueOffset(string rule)
        {
            return 0;
        }

        protected byte[] Setting(byte ad, NETv2Msg.Cmd cmd, byte[] p)
        {
            if (_subCommanded.Contains(cmd) && p.Length == 0)
                return null;
            string rule = _subCommanded.Contains(cmd) ? Rule(cmd, (NETv2Msg.SubCmd)p[0]) : Rule(cmd);
            if (!_keyLengths.TryGetValue(rule, out int keyLength))
                keyLength = _subCommanded.Contains(cmd) ? 1 : 0;
            if (p.Length < keyLength || !_values.TryGetValue(Key(ad, cmd, p.Take(keyLength)), out byte[] value))
                return null;
            int offset = ValueOffset(rule);
            int written = p.Length - keyLength;
            if (written > 0 && (_readOnly.Contains(rule) || offset + written > value.Length))
                return null;
            Array.Copy(p, keyLength, value, offset, written);
            return p.Take(keyLength).Concat(value).ToArray();
        }

        /// <summary>
        /// The value kept for the address, command and key, or null.
        /// </summary>
        protected byte[] Value(byte ad, NETv2Msg.Cmd cmd, params byte[] key)
        {
            return _values.TryGetValue(Key(ad, cmd, key), out byte[] value) ? value : null;
        }

        /// <summary>
        /// Tuning a receiver or transmitter to a group and channel tunes it to that channel's frequency.
        /// </summary>
        private byte[] TuneChannel(byte ad, byte[] grCh)
        {
            if (!NodeAds.Contains(ad) || !_values.TryGetValue(Key(UnitAd, NETv2Msg.Cmd.MEMCHANNEL, grCh), out byte[] channel))
                return null;
            byte[] freq = channel.Skip(1).ToArray();
            Setting(ad, NETv2Msg.Cmd.TUNEFREQUENCY, freq);
            return Setting(ad, NETv2Msg.Cmd.TUNECHANNEL, grCh.Concat(freq).ToArray());
        }

        private byte[] Bootloader(byte[] p)
        {
            if (p.Length == 0)
                return null;
            switch ((NETv2Msg.SubCmd)p[0])
            {
                case NETv2Msg.SubCmd.BL_ERASE:
                    if (p.Length != BlHeaderSize || !InFlash(Int32(p, 1), Int32(p, 5)))
                        return null;
                    foreach (int a in Enumerable.Range(Int32(p, 1), Int32(p, 5)))
                        _flash.Remove(a);
                    return p;
                case NETv2Msg.SubCmd.BL_WRITE:
                    if (p.Length < BlHeaderSize || p.Length - BlHeaderSize != Int32(p, 5) || !InFlash(Int32(p, 1), Int32(p, 5)))
                        return null;
                    for (int i = BlHeaderSize; i < p.Length; i++)
                        _flash[Int32(p, 1) + i - BlHeaderSize] = p[i];
                    _firmwareBytes += p.Length - BlHeaderSize;
                    return p.Take(BlHeaderSize).ToArray();
                case NETv2Msg.SubCmd.BL_READ:
                    // Sub-command and the bytes read; erased flash reads 0xFF.
                    if (p.Length != BlHeaderSize || !InFlash(Int32(p, 1), Int32(p, 5)) || Int32(p, 5) > NETv2Msg.MAX_SIZE - NETv2Msg.NO_DATA_SIZE - 1)
                        return null;
                    return new[] { p[0] }.Concat(Enumerable.Range(Int32(p, 1), Int32(p, 5)).Select(a => _flash.TryGetValue(a, out byte b) ? b : (byte)0xFF)).ToArray();
                case NETv2Msg.SubCmd.BL_RESET:
                case NETv2Msg.SubCmd.BL_MICRO:
                    if (p.Length != 2)
                        return null;
                    if (p[0] == (byte)NETv2Msg.SubCmd.BL_RESET)
                        Reset(p[1] != 0);
                    ReportFirmware();
                    return p;
            }
            return null;
        }

        /// <summary>
        /// True when the bootloader may erase, write or read the size bytes from the address: any
        /// size not below zero, anywhere.
        /// </summary>
        protected virtual bool InFlash(int address, int size)
        {
            return size >= 0;
        }

        /// <summary>
        /// A reset into the bootloader or the application: nothing changes.
        /// </summary>
        protected virtual void Reset(bool intoBootloader)
        {
        }

        private void ReportFirmware()
        {
            if (_firmwareBytes == 0)
                return;
            _log.WriteLine($"DeviceStandIn: received {_firmwareBytes} firmware bytes");
            _firmwareBytes = 0;
        }

        /// <summary>
        /// The unit's ID (model in 7 characters, option, hardware class and revision, localization),
        /// serial number and bootloader version.
        /// </summary>
        protected void SetIdentity(string model, byte hwRevision, string serial)
        {
            Set(UnitAd, NETv2Msg.Cmd.ID, Ascii(model, 7, '\0').Concat(new byte[] { (byte)'A', 1, hwRevision }).Concat(Ascii("Eu", 2, ' ')));
            Set(UnitAd, NETv2Msg.Cmd.SERIAL, Ascii(serial, 10, ' '));
            Set(UnitAd, NETv2Msg.Cmd.BOOTVER, new byte[] { 1, 0, 0, 0 });
        }

        /// <summary>
        /// Visible and unlocked, 8-character name, 32-character description.
        /// </summary>
        protected void SetGroup(int gr)
        {
            Set(UnitAd, NETv2Msg.Cmd.MEMGROUP, new[] { (byte)gr }, new byte[] { 0x03 }.Concat(Ascii("", 8, ' ')).Concat(Ascii("", 32, '\0')));
        }

        protected void SetChannel(int gr, int ch, int freqHz)
        {
            Set(UnitAd, NETv2Msg.Cmd.MEMCHANNEL, new[] { (byte)gr, (byte)ch }, new byte[] { 0x03 }.Concat(Freq24(freqHz)));
        }

        /// <summary>
        /// A receiver or transmitter tuned to channel ad of group 0, at that channel's frequency.
        /// </summary>
        protected void SetTuned(byte ad, int freqHz)
        {
            Set(ad, NETv2Msg.Cmd.TUNECHANNEL, new byte[] { 0, ad }.Concat(Freq24(freqHz)));
            Set(ad, NETv2Msg.Cmd.TUNEFREQUENCY, Freq24(freqHz));
        }

        protected void Set(byte ad, NETv2Msg.Cmd cmd, IEnumerable<byte> value)
        {
            Set(ad, cmd, new byte[0], value);
        }

        protected void Set(byte ad, NETv2Msg.Cmd cmd, byte[] key, IEnumerable<byte> value)
        {
            _values[Key(ad, cmd, key)] = value.ToArray();
        }

        protected static string Rule(NETv2Msg.Cmd cmd)
        {
            return ((int)cmd).ToString();
        }

        protected static string Rule(NETv2Msg.Cmd cmd, NETv2Msg.SubCmd sub)
        {
            return $"{(int)cmd}/{(int)sub}";
        }

        private static string Key(byte ad, NETv2Msg.Cmd cmd, IEnumerable<byte> key)
        {
            return $"{ad}/{(int)cmd}/{BitConverter.ToString(key.ToArray())}";
        }

        protected static byte[] Ascii(string text, int size, char pad)
        {
            return Encoding.ASCII.GetBytes(text.PadRight(size, pad).Substring(0, size));
        }

        protected static byte[] UInt16(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        protected static byte[] Int32(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        protected static byte[] Freq24(int freqHz)
        {
            int f = freqHz / FreqUnitHz;
            return new[] { (byte)(f >> 16), (byte)(f >> 8), (byte)f };
        }

        protected static int Freq(byte[] data, int index)
        {
            return ((data[index] << 16) | (data[index + 1] << 8) | data[index + 2]) * FreqUnitHz;
        }

        protected static int Int32(byte[] data, int index)
        {
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }
    }
}
