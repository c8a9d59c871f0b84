// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. This file holds the MTK952_PLUS two-transmitter unit, as far as the MTK952
// processor (SeldeVo.MTK952.FSProc, RfTx), its settings pages, its configuration plug-in, its Ember+
// tree and the firmware upgrade ask it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norberio.Protocol;

namespace DeviceStandIn
{
    /// <summary>
    /// The MTK952_PLUS as the stand-in plays it: a two-transmitter unit on NETv2 (NetV2Model); the
    /// unit and the first transmitter answer on address 0, the second transmitter on 1. As in the
    /// MCR42, settings are kept behind a key for some commands (the sub-command and the bytes it
    /// names). The bootloader commands fill a flash image made of the unit's sixteen flash areas.
    /// </summary>
    internal class Mtk952 : NetV2Model
    {
        public const string Model = "MTK952_PLUS";

        /// <summary>
        /// The unit names itself in the 7-character model field of its ID; this is the product name
        /// discovery and WDevice give the MTK952_PLUS.
        /// </summary>
        public const string ProductName = "MTK952A";

        // The stand-in's own choices: RF band, serial number, firmware versions.
        private const int MinFreqMHz = 470;
        private const int MaxFreqMHz = 790;
        private const int PllStepHz = 25000;
        private const string Serial = "STANDIN952";
        private static readonly byte[] MainVersion = { 4, 0, 1, 0 };
        private static readonly byte[] DspVersion = { 1, 0, 0, 0 };

        /// <summary>
        /// The channel memory the MTK952 processor sets up: 40 groups of 60 channels, and the sync
        /// group with a channel per transmitter. Channel n of group g starts at 470 MHz + (60g + n) x
        /// 100 kHz (layout not in the code: the stand-in's own plan).
        /// </summary>
        private const int Groups = 40;
        private const int Channels = 60;
        private const int SyncGroup = 100;
        private const int ChannelSpacingHz = 100000;

        private static readonly byte[] TxAds = { 0, 1 };

        /// <summary>
        /// The processor reads the unit's errors and events on this address; they are answered from
        /// the unit address, which the processor takes them on (layout not in the code).
        /// </summary>
        private const byte AllAd = 0xFF;

        /// <summary>
        /// The flash areas FSProc gives the MTK952_PLUS: sixteen areas of 0x4000 bytes, 0x10000 apart.
        /// </summary>
        private const int FlashBase = 0xE88000;
        private const int FlashAreaSize = 0x4000;
        private const int FlashAreaSpacing = 0x10000;
        private const int FlashAreas = 16;

        /// <summary>
        /// The modes the unit can load: ENS-Wisy Stereo (0x00) and ENS-Wisy (0x10), with the
        /// parameter values the MTK952 mode table gives them, index by index (name, mono, compander,
        /// HP filter, LP filter, pre-emphasis, peak deviation, TSQ in 0.1 Hz, TSQ deviation).
        /// </summary>
        private static readonly Dictionary<byte, byte[][]> ModeValues = new Dictionary<byte, byte[][]>
        {
            { 0x00, new[] { Ascii("ENS-Wisy Stereo", 16, '\0'), new byte[] { 0 }, new byte[] { 22 }, UInt16(0), UInt16(15000), UInt16(0), Int32(48000), Int32(0), UInt16(0) } },
            { 0x10, new[] { Ascii("ENS-Wisy", 16, '\0'), new byte[] { 1 }, new byte[] { 22 }, UInt16(0), UInt16(20000), UInt16(0), Int32(56000), Int32(327890), UInt16(2600) } },
        };

        /// <summary>
        /// Preset types: 10 default and 4 user presets, and a mode preset per loadable mode, indexed
        /// by the mode code.
        /// </summary>
        private const byte PresetDefault = 1;
        private const byte PresetUser = 2;
        private const byte PresetMode = 3;

        /// <summary>
        /// Commands whose requests start with a sub-command.
        /// </summary>
        private static readonly HashSet<NETv2Msg.Cmd> SubCommanded = new HashSet<NETv2Msg.Cmd>
        {
            NETv2Msg.Cmd.MODE, NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.Cmd.EQ, NETv2Msg.Cmd.PRESET, NETv2Msg.Cmd.SYNC,
            NETv2Msg.Cmd.NRSYSTEM, NETv2Msg.Cmd.PWR, NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.Cmd.PANEL_CFG,
        };

        /// <summary>
        /// Key lengths other than none (plain commands) or the sub-command alone.
        /// </summary>
        private static readonly Dictionary<string, int> KeyLengths = new Dictionary<string, int>
        {
            { Rule(NETv2Msg.Cmd.MEMGROUP), 1 },
            { Rule(NETv2Msg.Cmd.MEMCHANNEL), 2 },
            { Rule(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_MEM), 3 },
            { Rule(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_CTRL), 2 },
            { Rule(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG), 2 },
            { Rule(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_DSP_DIGITAL), 2 },
            { Rule(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BAND), 3 },
            { Rule(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_MEM), 4 },
            { Rule(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_VALID), 3 },
            { Rule(NETv2Msg.Cmd.SYNC, NETv2Msg.SubCmd.SYNC_PARAM), 2 },
            { Rule(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_NAME), 2 },
            { Rule(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_DATA), 3 },
        };

        private static readonly HashSet<string> ReadOnly = new HashSet<string>
        {
            Rule(NETv2Msg.Cmd.ID), Rule(NETv2Msg.Cmd.SERIAL), Rule(NETv2Msg.Cmd.APPVER), Rule(NETv2Msg.Cmd.BOOTVER),
            Rule(NETv2Msg.Cmd.CONFIG), Rule(NETv2Msg.Cmd.STATUS), Rule(NETv2Msg.Cmd.READ_PWR), Rule(NETv2Msg.Cmd.TEMP),
            Rule(NETv2Msg.Cmd.V_MONITOR), Rule(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_MEM),
            Rule(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_ENUM), Rule(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_RX_ENUM),
            Rule(NETv2Msg.Cmd.NRSYSTEM, NETv2Msg.SubCmd.NRSYSTEM_ENUM), Rule(NETv2Msg.Cmd.PWR, NETv2Msg.SubCmd.PWR_SET_ENUM),
            Rule(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_NAME), Rule(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_DATA),
            Rule(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_PWR_PROFILE),
        };

        private bool _bootloaderRunning;

        public Mtk952(TextWriter log)
            : base(log, TxAds, SubCommanded, KeyLengths, ReadOnly)
        {
            // Hardware class 1 revision 4: external attenuation measured.
            SetIdentity(ProductName, 4, Serial);
            // Main, application and DSP versions.
            Set(UnitAd, NETv2Msg.Cmd.APPVER, MainVersion.Concat(MainVersion).Concat(DspVersion));
            // HW type, boards (master/slave board), output, band, PLL step, channel memory size.
            Set(UnitAd, NETv2Msg.Cmd.CONFIG, new byte[] { 0 }.Concat(UInt16(0x0001)).Concat(new byte[] { 0 })
                .Concat(UInt16(MinFreqMHz)).Concat(UInt16(MaxFreqMHz)).Concat(UInt16(PllStepHz)).Concat(new byte[] { Groups, Channels }));
            Set(UnitAd, NETv2Msg.Cmd.IP, new byte[4]);
            // RF amplifier, RF generator, micro, power supply in degrees C.
            Set(UnitAd, NETv2Msg.Cmd.TEMP, new byte[] { 35, 40, 45, 38 });
            Set(UnitAd, NETv2Msg.Cmd.V_MONITOR, new[] { -12500, 12500, 5000, 8000, 5000, 3300, 12000, 22000 }.SelectMany(mV => UInt16(mV)));
            // Internal generator, left and right in Hz.
            Set(UnitAd, NETv2Msg.Cmd.INT_GEN, UInt16(1000).Concat(UInt16(1000)));
            // Auto status off, period in ms.
            Set(UnitAd, NETv2Msg.Cmd.AUTOSTATUS, new byte[] { 0 }.Concat(UInt16(1000)));
            Set(UnitAd, NETv2Msg.Cmd.LOCK, new byte[] { 0 });
            Set(UnitAd, NETv2Msg.Cmd.PANEL_CFG, Sub(NETv2Msg.SubCmd.PANEL_CFG_MENU_TYPE), new byte[] { 0 });
            Set(UnitAd, NETv2Msg.Cmd.RF_SETTINGS, Sub(NETv2Msg.SubCmd.RF_SETTINGS_PWR_PROFILE), new byte[] { 0 }.Concat(Ascii("STANDARD", 12, '\0')));
            // Power set table in mW, zero ends it.
            Set(UnitAd, NETv2Msg.Cmd.PWR, Sub(NETv2Msg.SubCmd.PWR_SET_ENUM), new[] { 10, 50, 100 }.Concat(Enumerable.Repeat(0, 13)).SelectMany(UInt16));
            // Power limit table 0: 100 mW up to the band's top, then records of zero.
            Set(UnitAd, NETv2Msg.Cmd.PWR_LIMIT, new[] { (byte)NETv2Msg.SubCmd.PWR_LIMIT_NAME, (byte)0 }, Ascii("STANDIN", 12, ' '));
            for (int r = 0; r < 48; r++)
                Set(UnitAd, NETv2Msg.Cmd.PWR_LIMIT, new[] { (byte)NETv2Msg.SubCmd.PWR_LIMIT_DATA, (byte)0, (byte)r },
                    r == 0 ? Int32(MaxFreqMHz * 1000000).Concat(UInt16(100)) : new byte[6]);

            // Loadable modes, receivers and compander (noise reduction) codes as bit maps.
            Set(UnitAd, NETv2Msg.Cmd.MODE, Sub(NETv2Msg.SubCmd.MODE_ENUM), BitMap(ModeValues.Keys.Select(c => (int)c)));
            Set(UnitAd, NETv2Msg.Cmd.MODE, Sub(NETv2Msg.SubCmd.MODE_RX_ENUM), BitMap(new[] { 0x10, 0x11 }));
            Set(UnitAd, NETv2Msg.Cmd.NRSYSTEM, Sub(NETv2Msg.SubCmd.NRSYSTEM_ENUM), BitMap(new[] { 17, 22, 27 }));
            foreach (var mode in ModeValues)
            {
                for (int param = 0; param < mode.Value.Length; param++)
                    Set(UnitAd, NETv2Msg.Cmd.MODE, new[] { (byte)NETv2Msg.SubCmd.MODE_MEM, mode.Key, (byte)param }, mode.Value[param]);
            }

            // Presets: the first default preset is valid; every preset holds each of its parameters.
            for (int i = 0; i < 10; i++)
                SetPreset(PresetDefault, (byte)i, i == 0, "PRESET " + (i + 1), 0x10);
            for (int i = 0; i < 4; i++)
                SetPreset(PresetUser, (byte)i, false, "USER " + (i + 1), 0x10);
            foreach (byte code in ModeValues.Keys)
                SetPreset(PresetMode, code, false, "MODE " + code, code);

            for (int gr = 0; gr < Groups; gr++)
            {
                SetGroup(gr);
                for (int ch = 0; ch < Channels; ch++)
                    SetChannel(gr, ch, ChannelFreqHz(gr, ch));
            }
            SetGroup(SyncGroup);
            foreach (byte ad in TxAds)
                SetChannel(SyncGroup, ad, ChannelFreqHz(0, ad));

            foreach (byte ad in TxAds)
            {
                // PLL locked, TX and RF on; mono LED; AF left, right and deviation (level, peak),
                // TX, reflected and antenna power (1/10000 W), SWR in hundredths.
                Set(ad, NETv2Msg.Cmd.STATUS, new byte[] { 0x34, 0x00, 0x01 }.Concat(new[] { 0, 0, 0, 0, 0, 0, 500, 10, 490, 110 }.SelectMany(UInt16)));
                Set(ad, NETv2Msg.Cmd.NAME, Ascii("TX" + (ad + 1), 12, ' '));
                // Each transmitter starts tuned to its channel of group 0.
                SetTuned(ad, ChannelFreqHz(0, ad));
                // Display timeout, contrast.
                Set(ad, NETv2Msg.Cmd.DISPLAY, new byte[] { 45, 10 });
                // RF power (mW) and RF on.
                Set(ad, NETv2Msg.Cmd.RF_PWR, UInt16(50).Concat(new byte[] { 1 }));
                // Transmitted, reflected, antenna attenuation (half dB), antenna power.
                Set(ad, NETv2Msg.Cmd.READ_PWR, new[] { 50, 1, 0, 49 }.SelectMany(UInt16));
                Set(ad, NETv2Msg.Cmd.AUDIO_SRC, new byte[] { 2 });
                Set(ad, NETv2Msg.Cmd.MONO_CONFIG, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.MASTER_SLAVE, new byte[] { 1 });
                Set(ad, NETv2Msg.Cmd.EXT_ATT_MEAS, new byte[] { 0 });
                Set(ad, NETv2Msg.Cmd.PWR_ON_STARTUP, new byte[] { 0 });
                // Gains: value, min, max and the 0 dB offset.
                Set(ad, NETv2Msg.Cmd.INPUT_LEVEL, Sub(NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN), new[] { 14, 0, 30, 10 }.SelectMany(UInt16));
                for (byte ch = 0; ch < 2; ch++)
                {
                    Set(ad, NETv2Msg.Cmd.INPUT_LEVEL, new[] { (byte)NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG, ch }, new[] { 0, -12, 12, 0 }.SelectMany(UInt16));
                    Set(ad, NETv2Msg.Cmd.INPUT_LEVEL, new[] { (byte)NETv2Msg.SubCmd.INPUT_LEVEL_DSP_DIGITAL, ch }, new[] { 0, -12, 12, 0 }.SelectMany(UInt16));
                }
                Set(ad, NETv2Msg.Cmd.INPUT_LEVEL, Sub(NETv2Msg.SubCmd.INPUT_LEVEL_LINKED), new byte[] { 0 });
                // Equalizer bypassed; per band and parameter a gain (signed) or a table index.
                Set(ad, NETv2Msg.Cmd.EQ, Sub(NETv2Msg.SubCmd.EQ_BYPASS), new byte[] { 1 });
                foreach (var bandParam in new[] { new byte[] { 0, 0, 0 }, new byte[] { 0, 1, 2 }, new byte[] { 1, 0, 0 }, new byte[] { 1, 1, 0 }, new byte[] { 1, 2, 1 }, new byte[] { 2, 0, 0 }, new byte[] { 2, 1, 0 } })
                    Set(ad, NETv2Msg.Cmd.EQ, new[] { (byte)NETv2Msg.SubCmd.EQ_BAND, bandParam[0], bandParam[1] }, new[] { bandParam[2] });
                // Mode ENS-Wisy selected; each mode parameter with its editable flag, then the value.
                Set(ad, NETv2Msg.Cmd.MODE, Sub(NETv2Msg.SubCmd.MODE_SELECT), new byte[] { 0x10 });
                for (int param = 1; param < ModeValues[0x10].Length; param++)
                    Set(ad, NETv2Msg.Cmd.MODE, new[] { (byte)NETv2Msg.SubCmd.MODE_CTRL, (byte)param }, new byte[] { 0 }.Concat(ModeValues[0x10][param]));
                Set(ad, NETv2Msg.Cmd.MODE, Sub(NETv2Msg.SubCmd.MODE_RX_SELECT), new byte[] { 0x10 });
                // No preset loaded (type, index).
                Set(ad, NETv2Msg.Cmd.PRESET, Sub(NETv2Msg.SubCmd.PRESET_LOAD), new byte[] { 0, 0 });
                // Receiver sync parameters: value, min, max, step.
                var sync = new[] { new sbyte[] { 0, 0, 2, 1 }, new sbyte[] { 0, -18, 18, 1 }, new sbyte[] { 0, -18, 18, 1 }, new sbyte[] { 0, -14, 14, 2 },
                    new sbyte[] { 0, -14, 14, 2 }, new sbyte[] { 0, 0, 3, 1 }, new sbyte[] { 0, 0, 2, 1 }, new sbyte[] { 0, 0, 14, 1 }, new sbyte[] { 0, 0, 4, 1 } };
                for (int i = 0; i < sync.Length; i++)
                    Set(ad, NETv2Msg.Cmd.SYNC, new[] { (byte)NETv2Msg.SubCmd.SYNC_PARAM, (byte)i }, sync[i].Select(v => (byte)v));
            }
        }

        /// <summary>
        /// Unit status: PLL locked, AC supply (FSProc reads a 48-byte unit status with both
        /// transmitters' status).
        /// </summary>
        protected override byte[] UnitStatus => new byte[] { 0x50, 0x00 };

        /// <summary>
        /// The unit's errors and events, asked on AllAd, come from the unit address.
        /// </summary>
        protected override byte AnswerSource(byte dest)
        {
            return dest == AllAd ? UnitAd : dest;
        }

        protected override byte[] AnswerPayload(byte ad, NETv2Msg.Cmd cmd, byte[] p)
        {
            switch (cmd)
            {
                case NETv2Msg.Cmd.CLOSE:
                    return ad == UnitAd && p.Length == 0 ? new byte[0] : null;
                case NETv2Msg.Cmd.WHO:
                    // Transmitter node; bootloader supported, and running after a reset into it.
                    if (ad != UnitAd || p.Length != 0)
                        return null;
                    return new byte[] { 3, (byte)(0x01 | (_bootloaderRunning ? 0x02 : 0)) };
                case NETv2Msg.Cmd.ERRORS:
                case NETv2Msg.Cmd.EVENTS:
                    // The node the list is of (a transmitter, or 0xFF for the unit), then its codes:
                    // none pending.
                    return p.Length == 0 && (ad == AllAd || TxAds.Contains(ad)) ? new[] { ad } : null;
                case NETv2Msg.Cmd.MODE:
                    if (p.Length == 2 && p[0] == (byte)NETv2Msg.SubCmd.MODE_SELECT)
                        return SelectMode(ad, p[1]);
                    break;
                case NETv2Msg.Cmd.EQ:
                    // The write carries a 16-bit value, the answer the byte the equalizer reads.
                    if (p.Length == 5 && p[0] == (byte)NETv2Msg.SubCmd.EQ_BAND)
                        p = new[] { p[0], p[1], p[2], p[4] };
                    break;
                case NETv2Msg.Cmd.INT_GEN:
                    // The write carries two 32-bit frequencies, the answer the two 16-bit ones it reads.
                    if (p.Length == 8)
                        p = new[] { p[2], p[3], p[6], p[7] };
                    break;
                case NETv2Msg.Cmd.SYNC:
                    if (p.Length == 1 && p[0] == (byte)NETv2Msg.SubCmd.SYNC_SAVE)
                        return TxAds.Contains(ad) ? p : null;
                    break;
                case NETv2Msg.Cmd.PRESET:
                    // A name shorter than its field ends the stored one.
                    if (p.Length > 4 && p[0] == (byte)NETv2Msg.SubCmd.PRESET_MEM && ad == UnitAd
                        && Value(ad, cmd, p.Take(4).ToArray()) is byte[] stored && (p[3] == 0x00 || p[3] == 0x10))
                        p = p.Concat(new byte[Math.Max(0, 4 + stored.Length - p.Length)]).ToArray();
                    break;
            }
            return base.AnswerPayload(ad, cmd, p);
        }

        /// <summary>
        /// A transmitter's mode parameter answers with its editable flag before the value.
        /// </summary>
        protected override int ValueOffset(string rule)
        {
            return rule == Rule(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_CTRL) ? 1 : 0;
        }

        /// <summary>
        /// Selecting a loadable mode gives the transmitter that mode's parameters.
        /// </summary>
        private byte[] SelectMode(byte ad, byte code)
        {
            if (!TxAds.Contains(ad) || !ModeValues.ContainsKey(code))
                return null;
            for (int param = 1; param < ModeValues[code].Length; param++)
                Setting(ad, NETv2Msg.Cmd.MODE, new[] { (byte)NETv2Msg.SubCmd.MODE_CTRL, (byte)param }.Concat(ModeValues[code][param]).ToArray());
            return Setting(ad, NETv2Msg.Cmd.MODE, new[] { (byte)NETv2Msg.SubCmd.MODE_SELECT, code });
        }

        /// <summary>
        /// True when the size bytes from the address lie in one flash area.
        /// </summary>
        protected override bool InFlash(int address, int size)
        {
            int offset = address - FlashBase;
            return size >= 0 && offset >= 0 && offset / FlashAreaSpacing < FlashAreas
                && offset % FlashAreaSpacing + size <= FlashAreaSize;
        }

        /// <summary>
        /// The unit runs the bootloader after a reset into it (WHO says so), the application after
        /// a reset into that.
        /// </summary>
        protected override void Reset(bool intoBootloader)
        {
            _bootloaderRunning = intoBootloader;
        }

        /// <summary>
        /// A preset's validity and parameters (name, flags, lock and load masks, then for transmitter
        /// presets the configuration, RF and audio settings, then the mode and its parameters). Every
        /// parameter may be loaded, none is locked.
        /// </summary>
        private void SetPreset(byte type, byte index, bool valid, string name, byte mode)
        {
            byte[] key = { (byte)NETv2Msg.SubCmd.PRESET_VALID, type, index };
            Set(UnitAd, NETv2Msg.Cmd.PRESET, key, new[] { (byte)(valid ? 1 : 0) });
            var parameters = new Dictionary<byte, byte[]>
            {
                { 0x00, Ascii(name, 16, '\0') },
                { 0x01, UInt16(valid ? 0x0003 : 0) },
                { 0x02, Int32(0).Concat(Int32(0x01FFFFFF)).ToArray() },
                { 0x50, new[] { mode } },
            };
            for (int param = 3; param < ModeValues[mode].Length; param++)
                parameters.Add((byte)(0x50 + param - 2), ModeValues[mode][param]);
            parameters.Add(0x57, ModeValues[mode][2]);
            if (type != PresetMode)
            {
                // Transmitter name, display contrast and timeout, power on startup.
                parameters.Add(0x10, Ascii("TRANSMITTER", 12, '\0'));
                parameters.Add(0x11, new byte[] { 10 });
                parameters.Add(0x12, new byte[] { 45 });
                parameters.Add(0x13, new byte[] { 0 });
                // Group, channel, power, external attenuation, master mode.
                parameters.Add(0x20, new byte[] { 0 });
                parameters.Add(0x21, new byte[] { 0 });
                parameters.Add(0x22, UInt16(10));
                parameters.Add(0x23, new byte[] { 0 });
                parameters.Add(0x24, new byte[] { 0 });
                // Equalizer bypass, low gain and frequency index, mid gain, frequency and Q index,
                // high gain and frequency index.
                byte[] eq = { 1, 0, 2, 0, 0, 1, 0, 0 };
                for (int i = 0; i < eq.Length; i++)
                    parameters.Add((byte)(0x30 + i), new[] { eq[i] });
                // Analog and digital gains (left, right) and modulation gain.
                for (int i = 0; i < 5; i++)
                    parameters.Add((byte)(0x38 + i), UInt16(0));
                // Input, modulation source, left/right linked, receiver.
                parameters.Add(0x3D, new byte[] { 2 });
                parameters.Add(0x3E, new byte[] { 0 });
                parameters.Add(0x3F, new byte[] { 0 });
                parameters.Add(0x40, new byte[] { 0x10 });
            }
            foreach (var parameter in parameters)
                Set(UnitAd, NETv2Msg.Cmd.PRESET, new[] { (byte)NETv2Msg.SubCmd.PRESET_MEM, type, index, parameter.Key }, parameter.Value);
        }

        private static byte[] Sub(NETv2Msg.SubCmd sub)
        {
            return new[] { (byte)sub };
        }

        private static int ChannelFreqHz(int gr, int ch)
        {
            return MinFreqMHz * 1000000 + (gr * Channels + ch) * ChannelSpacingHz;
        }

        /// <summary>
        /// 32 bytes, bit n of byte i set for each code 8i + n.
        /// </summary>
        private static byte[] BitMap(IEnumerable<int> codes)
        {
            var map = new byte[32];
            foreach (int code in codes)
                map[code / 8] |= (byte)(1 << (code % 8));
            return map;
        }
    }
}
