using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    /// <summary>
    /// Is menu item available on device. Flags stated if menu item is available or not.
    /// </summary>
    public class MenuSettings : DeviceData
    {
        // ---------------------------
        // Class/Protocol mapping.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 2;                                    // <BaseFlags (1 Byte) + ExtendedFlags (1 Byte)>.
        // ---------------------------
        public enum Id
        {
            Tuning = 0,
            Audio,
            RfPower,
            Battery,
            Mic,
            LedMode,
            Preset,
            Lpf,
            Compander,
            Hpf,
            Limiter,
            SignalPhase,
            Ptt,
            LedLight,
            InfoSales,
            HpfSLope
        }

        public byte BaseFlags { get; internal set; }

        public byte ExtendedFlags { get; internal set; }

        public MenuSettings(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public MenuSettings(MenuSettings item) : base(item._endianness)
        {
            this.BaseFlags = item.BaseFlags;
            this.ExtendedFlags = item.ExtendedFlags;
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("MenuSettings: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("MenuSettings: invalid payload data length.");
            }

            BaseFlags = ExtractUInt8(data, ref index);
            ExtendedFlags = ExtractUInt8(data, ref index);
        }

        /// <summary>
        /// The first 8 ids, up to Lpf, map to bits 0 to 7 of BaseFlags. Ids from Compander to
        /// HpfSLope are shifted down so that Compander is bit 0 of ExtendedFlags. For example, Hpf
        /// is bit 1, InfoSales is bit 6 and HpfSLope is bit 7. Any later id reads as false.
        /// </summary>
        public bool IsMenuSet(Id id)
        {
            byte mask, flg;
            if (id <= Id.Lpf)
            {
                 // This is a base flags id.
                mask = (byte)(1 << (int)id);
                flg = BaseFlags;
            }
            else if (id <= Id.HpfSLope)
            {
                 // This is an extended flags id.
                id -= (int)Id.Compander;
                mask = (byte)(1 << (int)id);
                flg = ExtendedFlags;
            }
            else
            {
                return false;
            }

           
            return (flg & mask) != 0;
        }

        /// <summary>
        /// Uses the same bit mapping as IsMenuSet. Unlike IsMenuSet, an id past HpfSLope throws
        /// InvalidParamException instead of being ignored.
        /// </summary>
        public void SetMenu(Id id, bool value)
        {
            byte mask;

            if (id <= Id.Lpf)
            {
                // This is a base flags id.
                mask = (byte)(1 << (int)id);
                if (value) BaseFlags |= mask;
                else BaseFlags &= (byte)~mask;
            }
            else if (id <= Id.HpfSLope)
            {
                // This is an extended flags id.
                id -= (int)Id.Compander;
                mask = (byte)(1 << (int)id);
                if (value) ExtendedFlags |= mask;
                else ExtendedFlags &= (byte)~mask;
            }
            else
            {
                throw new InvalidParamException(string.Format("MenuSettings ID = {0} unknown", id));
            }
        }
    }
}
