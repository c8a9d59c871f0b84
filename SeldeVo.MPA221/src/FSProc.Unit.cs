using System;
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MPA221
{
    /// <summary>
    /// The unit's own data, answered on address 0 (the MPA221 settings pages): supply sources,
    /// frequency range, versions, temperatures, voltages, drain currents, display and panel lock.
    /// </summary>
    public partial class FSProc
    {
        private Version _verApp;

        public MainStatus Status { get; private set; }
        public Config DeviceConfig { get; private set; }
        public Temperature DeviceTemp { get; private set; }
        public Voltages VoltMonitor { get; private set; }
        public DrainCurrents Currents { get; private set; }
        public Display Display { get; private set; }
        public bool IsPanelLocked { get; private set; }
        public PwrLimit PowerLinit { get; private set; }

        /// <summary>
        /// Errors of the unit: it answers on address 0, which it shares with TX1.
        /// </summary>
        public Errors Errors
        {
            get { return Transmitters[(int)TX.TX1].Errors; }
        }

        public Version AppVersion
        {
            get { return _verApp; }
        }

        private void InitUnitData()
        {
            Status = new MainStatus();
            DeviceConfig = new Config(_endianness);
            DeviceTemp = new Temperature();
            VoltMonitor = new Voltages(_endianness);
            Currents = new DrainCurrents(_endianness);
            Display = new Display(_endianness);
            PowerLinit = new PwrLimit(_endianness);
        }

        /// <summary>
        /// Decodes a reply of the unit; false for a sub-command it does not hold.
        /// </summary>
        private bool SetUnitData(NETv2Msg msg)
        {
            switch (msg.Command)
            {
                case NETv2Msg.Cmd.APPVER:
                    if (msg.PayloadSize < 8)
                        throw new MsgPayloadSizeException("AppVer: invalid payload data length.");
                    // layout not in the code: main version at 0, application version at 4, as the
                    // MFLC and MTK952 read it
                    _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MPA221, true);
                    _verApp = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MPA221, false);
                    return true;
                case NETv2Msg.Cmd.PWR_SUPPLY:
                    if (msg.SubCommand != NETv2Msg.SubCmd.PWR_SUPPLY_SRC)
                        return false;
                    Status.SetFromPayload(msg.Payload, 1);
                    return true;
                case NETv2Msg.Cmd.CONFIG:
                    DeviceConfig.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.TEMP:
                    DeviceTemp.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.V_MONITOR:
                    VoltMonitor.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.CURRENT:
                    Currents.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.DISPLAY:
                    Display.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.PWR_LIMIT:
                    if (msg.SubCommand != NETv2Msg.SubCmd.PWR_LIMIT_NAME && msg.SubCommand != NETv2Msg.SubCmd.PWR_LIMIT_DATA)
                        return false;
                    PowerLinit.SetFromPayload(msg.Payload, 1);
                    return true;
                case NETv2Msg.Cmd.LOCK:
                    if (msg.PayloadSize != 1)
                        throw new MsgPayloadSizeException("Lock: invalid payload data length.");
                    IsPanelLocked = (msg.Payload[0] != 0);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the unit's data the settings pages show once (the measures are polled by the row).
        /// </summary>
        private void BrowseUnit()
        {
            SendCmd_ReadConfig();
            SendCmd_ReadPwrSupplySrc();
            SendCmd_ReadDisplay();
            SendCmd_ReadRemoteLock();
            for (int t = 0; t < PwrLimit.TAB_SIZE; t++)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadPwrLimitName(t);
                for (int r = 0; r < PwrLimit.RECORD_NUM; r++)
                    ((NetV2CmdSender)_sender).SendCmd_ReadPwrLimitData(t, r);
            }
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadPwrSupplySrc()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPwrSupplySrc();
        }

        public void SendCmd_ReadTemp()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTemp();
        }

        public void SendCmd_ReadVoltages()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadVoltages();
        }

        public void SendCmd_ReadCurrents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadCurrents();
        }

        public void SendCmd_ReadDisplay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplay();
        }

        public void SendCmd_WriteDisplay(byte timeout, byte contrast)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteDisplay(timeout, contrast);
        }

        public void SendCmd_WriteMessage(string text)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteMessage(text);
        }

        public void SendCmd_ReadRemoteLock()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRemoteLock();
        }

        public void SendCmd_WriteRemoteLock(bool enabled)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRemoteLock(enabled);
        }

        /// <summary>
        /// Supplies present on the unit.
        /// </summary>
        public class MainStatus : ISetFromPayload
        {
            public bool PRI { get; private set; }
            public bool SEC { get; private set; }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index < 1)
                    throw new MsgPayloadSizeException("MainStatus: invalid payload data length.");
                // layout not in the code: one flag byte, bit 0 primary supply, bit 1 secondary
                PRI = (data[index] & 0x01) != 0;
                SEC = (data[index] & 0x02) != 0;
            }
        }

        /// <summary>
        /// Frequency range of the unit.
        /// </summary>
        public class Config : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 6;

            private readonly TunedFreq _min;
            private readonly TunedFreq _max;

            public double MinFreqMHz { get { return _min.FreqHz / 1e6; } }
            public double MaxFreqMHz { get { return _max.FreqHz / 1e6; } }
            public U16Data Boards { get; private set; }

            public Config(WDevice.Endianness endianness) : base(endianness)
            {
                _min = new TunedFreq(endianness);
                _max = new TunedFreq(endianness);
                Boards = new U16Data(endianness);
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Config: invalid payload data length.");
                // layout not in the code: the lowest then the highest frequency, each a 3-byte
                // tuned frequency as the transmitters send it
                _min.SetFromPayload(data, index);
                _max.SetFromPayload(data, index + 3);
                // layout not in the code: the number of amplifier boards may follow as a 16-bit
                // value
                if (data.Length - index >= PAYLOAD_SIZE + 2)
                    Boards.SetFromPayload(data, index + PAYLOAD_SIZE);
            }
        }

        /// <summary>
        /// Power limit over frequency (PWR_LIMIT), read as the MTK952 reads it: one table of
        /// records, each the highest frequency of a band and the power allowed up to it.
        /// </summary>
        public class PwrLimit : DeviceData, ISetFromPayload
        {
            public class Profile
            {
                public class Data
                {
                    public int FreqHz { get; internal set; }
                    public int Power { get; internal set; }
                }

                public string Name { get; internal set; }
                public List<Data> Values { get; } = new List<Data>();
            }

            public const int TAB_SIZE = 1;
            public const int RECORD_NUM = 8;
            public const int NAME_SIZE = 12;

            public List<Profile> Profiles { get; } = new List<Profile>();

            public PwrLimit(WDevice.Endianness endianness) : base(endianness)
            {
                for (int i = 0; i < TAB_SIZE; i++)
                    Profiles.Add(new Profile());
            }

            /// <summary>
            /// The sub-command is payload byte 0; index points after it (table, then the name or
            /// the record number, 4-byte frequency and 2-byte power).
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index < 1 || data[index] >= TAB_SIZE)
                    throw new MsgPayloadSizeException("PwrLimit: invalid payload data.");
                Profile profile = Profiles[data[index++]];
                if (data[0] == (byte)NETv2Msg.SubCmd.PWR_LIMIT_NAME)
                {
                    profile.Name = ExtractString(data, ref index, Math.Min(NAME_SIZE, data.Length - index)).Trim();
                    return;
                }
                if (data.Length - index < 1 + sizeof(int) + sizeof(ushort))
                    throw new MsgPayloadSizeException("PwrLimit: invalid payload data length.");
                int record = data[index++];
                while (profile.Values.Count <= record)
                    profile.Values.Add(new Profile.Data());
                profile.Values[record].FreqHz = ExtractInt32(data, ref index);
                // the low 14 bits are the power, as on the MTK952
                profile.Values[record].Power = ExtractUInt16(data, ref index) & 0x3FFF;
            }
        }

        /// <summary>
        /// Temperatures of the micro and of the RF amplifier, in °C.
        /// </summary>
        public class Temperature : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 2;

            public double Micro { get; private set; }
            public double RfAmplifier { get; private set; }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Temperature: invalid payload data length.");
                // layout not in the code: two signed bytes, micro then RF amplifier
                Micro = (sbyte)data[index];
                RfAmplifier = (sbyte)data[index + 1];
            }
        }

        /// <summary>
        /// Supply voltages, in V.
        /// </summary>
        public class Voltages : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 16;

            public double ExtDCPri { get; private set; }
            public double ExtDCSec { get; private set; }
            public double P3v3 { get; private set; }
            public double P5 { get; private set; }
            public double P12 { get; private set; }
            public double P12F { get; private set; }
            public double P8Tx1 { get; private set; }
            public double P8Tx2 { get; private set; }

            public Voltages(WDevice.Endianness endianness) : base(endianness)
            {
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Voltages: invalid payload data length.");
                // layout not in the code: eight signed 16-bit values in mV, in the order above
                // (as the MFLC's voltages)
                ExtDCPri = ExtractInt16(data, ref index) / 1000.0;
                ExtDCSec = ExtractInt16(data, ref index) / 1000.0;
                P3v3 = ExtractInt16(data, ref index) / 1000.0;
                P5 = ExtractInt16(data, ref index) / 1000.0;
                P12 = ExtractInt16(data, ref index) / 1000.0;
                P12F = ExtractInt16(data, ref index) / 1000.0;
                P8Tx1 = ExtractInt16(data, ref index) / 1000.0;
                P8Tx2 = ExtractInt16(data, ref index) / 1000.0;
            }
        }

        /// <summary>
        /// Raw main current and the drain currents of the four amplifier stages (A and B) of the
        /// two transmitters.
        /// </summary>
        public class DrainCurrents : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 18;

            public int MainCurrent { get; private set; }
            public int DRAIN_1A { get; private set; }
            public int DRAIN_1B { get; private set; }
            public int DRAIN_2A { get; private set; }
            public int DRAIN_2B { get; private set; }
            public int DRAIN_3A { get; private set; }
            public int DRAIN_3B { get; private set; }
            public int DRAIN_4A { get; private set; }
            public int DRAIN_4B { get; private set; }

            public DrainCurrents(WDevice.Endianness endianness) : base(endianness)
            {
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Currents: invalid payload data length.");
                // layout not in the code: nine signed 16-bit values, main current first, then the
                // drains 1A, 1B ... 4B
                MainCurrent = ExtractInt16(data, ref index);
                DRAIN_1A = ExtractInt16(data, ref index);
                DRAIN_1B = ExtractInt16(data, ref index);
                DRAIN_2A = ExtractInt16(data, ref index);
                DRAIN_2B = ExtractInt16(data, ref index);
                DRAIN_3A = ExtractInt16(data, ref index);
                DRAIN_3B = ExtractInt16(data, ref index);
                DRAIN_4A = ExtractInt16(data, ref index);
                DRAIN_4B = ExtractInt16(data, ref index);
            }
        }
    }
}
