/*
 * Turns device requests into NETv21 frames addressed to one device and hands each frame to the
 * inherited Send, sometimes with a transmit priority. Each method picks a message group and
 * command, packs its arguments into a byte payload (mostly with the inherited Append helpers,
 * which advance a shared offset), and sends NETv21Msg.Create(group, command, address, payload).
 * Many reads and writes share one command and differ only in payload: a null payload asks the
 * device for the value, and a filled payload sets it. Multi-byte values packed by hand follow the
 * inherited _endianness. Datalist and parameter writes put a 4-byte address in front of the
 * encoded value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Serilog.Events;
using Log.Core;
using Norberio.Common;
using Norberio.Transport;
using Norberio.Physical;
using Norberio.Protocol;
using static Norberio.Protocol.MsgData;
using Common = Norberio.Common;
using Norberio.Common.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SeldeVo
{
    /// <summary>
    /// Extends NetV2CmdSender so the same logical commands go out in NETv21 framing; the
    /// netv2OverNetv21 flag is only passed on to the base constructor.
    /// </summary>
    public class NetV21CmdSender : NetV2CmdSender, IFwUpgrader, IMemoryReader, IPlmCmdSender, Common.Data.IParameterCommandSender
    {
        /// <summary>
        /// One frequency range for a spectrum-analysis request, with its 16-bit protocol form
        /// computed once in the constructor; every setter is private, so a band cannot change after
        /// construction.
        /// </summary>
        public class SaBand
        {
            /// <summary>
            /// Multiplier the constructor uses to build the protocol divisor; nothing else reads
            /// it.
            /// </summary>
            private int _khzUnit;

            /// <summary>
            /// Range min frequency.
            /// </summary>
            public int Min { get; private set; }
            /// <summary>
            /// Range max frequency.
            /// </summary>
            public int Max { get; private set; }
            /// <summary>
            /// Range min frequency in unit expressed. Use this for the protocol.
            /// </summary>
            public UInt16 MinUnitKhz { get; private set; }
            /// <summary>
            /// Range max frequency in unit expressed. Use this for the protocol.
            /// </summary>
            public UInt16 MaxUnitKhz { get; private set; }

            /// <summary>
            /// Divides min and max by 1000 × khzUnit with integer division, which drops any
            /// remainder. Example: khzUnit 25 and min 470 000 000 give a divisor of 25 000 and a
            /// MinUnitKhz of 18 800. A khzUnit of 0 raises DivideByZeroException. In the default
            /// unchecked context, a quotient above 65 535 keeps only its low 16 bits after the
            /// UInt16 cast.
            /// </summary>
            public SaBand(int khzUnit, int min, int max)
            {
                _khzUnit = khzUnit;
                Min = min;
                Max = max;

                var unit = 1000 * _khzUnit;
                MinUnitKhz = (UInt16)(Min / unit);
                MaxUnitKhz = (UInt16)(Max / unit);
            }
        }
            
        /// <summary>
        /// Device address written into every frame this class creates, except in the
        /// SendCmd_ResetAlarm overload that takes its own address.
        /// </summary>
        private byte _ad;

        /// <summary>
        /// Keeps ad for building frames and passes it, the endianness and the netv2OverNetv21 flag
        /// to the base unchanged.
        /// </summary>
        public NetV21CmdSender(Sender sender, byte ad, WDevice.Endianness endianness, bool netv2OverNetv21 = false) : base(sender, ad, endianness, netv2OverNetv21)
        {
            _ad = ad;
        }

        /// <summary>
        /// Sends the password one byte per char, keeping only the low 8 bits of each UTF-16 code
        /// unit, so only single-byte characters arrive unchanged. A null or empty password sends
        /// Open with no payload at all.
        /// </summary>
        public override void SendCmd_Open(string psw)
        {
            byte[] payload = null;
            if (!string.IsNullOrEmpty(psw))
            {
                payload = new byte[psw.Length];   
                for (int i = 0; i < payload.Length; ++i)
                {
                    payload[i] = (byte)psw[i];
                }
            }
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.Open, _ad, payload));
        }

        public override void SendCmd_Close()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.Close, _ad, null));
        }

        public override void SendCmd_ReadID()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadID, _ad, null));
        }

        public override void SendCmd_ReadSerial(CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium)
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadSerial, _ad, null));
        }

        public override void SendCmd_ReadWho()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadWho, _ad, null));
        }

        public override void SendCmd_ReadAppVer()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadAppVer, _ad, null));
        }

        public override void SendCmd_ReadBlVer()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadBlVer, _ad, null));
        }

        /// <summary>
        /// Passes the caller's priority through to Send, so status polling can be queued ahead of
        /// or behind other traffic.
        /// </summary>
        public override void SendCmd_ReadStatus(CommMgr.TxPriorityLevel priority)
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadStatus, _ad, null), priority);
        }

        /// <summary>
        /// Extended status read; like SendCmd_ReadStatus, it forwards the caller's priority.
        /// </summary>
        public void SendCmd_ReadStatusExt(CommMgr.TxPriorityLevel priority)
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadStatusExt, _ad, null), priority);
        }

        public override void SendCmd_ReadEvents()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadEvents, _ad, null));
        }

        public override void SendCmd_ReadErrors()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadErrors, _ad, null));
        }

        /// <summary>
        /// Sends Reset with no payload. The overload below sends the same command with a one-byte
        /// flag, so two payload forms of Reset exist.
        /// </summary>
        public void SendCmd_Reset()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.Reset, _ad, null));
        }

        /// <summary>
        /// The payload is exactly one byte: launch_bl, written by AppendBool at index 0.
        /// </summary>
        public override void SendCmd_Reset(bool launch_bl)
        {
            int index = 0;

            byte[] payload = new byte[MsgFormat.Byte.Size];
            AppendBool(payload, ref index, launch_bl);
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.Reset, _ad, payload));
        }

        public void SendCmd_ReadSerialAux()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadSerialAux, _ad, null));
        }

        public override void SendCmd_ReadConfig()
        {
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.ReadConfig, _ad, null));
        }

        /// <summary>
        /// One-byte payload that holds the enable flag, using the same layout as Reset with a flag.
        /// </summary>
        public void SendCmd_EnableLog(bool enable)
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Byte.Size];
            AppendBool(payload, ref index, enable);
            Send(NETv21Msg.Create(MsgGroup.SYSTEM, MsgCommand.SYSTEM.EnableLog, _ad, payload));
        }

        /// <summary>
        /// Builds the 8-byte header shared by the erase, write and read memory commands: address in
        /// bytes 0 to 3, size in bytes 4 to 7. BitConverter.GetBytes returns host byte order, and
        /// the bytes are reversed only for a big-endian device. On a little-endian host, ad
        /// 0x08004000 and size 256 for a big-endian device give 08 00 40 00 00 00 01 00.
        /// </summary>
        private byte[] Bootloader_SetAdSize(Int32 ad, Int32 size)
        {
            // Address + Size
            const int dataSize = sizeof(Int32) + sizeof(Int32);
            byte[] data = new byte[dataSize];

            byte[] column = BitConverter.GetBytes(ad);
            if (_endianness == WDevice.Endianness.Big)
                Array.Reverse(column);
            Array.Copy(column, 0, data, 0, column.Length);

            column = BitConverter.GetBytes(size);
            if (_endianness == WDevice.Endianness.Big)
                Array.Reverse(column);
            Array.Copy(column, 0, data, sizeof(Int32), column.Length);

            return data;
        }

        /// <summary>
        /// Erase carries only the 8-byte address-and-size header; no data follows it.
        /// </summary>
        public override void SendCmd_EraseMemory(Int32 ad, Int32 size)
        {
            DebugAssert.Assert(size > 0, "Erase size can't be zero.");
            byte[] data = Bootloader_SetAdSize(ad, size);
            Send(NETv21Msg.Create(MsgGroup.BOOTLOADER, MsgCommand.BOOTLOADER.Erase, _ad, data));
        }

        /// <summary>
        /// The payload is the 8-byte header, whose size field is buffer.Length, followed by the
        /// buffer itself. A 256-byte write therefore sends 264 payload bytes.
        /// </summary>
        public override void SendCmd_WriteMemory(Int32 ad, byte[] buffer)
        {
            DebugAssert.Assert(buffer != null, "Write buffer can't be null.");
            byte[] options = Bootloader_SetAdSize(ad, buffer.Length);
            byte[] data = new byte[options.Length + buffer.Length];
            Array.Copy(options, 0, data, 0, options.Length);
            Array.Copy(buffer, 0, data, options.Length, buffer.Length);
            Send(NETv21Msg.Create(MsgGroup.BOOTLOADER, MsgCommand.BOOTLOADER.WriteMemory, _ad, data));
        }

        /// <summary>
        /// The same 8-byte header as erase; the header alone forms the request for size bytes
        /// starting at ad.
        /// </summary>
        public override void SendCmd_ReadMemory(Int32 ad, Int32 size)
        {
            DebugAssert.Assert(size > 0, "Read size can't be zero.");
            byte[] data = Bootloader_SetAdSize(ad, size);
            Send(NETv21Msg.Create(MsgGroup.BOOTLOADER, MsgCommand.BOOTLOADER.ReadMemory, _ad, data));
        }

        /// <summary>
        /// The operation code is narrowed to its low byte, so values above 255 wrap.
        /// </summary>
        public override void SendCmd_BootloaderExecute(int op)
        {
            byte[] payload = new byte[MsgFormat.Byte.Size];
            payload[0] = (byte)op;
            Send(NETv21Msg.Create(MsgGroup.BOOTLOADER, MsgCommand.BOOTLOADER.Execute, _ad, payload));
        }

        /// <summary>
        /// Five-byte payload: the Int32 size, then the area byte, which defaults to 0.
        /// </summary>
        public override void SendCmd_UpdateSize(int size, byte area = 0)
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Int32.Size + MsgFormat.Byte.Size];
            AppendInt32(payload, ref index, size);
            AppendUInt8(payload, ref index, area);
            Send(NETv21Msg.Create(MsgGroup.BOOTLOADER, MsgCommand.BOOTLOADER.FW_Update, _ad, payload));
        }

        /// <summary>
        /// A null payload reads the auto-status setting; SendCmd_WriteAutoStatus sends the same
        /// Ctrl command with a payload to change it.
        /// </summary>
        public override void SendCmd_ReadAutoStatus()
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.Ctrl, _ad, null));
        }

        /// <summary>
        /// Three bytes: the enable flag, then the period as UInt16. ms is narrowed without a check,
        /// so 70 000 becomes 4 464 (70 000 − 65 536).
        /// </summary>
        public override void SendCmd_WriteAutoStatus(bool enabled, int ms)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.Bool.Size + MsgFormat.UInt16.Size];
            AppendBool(payload, ref offset, enabled);
            AppendUInt16(payload, ref offset, (UInt16)ms);
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.Ctrl, _ad, payload));
        }

        /// <summary>
        /// Four bytes: period, then timeout, each narrowed to UInt16. SendCmd_GetBlink sends the
        /// same command with no payload to read them.
        /// </summary>
        public void SendCmd_SetBlink(int period, int timeout)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.UInt16.Size * 2];
            AppendUInt16(payload, ref offset, (UInt16)period);
            AppendUInt16(payload, ref offset, (UInt16)timeout);
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.FrontPanelBlink, _ad, payload));
        }

        public void SendCmd_GetBlink()
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.FrontPanelBlink, _ad, null));
        }

        public void SendCmd_SaveAllParams()
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.SavePar, _ad, null));
        }

        /// <summary>
        /// Fourteen-byte payload: start, stop and step as Int32 in that order, then the timeout
        /// narrowed to UInt16.
        /// </summary>
        public override void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.Int32.Size*3 + MsgFormat.UInt16.Size];
            AppendInt32(payload, ref offset, start);
            AppendInt32(payload, ref offset, stop);
            AppendInt32(payload, ref offset, step);
            AppendUInt16(payload, ref offset, (UInt16)timeout);
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.RemoteScan, _ad, payload));
        }

        public override void SendCmd_StopRemoteScan()
        {
            // Stopping the scan is queued at High priority so it is not held behind
            // background traffic.
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.RemoteScanStop, _ad, null), CommMgr.TxPriorityLevel.High);
        }

        /// <summary>
        /// Three bytes: the group number narrowed to a byte, then the timeout as UInt16.
        /// </summary>
        public void SendCmd_StartRemoteGroupScan(int gr, int timeout)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.UInt8.Size + MsgFormat.UInt16.Size];
            AppendUInt8(payload, ref offset, (byte)gr);
            AppendUInt16(payload, ref offset, (UInt16)timeout);
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.RemoteGroupScan, _ad, payload));
        }

        public override void SendCmd_ReadCalTone()
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.CalTone, _ad, null));
        }

        /// <summary>
        /// The first byte, 1, marks a start. This form sends five bytes and the overload with
        /// freqStep and timeStep sends six, so the two start forms differ in payload length and in
        /// their trailing fields.
        /// </summary>
        public void SendCmd_CalToneStart(int mode, int outSel, int level, int freqSel)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.UInt8.Size + MsgFormat.UInt8.Size * 4];
            AppendUInt8(payload, ref offset, 1); //start
            AppendUInt8(payload, ref offset, (byte)mode); //mode
            AppendUInt8(payload, ref offset, (byte)outSel); //selOut
            AppendUInt8(payload, ref offset, (byte)level); //level
            AppendUInt8(payload, ref offset, (byte)freqSel); //freqSel
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.CalTone, _ad, payload));
        }

        /// <summary>
        /// The leading start byte and the next three fields match the five-byte form; the last two
        /// bytes are the step sizes, each narrowed to one byte.
        /// </summary>
        public void SendCmd_CalToneStart(int mode, int outSel, int level, int freqStep, int timeStep)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.UInt8.Size + MsgFormat.UInt8.Size * 5];
            AppendUInt8(payload, ref offset, 1); //start
            AppendUInt8(payload, ref offset, (byte)mode); //mode
            AppendUInt8(payload, ref offset, (byte)outSel); //selOut
            AppendUInt8(payload, ref offset, (byte)level); //level
            AppendUInt8(payload, ref offset, (byte)freqStep); //freqStep in 1/10 MHz
            AppendUInt8(payload, ref offset, (byte)timeStep); //timeStep in ms
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.CalTone, _ad, payload));
        }

        /// <summary>
        /// A single zero byte (start flag cleared) stops the tone; the newly allocated array is
        /// already zero, so no Append call is needed. SendCmd_ReadCalTone sends the same command
        /// with no payload.
        /// </summary>
        public void SendCmd_CalToneStop()
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 1];
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.CalTone, _ad, payload));
        }

        /// <summary>
        /// code goes out unchanged as the payload, so its length and layout are set entirely by the
        /// caller.
        /// </summary>
        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.ActCode, _ad, code));
        }

        public override void SendCmd_ReadTuneCh()
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.TuneCh, _ad, null));
        }

        /// <summary>
        /// Two bytes: group, then channel, each keeping only its low byte. SendCmd_ReadTuneCh sends
        /// the same command with no payload to get the current pair.
        /// </summary>
        public override void SendCmd_WriteTuneCh(int gr, int ch)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 2];
            payload[0] = (byte)gr;
            payload[1] = (byte)ch;
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.TuneCh, _ad, payload));
        }

        /// <summary>
        /// Checks that both lists are non-null and non-empty and throws ArgumentException before
        /// allocating anything. Then it packs, in order, each band's MinUnitKhz and MaxUnitKhz as
        /// UInt16, the antenna byte, the mode byte, and each timing as UInt16. The size is 4 bytes
        /// per band + 2 + 2 bytes per timing, so two bands and three timings give 8 + 2 + 6 = 16
        /// bytes.
        /// </summary>
        public void SendCmd_SaStart(List<SaBand> bands, int antenna, int mode, List<ushort> timings)
        {
            if (bands == null || bands.Count == 0)
                throw new ArgumentException("Null or empty bands.");

            if (timings == null || timings.Count == 0)
                throw new ArgumentException("Null or empty timings.");

            byte[] payload = new byte[sizeof(ushort) * 2 * bands.Count + sizeof(byte) + sizeof(byte) + (sizeof(ushort) * timings.Count)];

            var offset = 0;
            foreach (var band in bands)
            {
                AppendUInt16(payload, ref offset, band.MinUnitKhz);
                AppendUInt16(payload, ref offset, band.MaxUnitKhz);
            }

            AppendUInt8(payload, ref offset, (byte)antenna); //param1
            AppendUInt8(payload, ref offset, (byte)mode); //param2 epri=1, else compander =0

            foreach (var timing in timings)
            {
                AppendUInt16(payload, ref offset, timing);
            }

            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.SaAnalysis, _ad, payload));
        }

        public void SendCmd_ReadAvailableCompander()
        {
            Send(NETv21Msg.Create(MsgGroup.AUTOSTATUS, MsgCommand.AUTOSTATUS.AvailCompander, _ad, null));
        }

        /// <summary>
        /// Reads the timeout that SendCmd_WritePlmCommunicationTimeout sets through the same
        /// command.
        /// </summary>
        public void SendCmd_ReadPlmCommunicationTimeout()
        {
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmCommunicationTimeout, _ad, null));
        }

        /// <summary>
        /// Two-byte payload holding the timeout value as UInt16.
        /// </summary>
        public void SendCmd_WritePlmCommunicationTimeout(UInt16 value)
        {
            byte[] payload = new byte[MsgFormat.UInt16.Size];
            int index = 0;
            AppendUInt16(payload, ref index, value);
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmCommunicationTimeout, _ad, payload));
        }

        /// <summary>
        /// Raw network payloads are tunnelled through the powerline communication command. The
        /// overload without a priority uses High.
        /// </summary>
        public override void SendCmd_NetRaw(byte[] payload, CommMgr.TxPriorityLevel priority)
        {
            SendCmd_WritePlmCommunication(payload, priority);
        }

        public override void SendCmd_NetRaw(byte[] payload)
        {
            SendCmd_WritePlmCommunication(payload, CommMgr.TxPriorityLevel.High);
        }

        /// <summary>
        /// Both SendCmd_NetRaw overloads end here. The payload goes to NETv21Msg.Create unchanged
        /// and is queued at High priority unless the caller gives another level.
        /// </summary>
        public void SendCmd_WritePlmCommunication(byte[] payload, CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.High)
        {
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmCommunication, _ad, payload), priority);
        }

        public void SendCmd_ReadPlmGetDevices()
        {
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmGetDevices, _ad, null));
        }
        
        public void SendCmd_ReadPlmDiscovery()
        {
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDiscovery, _ad, null));
        }

        /// <summary>
        /// Two bytes: true (start), then the channel. SendCmd_PlmStopDiscovery sends the same
        /// command with a single false byte, and SendCmd_ReadPlmDiscovery sends it empty, so the
        /// three forms differ only by payload.
        /// </summary>
        public void SendCmd_PlmStartDiscovery(byte channel)
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Byte.Size * 2];
            AppendBool(payload, ref index, true);
            AppendUInt8(payload, ref index, channel);
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDiscovery, _ad, payload));
        }

        public void SendCmd_PlmStopDiscovery()
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Byte.Size];
            AppendBool(payload, ref index, false);
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDiscovery, _ad, payload));
        }

        public void SendCmd_ReadPlmDiscoveryMode()
        {
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDiscoveryMode, _ad, null));
        }

        public void SendCmd_WritePlmDiscoveryMode(byte mode)
        {
            byte[] payload = new byte[] { mode };
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDiscoveryMode, _ad, payload));
        }

        public void SendCmd_ReadPlmDiscoveryInfo()
        {
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDiscoveryInfo, _ad, null));
        }

        /// <summary>
        /// Two bytes: channel, then device index, each narrowed to a byte. SendCmd_PlmCommBegin and
        /// SendCmd_PlmCommEnd use the same layout with their own commands.
        /// </summary>
        public void SendCmd_ReadPlmDeviceInfo(int channel, int deviceIndex)
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Byte.Size * 2];
            AppendUInt8(payload, ref index, (byte)channel);
            AppendUInt8(payload, ref index, (byte)deviceIndex);
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmDeviceInfo, _ad, payload));
        }

        public void SendCmd_WritePlmClearMemory(byte input)
        {
            byte[] payload = new byte[] { input };
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmClearMemory, _ad, payload));
        }

        public void SendCmd_PlmCommBegin(int channel, int deviceIndex)
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Byte.Size * 2];
            AppendUInt8(payload, ref index, (byte)channel);
            AppendUInt8(payload, ref index, (byte)deviceIndex);
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmCommBegin, _ad, payload));
        }

        public void SendCmd_PlmCommEnd(int channel, int deviceIndex)
        {
            int index = 0;
            byte[] payload = new byte[MsgFormat.Byte.Size * 2];
            AppendUInt8(payload, ref index, (byte)channel);
            AppendUInt8(payload, ref index, (byte)deviceIndex);
            Send(NETv21Msg.Create(MsgGroup.PROTOCOL_EXTENSION, MsgCommand.PROTOCOL_EXTENSION.PlmCommEnd, _ad, payload));
        }

        public void SendCmd_PresetEnumerate()
        {
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Enumerate, _ad, null));
        }

        /// <summary>
        /// Two bytes: preset type, then index. Load, ReadName and Clear use the same layout.
        /// </summary>
        public void SendCmd_PresetGetInfo(int type, int index)
        {
            byte[] payload = new byte[(int)(MsgFormat.UInt8.Size * 2)];
            payload[0] = (byte)type;
            payload[1] = (byte)index;
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Info, _ad, payload));
        }

        /// <summary>
        /// The payload is 2 + maxNameLength bytes: type, index, then the name written by
        /// AppendString into a field of maxNameLength bytes. The caller's maxNameLength therefore
        /// fixes the frame size.
        /// </summary>
        public void SendCmd_PresetSave(int type, int index, string name, int maxNameLength)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.UInt8.Size * 2 + maxNameLength];
            AppendUInt8(payload, ref offset, (byte)type);
            AppendUInt8(payload, ref offset, (byte)index);
            AppendString(payload, ref offset, name, maxNameLength);
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Save, _ad, payload));
        }

        public void SendCmd_PresetLoad(int type, int index)
        {
            byte[] payload = new byte[(int)(MsgFormat.UInt8.Size * 2)];
            payload[0] = (byte)type;
            payload[1] = (byte)index;
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Load, _ad, payload));
        }

        /// <summary>
        /// Reading a name sends Rename with only type and index; SendCmd_PresetWriteName sends
        /// Rename with the name field added.
        /// </summary>
        public void SendCmd_PresetReadName(int type, int index)
        {
            byte[] payload = new byte[(int)(MsgFormat.UInt8.Size * 2)];
            payload[0] = (byte)type;
            payload[1] = (byte)index;
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Rename, _ad, payload));
        }

        public void SendCmd_PresetWriteName(int type, int index, string name, int maxNameLength)
        {
            int offset = 0;
            byte[] payload = new byte[MsgFormat.UInt8.Size * 2 + maxNameLength];
            AppendUInt8(payload, ref offset, (byte)type);
            AppendUInt8(payload, ref offset, (byte)index);
            AppendString(payload, ref offset, name, maxNameLength);
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Rename, _ad, payload));
        }

        public void SendCmd_PresetClear(int type, int index)
        {
            byte[] payload = new byte[(int)(MsgFormat.UInt8.Size * 2)];
            payload[0] = (byte)type;
            payload[1] = (byte)index;
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.Clear, _ad, payload));
        }

        public override void SendCmd_PresetRestoreFactory()
        {
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.ItalyReset, _ad, null));
        }

        /// <summary>
        /// One byte: the preset type whose entries are cleared.
        /// </summary>
        public void SendCmd_PresetClearAll(int type)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size];
            payload[0] = (byte)type;
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.ClearAll, _ad, payload));
        }

        public void SendCmd_PresetStoreAllPar()
        {
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.StoreAllPar, _ad, null));
        }

        public void SendCmd_PresetGetLoaded()
        {
            Send(NETv21Msg.Create(MsgGroup.PRESET, MsgCommand.PRESET.GetLoaded, _ad, null));
        }

        public void SendCmd_ReadBridgeEnable()
        {
            Send(NETv21Msg.Create(MsgGroup.PARAMS, MsgCommand.PARAMS.BridgeEnable, _ad, null));
        }

        /// <summary>
        /// One-byte mode, queued at High priority; the read form above uses Send's default.
        /// </summary>
        public void SendCmd_WriteBridgeEnable(int mode)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size];
            payload[0] = (byte)mode;
            Send(NETv21Msg.Create(MsgGroup.PARAMS, MsgCommand.PARAMS.BridgeEnable, _ad, payload), CommMgr.TxPriorityLevel.High);
        }

        /// <summary>
        /// Manager command with no payload; the datalist entries themselves go through the DataList
        /// command in the methods below.
        /// </summary>
        public override void SendCmd_DataListReadVer()
        {
            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.Manager, _ad, null));
        }

        /// <summary>
        /// Both Parameter overloads reduce to the address-only form below.
        /// </summary>
        public override void SendCmd_DataListReadData(DataList.Parameter parameter)
        {
            SendCmd_DataListReadData(parameter.Address);
        }

        public override void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
        {
            SendCmd_DataListReadData(parameter.Address);
        }

        /// <summary>
        /// The payload is only the four-byte address (Marshal.SizeOf of a uint). The same DataList
        /// command with data after the address acts as a write.
        /// </summary>
        public override void SendCmd_DataListReadData(uint address)
        {
            var payload = new byte[Marshal.SizeOf(address)];

            int index = 0;
            AppendUInt32(payload, ref index, address);

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        /// <summary>
        /// Uses ProtcolDataSize as the field width, so the string is cut or zero-padded to that
        /// size.
        /// </summary>
        public override void SendCmd_DataListWriteData(DataList.Parameter parameter, string value)
        {
            SendCmd_DataListWriteData(parameter.Address, parameter.ProtcolDataSize, value);
        }

        /// <summary>
        /// A null or unreadable parameter is skipped without a log entry, and nothing is sent.
        /// </summary>
        public void SendCmd_ReadParameter(IParameter parameter)
        {
            if (parameter != null && parameter.IsReadable)
            {
                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS, "{Device:l}: reading parameter {Name:l}.", parameter.DeviceName, parameter.QualifiedName);

                SendCmd_DataListReadData(parameter.Address);
            }
        }

        /// <summary>
        /// Unlike the read, a null parameter is logged and throws, while a parameter that isn't
        /// writable is skipped without error. The payload is the descriptor's 4-byte address
        /// followed by PayloadSize bytes, filled according to Descriptor.Type. The value goes
        /// through Convert, so a value that can't convert or is out of range throws before any
        /// frame is sent.
        /// </summary>
        public override void SendCmd_WriteParameter<T>(IParameter parameter, T value)
        {
            if (parameter == null)
            {
                LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS, "{Device:l}: writing null parameter.", parameter?.DeviceName);
                throw new NullReferenceException("Writing null parameter");
            }

            if (parameter.IsWritable)
            {
                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS, "{Device:l}: writing parameter {Name:l} = {Value}.", parameter.DeviceName, parameter.QualifiedName, value);

                int payloadOffset = 0;
                // Bytes after the encoded value stay zero. For example, a UInt8 value of 1 with a
                // PayloadSize of 4 gives the address followed by 01 00 00 00.
                var payload = new byte[sizeof(UInt32) + parameter.Descriptor.PayloadSize];
                AppendUInt32(payload, ref payloadOffset, parameter.Descriptor.Address);

                switch (parameter.Descriptor.Type)
                {
                    // The string is ASCII-encoded, so non-ASCII characters become '?' through
                    // Encoding.ASCII's replacement. The bytes are cut to PayloadSize, and zeros
                    // follow a shorter string.
                    case DataType.String:
                    {
                        var asciiValue = Encoding.ASCII.GetBytes(Convert.ToString(value));
                        Array.Copy(asciiValue, 0, payload, payloadOffset, Math.Min(asciiValue.Length, parameter.Descriptor.PayloadSize));
                        break;
                    }

                    // Enums are written at the width of EnumType, so an enum backed by UInt16
                    // takes two bytes. An EnumType outside the six integer types throws.
                    case DataType.Enum:
                    {
                        switch (parameter.Descriptor.EnumType)
                        {
                            case DataType.UInt8:
                                AppendUInt8(payload, ref payloadOffset, Convert.ToByte(value));
                                break;
                            case DataType.Int8:
                                AppendInt8(payload, ref payloadOffset, Convert.ToSByte(value));
                                break;
                            case DataType.UInt16:
                                AppendUInt16(payload, ref payloadOffset, Convert.ToUInt16(value));
                                break;
                            case DataType.Int16:
                                AppendInt16(payload, ref payloadOffset, Convert.ToInt16(value));
                                break;
                            case DataType.UInt32:
                                AppendUInt32(payload, ref payloadOffset, Convert.ToUInt32(value));
                                break;
                            case DataType.Int32:
                                AppendInt32(payload, ref payloadOffset, Convert.ToInt32(value));
                                break;
                            default:
                                throw new Exception($"Unknown enum data type {parameter.Descriptor.EnumType}.");
                        }
                        break;
                    }
                    
                    case DataType.UInt8:
                        AppendUInt8(payload, ref payloadOffset, Convert.ToByte(value));
                        break;

                    case DataType.Int8:
                        AppendInt8(payload, ref payloadOffset, Convert.ToSByte(value));
                        break;

                    case DataType.UInt16:
                        AppendUInt16(payload, ref payloadOffset, Convert.ToUInt16(value));
                        break;

                    case DataType.Int16:
                        AppendInt16(payload, ref payloadOffset, Convert.ToInt16(value));
                        break;

                    case DataType.UInt32:
                        AppendUInt32(payload, ref payloadOffset, Convert.ToUInt32(value));
                        break;

                    case DataType.Int32:
                        AppendInt32(payload, ref payloadOffset, Convert.ToInt32(value));
                        break;

                    case DataType.UInt64:
                        AppendUInt64(payload, ref payloadOffset, Convert.ToUInt64(value));
                        break;

                    case DataType.Int64:
                        AppendInt64(payload, ref payloadOffset, Convert.ToInt64(value));
                        break;

                    case DataType.Float32:
                        AppendFloat(payload, ref payloadOffset, Convert.ToSingle(value));
                        break;

                    case DataType.Float64:
                        AppendDouble(payload, ref payloadOffset, Convert.ToDouble(value));
                        break;

                    case DataType.Bool:
                        AppendBool(payload, ref payloadOffset, Convert.ToBoolean(value));
                        break;

                    // Any other descriptor type throws, so no frame is sent.
                    default:
                        throw new Exception("Unknown datalist type IParameter");
                }

                Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
            }
        }

        /// <summary>
        /// Same payload layout as SendCmd_WriteParameter, but enum values come from
        /// settingsData.NumericEnum and every other type converts settingsData.Value. A null or
        /// unwritable parameter is skipped without error. An unrecognised type returns without
        /// sending instead of throwing.
        /// </summary>
        public void SendCmd_WriteSettingsParameter(IParameter parameter, SettingsData settingsData)
        {
            if (parameter != null && parameter.IsWritable)
            {
                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS, "{Device:l}: writing settings parameter {Name:l} = {Value:l}.", parameter.DeviceName, parameter.QualifiedName, settingsData.Value);

                int payloadOffset = 0;
                var payload = new byte[sizeof(UInt32) + parameter.Descriptor.PayloadSize];
                AppendUInt32(payload, ref payloadOffset, parameter.Descriptor.Address);

                switch (parameter.Descriptor.Type)
                {
                    case DataType.String:
                    {
                        var asciiValue = Encoding.ASCII.GetBytes(settingsData.Value);
                        Array.Copy(asciiValue, 0, payload, payloadOffset, Math.Min(asciiValue.Length, parameter.Descriptor.PayloadSize));
                        break;
                    }
                    case DataType.Enum:
                    {
                        switch (parameter.Descriptor.EnumType)
                        {
                            case DataType.UInt8:
                                AppendUInt8(payload, ref payloadOffset, Convert.ToByte(settingsData.NumericEnum));
                                break;
                            case DataType.Int8:
                                AppendInt8(payload, ref payloadOffset, Convert.ToSByte(settingsData.NumericEnum));
                                break;
                            case DataType.UInt16:
                                AppendUInt16(payload, ref payloadOffset, Convert.ToUInt16(settingsData.NumericEnum));
                                break;
                            case DataType.Int16:
                                AppendInt16(payload, ref payloadOffset, Convert.ToInt16(settingsData.NumericEnum));
                                break;
                            case DataType.UInt32:
                                AppendUInt32(payload, ref payloadOffset, Convert.ToUInt32(settingsData.NumericEnum));
                                break;
                            case DataType.Int32:
                                AppendInt32(payload, ref payloadOffset, Convert.ToInt32(settingsData.NumericEnum));
                                break;
                            default:
                                throw new Exception($"Unknown enum data type {parameter.Descriptor.EnumType}.");
                        }
                        break;
                    }

                    case DataType.UInt8:
                        AppendUInt8(payload, ref payloadOffset, Convert.ToByte(settingsData.Value));
                        break;

                    case DataType.Int8:
                        AppendInt8(payload, ref payloadOffset, Convert.ToSByte(settingsData.Value));
                        break;

                    case DataType.UInt16:
                        AppendUInt16(payload, ref payloadOffset, Convert.ToUInt16(settingsData.Value));
                        break;

                    case DataType.Int16:
                        AppendInt16(payload, ref payloadOffset, Convert.ToInt16(settingsData.Value));
                        break;

                    case DataType.UInt32:
                        AppendUInt32(payload, ref payloadOffset, Convert.ToUInt32(settingsData.Value));
                        break;

                    case DataType.Int32:
                        AppendInt32(payload, ref payloadOffset, Convert.ToInt32(settingsData.Value));
                        break;
                    
                    case DataType.UInt64:
                        AppendUInt64(payload, ref payloadOffset, Convert.ToUInt64(settingsData.Value));
                        break;

                    case DataType.Int64:
                        AppendInt64(payload, ref payloadOffset, Convert.ToInt64(settingsData.Value));
                        break;

                    case DataType.Float32:
                        AppendFloat(payload, ref payloadOffset, Convert.ToSingle(settingsData.Value));
                        break;

                    case DataType.Float64:  // Float64 = Double in .Net     
                        AppendDouble(payload, ref payloadOffset, Convert.ToDouble(settingsData.Value));
                        break;

                    case DataType.Bool:
                        AppendBool(payload, ref payloadOffset, Convert.ToBoolean(settingsData.Value));
                        break;

                    default:
                        return;
                }

                Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
            }
        }

        /// <summary>
        /// Uses PayloadDataSize, this parameter type's name for the field width.
        /// </summary>
        public override void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
        {
            SendCmd_DataListWriteData(parameter.Address, parameter.PayloadDataSize, value);
        }

        public override void SendCmd_DataListWriteData(uint address, int dataSize, string value)
        {
            int offset = 0;
            // The payload is sized as the address plus dataSize. A value longer than dataSize is
            // truncated; a shorter value is zero-padded.
            var payload = new byte[Marshal.SizeOf(address) + dataSize];
            AppendUInt32(payload, ref offset, address);
            // Encoding.ASCII replaces non-ASCII characters with '?', and a null value throws
            // ArgumentNullException here. Example: dataSize 4 and value "AB" give the address
            // bytes, then 41 42 00 00.
            var asciiValue = Encoding.ASCII.GetBytes(value);
            Array.Copy(asciiValue, 0, payload, offset, Math.Min(asciiValue.Length, payload.Length - offset));

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        /// <summary>
        /// Converts value with the parameter's GetProtocolValue, then casts the result to the wire
        /// type before encoding. Integer types are cast to NumericParameter and Float32 to
        /// FloatParameter, so a parameter of another class throws InvalidCastException. A Type
        /// missing from the switch leaves the value bytes zero, and the frame is still sent.
        /// </summary>
        public override void SendCmd_DataListWriteData(DataList.Parameter parameter, double value)
        {
            int offset = 0;
            var payload = new byte[Marshal.SizeOf(parameter.Address) + parameter.ProtcolDataSize];
            AppendUInt32(payload, ref offset, parameter.Address);
            switch (parameter.Type)
            {
                case DataList.DataType.Int8:
                    AppendInt8(payload, ref offset, (sbyte)((DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case DataList.DataType.UInt8:
                    AppendUInt8(payload, ref offset, (byte)((DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case DataList.DataType.Int16:
                    AppendInt16(payload, ref offset, (short)((DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case DataList.DataType.UInt16:
                    AppendUInt16(payload, ref offset, (ushort)((DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case DataList.DataType.Int32:
                    AppendInt32(payload, ref offset, (int)((DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case DataList.DataType.UInt32:
                    AppendUInt32(payload, ref offset, (uint)((DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case DataList.DataType.Float32:
                    AppendFloat(payload, ref offset, (float)((DataList.FloatParameter)parameter).GetProtocolValue(value));
                    break;
            }

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        /// <summary>
        /// Same scheme for the other Parameter type, with wider coverage: 64-bit integers and
        /// Float64 are encoded too, and every case casts to NumericParameter. Bool, UInt8 and Enum
        /// write one byte straight into payload[offset] without advancing the offset; nothing is
        /// written after it.
        /// </summary>
        public override void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
        {
            int offset = 0;
            var payload = new byte[Marshal.SizeOf(parameter.Address) + parameter.PayloadDataSize];
            AppendUInt32(payload, ref offset, parameter.Address);
            switch (parameter.DataType)
            {
                case Brarolio.Core.DataList.DataType.Bool:
                    payload[offset] = (byte)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value);
                    break;
                case Brarolio.Core.DataList.DataType.UInt8:
                case Brarolio.Core.DataList.DataType.Enum:
                    payload[offset] = (byte)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value);
                    break;
                case Brarolio.Core.DataList.DataType.Int8:
                    AppendInt8(payload, ref offset, (sbyte)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.Int16:
                    AppendInt16(payload, ref offset, (short)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.UInt16:
                    AppendUInt16(payload, ref offset, (ushort)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.Int32:
                    AppendInt32(payload, ref offset, (int)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.UInt32:
                    AppendUInt32(payload, ref offset, (uint)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.Int64:
                    AppendInt64(payload, ref offset, (long)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.UInt64:
                    AppendUInt64(payload, ref offset, (ulong)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.Float32:
                    AppendFloat32(payload, ref offset, (float)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
                case Brarolio.Core.DataList.DataType.Float64:
                    AppendFloat64(payload, ref offset, (double)((Brarolio.Core.DataList.NumericParameter)parameter).GetProtocolValue(value));
                    break;
            }

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        public override void SendCmd_DataListWriteData(DataList.Parameter parameter, byte[] data)
        {
            SendCmd_DataListWriteData(parameter.Address, data);
        }

        public override void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
        {
            SendCmd_DataListWriteData(parameter.Address, data);
        }

        /// <summary>
        /// Raw form: the address followed by data copied unchanged, so data.Length sets the frame
        /// size. A null data argument throws at data.Length.
        /// </summary>
        private void SendCmd_DataListWriteData(uint address, byte[] data)
        {
            int offset = 0;
            var payload = new byte[Marshal.SizeOf(address) + data.Length];
            AppendUInt32(payload, ref offset, address);
            Array.Copy(data, 0, payload, offset, data.Length);

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        public override void SendCmd_DataListReadInfo(DataList.Parameter parameter)
        {
            SendCmd_DataListReadInfo(parameter.Address);
        }

        public override void SendCmd_DataListReadInfo(Brarolio.Core.DataList.Parameter parameter)
        {
            SendCmd_DataListReadInfo(parameter.Address);
        }

        /// <summary>
        /// Sends only the four-byte address on the DataList command, the same bytes as
        /// SendCmd_DataListReadData(address).
        /// </summary>
        private void SendCmd_DataListReadInfo(uint address)
        {
            int offset = 0;
            var payload = new byte[Marshal.SizeOf(address)];

            AppendUInt32(payload, ref offset, address);
            offset += sizeof(uint);  // space for info

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        public override void SendCmd_DataListReadInfoRange(DataList.Parameter parameter)
        {
            SendCmd_DataListReadInfoRange(parameter.Address);
        }

        public override void SendCmd_DataListReadInfoRange(Brarolio.Core.DataList.Parameter parameter)
        {
            SendCmd_DataListReadInfoRange(parameter.Address);
        }

        /// <summary>
        /// One byte longer than the info request: the four-byte address, then a zero byte.
        /// </summary>
        private void SendCmd_DataListReadInfoRange(uint address)
        {
            int offset = 0;
            var payload = new byte[MsgFormat.Byte.Size + Marshal.SizeOf(address)];

            AppendUInt32(payload, ref offset, address);
            offset += sizeof(uint);  // space for info

            Send(NETv21Msg.Create(MsgGroup.DATALIST, MsgCommand.DATALIST.DataList, _ad, payload));
        }

        /// <summary>
        /// One byte, the group number. The header write below uses the same Group command with a
        /// 42-byte payload.
        /// </summary>
        public override void SendCmd_ReadGrHeader(int gr)
        {
            byte[] payload = new byte[1];
            payload[0] = (byte)gr;
            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.Group, _ad, payload));
        }

        /// <summary>
        /// Builds a fixed 42-byte header: group number, flags byte, an 8-byte name and a 32-byte
        /// description. A longer name or description throws before anything is sent, and a null one
        /// throws NullReferenceException at its Length.
        /// </summary>
        public override void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            if (name.Length > 8)
                throw new Exception(string.Format("Group name length excedes {0} chars", 8));
            if (descr.Length > 32)
                throw new Exception(string.Format("Group description length excedes {0} chars", 32));

            byte[] payload = new byte[42];
            payload[0] = (byte)gr;
            // Flags start at 0x3, and each option clears a bit: hidden clears bit 0 and locked
            // clears bit 1. Hidden and locked together give 0x0, and neither gives 0x3.
            payload[1] = 0x3;
            if (hidden)
                payload[1] &= 0xFE;
            if (locked)
                payload[1] &= 0xFD;

            // Name chars are narrowed to their low byte and padded with spaces (0x20) to 8 bytes,
            // so "MAIN" becomes 4D 41 49 4E 20 20 20 20.
            int i = 0;
            int len = Math.Min(8, name.Length);
            for (i = 0; i < len; i++)
                payload[2 + i] = (byte)name[i];
            for (i = len; i < 8; i++)
                payload[2 + i] = 0x20;
            // The description goes into bytes 10 to 41; unused bytes stay zero rather than being
            // space-padded like the name.
            if (descr.Length > 0)
                for (i = 0; i < descr.Length; i++)
                    payload[10 + i] = (byte)descr[i];

            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.Group, _ad, payload));
        }

        public override void SendCmd_ReadCh(int gr, int ch)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 2];
            payload[0] = (byte)gr;
            payload[1] = (byte)ch;
            // Channel table reads and writes are queued at Low priority, so they yield to
            // interactive commands.
            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.Channel, _ad, payload), CommMgr.TxPriorityLevel.Low);
        }

        /// <summary>
        /// Six bytes: group, channel, the low two bits of flags, then the frequency scaled by 4000
        /// as a 24-bit integer in device byte order. The UInt32-sized part of the buffer holds the
        /// flags byte plus the three frequency bytes.
        /// </summary>
        public override void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 2 + MsgFormat.UInt32.Size];
            payload[0] = (byte)gr;
            payload[1] = (byte)ch;
            payload[2] = (byte)((flags & 0x3) & 0xFF);
            // Scaled in decimal, then truncated by the int cast. Example: 470.125 × 4000 = 1 880
            // 500 = 0x1CB1B4, sent as B4 B1 1C little-endian or 1C B1 B4 big-endian. Only the low
            // 24 bits are sent, so the scaled value must stay below 16 777 216.
            int f = (int)((decimal)freq * new decimal(4000));
            if (_endianness == WDevice.Endianness.Little)
            {
                payload[3] = (byte)((f & 0xFF));
                payload[4] = (byte)((f >> 8) & 0xFF);
                payload[5] = (byte)((f >> 16) & 0xFF);
            }
            else
            {
                payload[3] = (byte)((f >> 16) & 0xFF);
                payload[4] = (byte)((f >> 8) & 0xFF);
                payload[5] = (byte)((f & 0xFF));
            }
            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.Channel, _ad, payload), CommMgr.TxPriorityLevel.Low);
        }

        public void SendCmd_ReadGrFull(int gr)
        {
            byte[] payload = new byte[1] { (byte)gr };
            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.GroupFull, _ad, payload));
        }

        public void SendCmd_ReadChNameExp(int ch)
        {
            byte[] payload = new byte[1] { (byte)ch };
            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.ChannelNameExp, _ad, payload));
        }

        /// <summary>
        /// Fourteen bytes: channel, the name in a 12-byte field written by AppendString, then the
        /// compander byte. SendCmd_ReadChNameExp sends the channel byte alone.
        /// </summary>
        public void SendCmd_WriteChNameExp(int ch, string name, int compander)
        {
            int offset = 0;
            byte[] payload = new byte[ MsgFormat.UInt8.Size * 2 + 12];
            AppendUInt8(payload, ref offset, (byte)ch);
            AppendString(payload, ref offset, name, 12);
            AppendUInt8(payload, ref offset, (byte)compander);
            Send(NETv21Msg.Create(MsgGroup.OPTIONS, MsgCommand.OPTIONS.ChannelNameExp, _ad, payload));
        }

        public void SendCmd_ReadAlarmVer()
        {
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Version, _ad, null));
        }

        public void SendCmd_ReadAlarmTable()
        {
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Table, _ad, null));
        }

        public void SendCmd_ReadAlarmState(byte type)
        {
            byte[] payload = new byte[] { type };
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.State, _ad, payload));
        }

        public void SendCmd_ReadAlarmQueue()
        {
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Queue, _ad, null));
        }

        public void SendCmd_ReadAlarmDescr(byte type)
        {
            byte[] payload = new byte[] { type };
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Descr, _ad, payload));
        }

        public void SendCmd_WriteAlarmEnable(byte address, byte type, byte code, byte index)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 3];
            payload[0] = type;
            payload[1] = code;
            payload[2] = index;
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Enable, _ad, payload));
        }

        /// <summary>
        /// Three bytes: type, code, index, sent to this sender's own device address.
        /// </summary>
        public void SendCmd_ResetAlarm(byte type, byte code, byte index)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 3];
            payload[0] = type;
            payload[1] = code;
            payload[2] = index;
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Reset, _ad, payload));
        }

        /// <summary>
        /// Same three-byte payload, but the frame goes to address instead of _ad, so one sender can
        /// reset an alarm on another device.
        /// </summary>
        public void SendCmd_ResetAlarm(byte address, byte type, byte code, byte index)
        {
            byte[] payload = new byte[MsgFormat.UInt8.Size * 3];
            payload[0] = type;
            payload[1] = code;
            payload[2] = index;
            Send(NETv21Msg.Create(MsgGroup.ALARM, MsgCommand.ALARM.Reset, address, payload));
        }

        /// <summary>
        /// Four-byte Int32 test code; SendCmd_WriteServiceStopTest carries a single result byte
        /// narrowed from int.
        /// </summary>
        public void SendCmd_WriteServiceStartTest(int code)
        {
            int offset = 0;
            byte[] payload = new byte[sizeof(Int32)];
            AppendInt32(payload, ref offset, code);
            Send(NETv21Msg.Create(MsgGroup.SERVICE, MsgCommand.SERVICE.StartRfTest, _ad, payload));
        }

        public void SendCmd_WriteServiceStopTest(int result)
        {
            byte[] payload = new byte[sizeof(byte)];
            payload[0] = (byte)result;
            Send(NETv21Msg.Create(MsgGroup.SERVICE, MsgCommand.SERVICE.StopRfTest, _ad, payload));
        }

        /// <summary>
        /// data goes out unchanged, so its format is entirely the caller's.
        /// </summary>
        public void SendCmd_WriteServiceCommand(byte[] data)
        {
            Send(NETv21Msg.Create(MsgGroup.SERVICE, MsgCommand.SERVICE.NetQATest, _ad, data));
        }

        /// <summary>
        /// Acknowledges an event for the given group and command; NETv21Msg.CreateEvtAck builds the
        /// frame, and it is sent without a priority argument.
        /// </summary>
        public void SendEvtAck(NETv21Msg.Group group, NETv21Msg.Command command)
        {
            Send(NETv21Msg.CreateEvtAck(group, command, _ad));
        }
    }
}
