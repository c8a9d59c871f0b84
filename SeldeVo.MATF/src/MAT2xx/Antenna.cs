using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MAT2xx
{
    /// <summary>
    /// One antenna input of a MAT2xx: name, on state, diversity (RF) input, booster supply, the
    /// gain of inputs A and B and the booster diagnostics. Its answers come through the unit
    /// (TIProc), which hands over the payloads carrying its index.
    /// </summary>
    public class Antenna : Channel
    {
        // layout not in the code: ANTENNA payloads are the sub-command, the antenna index, then
        // the values below; gains in signed 0.5 dB steps, booster voltage in mV and current in mA
        // (unsigned 16 bit, 0xFFFF = no reading)
        private const double GAIN_STEP_DB = 0.5;
        private const ushort DIAG_INVALID = 0xFFFF;

        public enum DiversitySel
        {
            A = 0,
            B,
            AB,
        }

        /// <summary>
        /// Booster supply on inputs A and B; H/L are the high-gain boosters.
        /// </summary>
        public enum BoosterSel
        {
            Off = 0,
            A_on,
            B_on,
            AB_on,
            H_on,
            L_on,
            LB_on,
            AL_on,
            LL_on,
        }

        public class GainData
        {
            public double Value { get; internal set; }
            public double Min { get; internal set; }
            public double Max { get; internal set; }
        }

        public class BoosterData
        {
            public class Data
            {
                public bool IsValid { get; internal set; }
                public double Value { get; internal set; }

                internal void Set(ushort raw, double scale)
                {
                    IsValid = raw != DIAG_INVALID;
                    Value = IsValid ? raw * scale : 0;
                }
            }

            /// <summary>
            /// Volts.
            /// </summary>
            public Data VoltA { get; } = new Data();
            /// <summary>
            /// Milliamperes.
            /// </summary>
            public Data CurrentA { get; } = new Data();
            public Data VoltB { get; } = new Data();
            public Data CurrentB { get; } = new Data();
        }

        public int Index { get; private set; }
        public Name Name { get; } = new Name(TIProc.NAME_SIZE);
        public bool IsOn { get; private set; }
        public DiversitySel Diversity { get; private set; }
        public BoosterSel Booster { get; private set; }
        /// <summary>
        /// Indexed by DiversitySel A and B.
        /// </summary>
        public GainData[] Gain { get; } = { new GainData(), new GainData() };
        public BoosterData BoosterDiagno { get; } = new BoosterData();
        public bool IsHighBoostSupported { get; private set; }

        public Antenna(int index, byte ad, WDevice.Endianness endianness, bool highBoostSupported)
            : base(ad, endianness)
        {
            Index = index;
            IsHighBoostSupported = highBoostSupported;
        }

        private CmdSender CmdSender => (CmdSender)_sender;

        /// <summary>
        /// Takes an ANTENNA answer for this antenna (payload from the sub-command on); false for a
        /// sub-command the antenna doesn't hold.
        /// </summary>
        internal bool SetFromPayload(NETv2Msg.SubCmd subCmd, byte[] payload)
        {
            switch (subCmd)
            {
                case NETv2Msg.SubCmd.ANTENNA_NAME:
                    Name.SetFromPayload(payload, 2);
                    break;
                case NETv2Msg.SubCmd.ANTENNA_ON:
                    CheckSize(payload, 3);
                    IsOn = payload[2] != 0;
                    break;
                case NETv2Msg.SubCmd.ANTENNA_DIV:
                    CheckSize(payload, 3);
                    Diversity = (DiversitySel)payload[2];
                    break;
                case NETv2Msg.SubCmd.ANTENNA_BOOST:
                    CheckSize(payload, 3);
                    Booster = (BoosterSel)payload[2];
                    break;
                case NETv2Msg.SubCmd.ANTENNA_MATRIX_GAIN:
                    CheckSize(payload, 4);
                    if (payload[2] < Gain.Length)
                        Gain[payload[2]].Value = (sbyte)payload[3] * GAIN_STEP_DB;
                    break;
                case NETv2Msg.SubCmd.ANTENNA_GAIN_LIMITS:
                    CheckSize(payload, 5);
                    if (payload[2] < Gain.Length)
                    {
                        Gain[payload[2]].Min = (sbyte)payload[3] * GAIN_STEP_DB;
                        Gain[payload[2]].Max = (sbyte)payload[4] * GAIN_STEP_DB;
                    }
                    break;
                case NETv2Msg.SubCmd.ANTENNA_BOOST_DIAG:
                    CheckSize(payload, 10);
                    BoosterDiagno.VoltA.Set(GetUInt16(payload, 2), 0.001);
                    BoosterDiagno.CurrentA.Set(GetUInt16(payload, 4), 1);
                    BoosterDiagno.VoltB.Set(GetUInt16(payload, 6), 0.001);
                    BoosterDiagno.CurrentB.Set(GetUInt16(payload, 8), 1);
                    break;
                default:
                    return false;
            }
            OnDataChanged((byte)NETv2Msg.Cmd.ANTENNA, (byte)subCmd);
            return true;
        }

        private static void CheckSize(byte[] payload, int size)
        {
            if (payload.Length < size)
                throw new MsgPayloadSizeException("MAT2xx antenna: invalid payload data length.");
        }

        private ushort GetUInt16(byte[] payload, int index)
        {
            return _endianness == WDevice.Endianness.Big
                ? (ushort)((payload[index] << 8) | payload[index + 1])
                : (ushort)(payload[index] | (payload[index + 1] << 8));
        }

        internal void Browse()
        {
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_NAME, Index);
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_ON, Index);
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_DIV, Index);
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_BOOST, Index);
            for (int i = 0; i < Gain.Length; i++)
            {
                CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_GAIN_LIMITS, Index, (byte)i);
                CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_MATRIX_GAIN, Index, (byte)i);
            }
            SendCmd_ReadAntennaBoostDiagno();
        }

        public void SendCmd_ReadAntennaBoostDiagno()
        {
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_BOOST_DIAG, Index);
        }

        public void SendCmd_WriteName(string name)
        {
            CmdSender.SendCmd_WriteAntennaName(Index, name, Name.Size);
        }

        public void SendCmd_WriteAntennaOn(bool on)
        {
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_ON, Index, (byte)(on ? 1 : 0));
        }

        public void SendCmd_WriteAntennaDiv(DiversitySel diversity)
        {
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_DIV, Index, (byte)diversity);
        }

        public void SendCmd_WriteAntennaBooster(BoosterSel booster)
        {
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_BOOST, Index, (byte)booster);
        }

        /// <summary>
        /// The gain is sent in 0.5 dB steps, rounded to the nearest step.
        /// </summary>
        public void SendCmd_WriteAntennaGain(DiversitySel input, double gainDb)
        {
            CmdSender.SendCmd_Antenna(NETv2Msg.SubCmd.ANTENNA_MATRIX_GAIN, Index, (byte)input, (byte)(sbyte)System.Math.Round(gainDb / GAIN_STEP_DB));
        }
    }
}
