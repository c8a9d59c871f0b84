using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Tone squelch (audio matrix) setting: the selected mode and, per mode, which outputs
    /// (line, COM, GPI) it drives. Payload: mode, Off flags, On flags, PTT-push flags, PTT-release
    /// flags; in each flag byte bit 0 is line, bit 1 COM and bit 2 GPI.
    /// </summary>
    public class TsqConfig : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 5;

        private const byte LINE = 0x01;
        private const byte COM = 0x02;
        private const byte GPI = 0x04;

        /// <summary>
        /// Values are the mode codes 0 (off), 1 (on) and 2 (advanced); None and OnState are the
        /// same codes under the names the configuration files use.
        /// </summary>
        public enum Type
        {
            Off = 0,
            None = Off,
            On = 1,
            OnState = On,
            Advanced = 2,
        }

        public Type SelectedIndex { get; private set; }

        public bool OffLine { get; private set; }
        public bool OffCom { get; private set; }
        public bool OnLine { get; private set; }
        public bool OnCom { get; private set; }
        public bool AdvLinePttPush { get; private set; }
        public bool AdvComPttPush { get; private set; }
        public bool AdvGpiPttPush { get; private set; }
        public bool AdvLinePttRel { get; private set; }
        public bool AdvComPttRel { get; private set; }
        public bool AdvGpiPttRel { get; private set; }

        /// <summary>
        /// Without the GPI arguments both GPI flags are cleared.
        /// </summary>
        public static TsqConfig Create(Type type, bool offLine, bool offCom, bool onLine, bool onCom,
            bool advLinePttRel, bool advComPttRel, bool advLinePttPush, bool advComPttPush)
        {
            return Create(type, offLine, offCom, onLine, onCom, advLinePttRel, advComPttRel, false, advLinePttPush, advComPttPush, false);
        }

        public static TsqConfig Create(Type type, bool offLine, bool offCom, bool onLine, bool onCom,
            bool advLinePttRel, bool advComPttRel, bool advGpiPttRel, bool advLinePttPush, bool advComPttPush, bool advGpiPttPush)
        {
            return new TsqConfig
            {
                SelectedIndex = type,
                OffLine = offLine,
                OffCom = offCom,
                OnLine = onLine,
                OnCom = onCom,
                AdvLinePttRel = advLinePttRel,
                AdvComPttRel = advComPttRel,
                AdvGpiPttRel = advGpiPttRel,
                AdvLinePttPush = advLinePttPush,
                AdvComPttPush = advComPttPush,
                AdvGpiPttPush = advGpiPttPush,
            };
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("TsqConfig: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("TsqConfig: invalid payload data length.");
            }

            SelectedIndex = (Type)data[index];
            OffLine = (data[index + 1] & LINE) != 0;
            OffCom = (data[index + 1] & COM) != 0;
            OnLine = (data[index + 2] & LINE) != 0;
            OnCom = (data[index + 2] & COM) != 0;
            AdvLinePttPush = (data[index + 3] & LINE) != 0;
            AdvComPttPush = (data[index + 3] & COM) != 0;
            AdvGpiPttPush = (data[index + 3] & GPI) != 0;
            AdvLinePttRel = (data[index + 4] & LINE) != 0;
            AdvComPttRel = (data[index + 4] & COM) != 0;
            AdvGpiPttRel = (data[index + 4] & GPI) != 0;
        }

        /// <summary>
        /// The payload written to the device, in the same layout SetFromPayload reads.
        /// </summary>
        internal byte[] GetBytes()
        {
            return new byte[PAYLOAD_SIZE]
            {
                (byte)SelectedIndex,
                Flags(OffLine, OffCom, false),
                Flags(OnLine, OnCom, false),
                Flags(AdvLinePttPush, AdvComPttPush, AdvGpiPttPush),
                Flags(AdvLinePttRel, AdvComPttRel, AdvGpiPttRel),
            };
        }

        private static byte Flags(bool line, bool com, bool gpi)
        {
            return (byte)((line ? LINE : 0) | (com ? COM : 0) | (gpi ? GPI : 0));
        }
    }
}
