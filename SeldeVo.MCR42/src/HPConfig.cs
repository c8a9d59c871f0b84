/*
 * Holds headphone settings that arrive one at a time. Each two-byte payload carries a sub-command
 * byte naming the setting and a value byte, and SetFromPayload updates just that setting, keeping
 * the others from earlier messages.
 */
using Norberio.Protocol;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    public class HPConfig : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 2;
        /// <summary>
        /// These ranges are for callers; SetFromPayload stores received values without checking
        /// them against these bounds.
        /// </summary>
        public const int MIN_VOL_DB = -24;
        public const int MAX_VOL_DB = 6;
        public const int BALANCE_MIN = -12;
        public const int BALANCE_MAX = 12;
        public const int RX_MIX_MIN = -20;
        public const int RX_MIX_MAX = 20;

        public int Volume { get; private set; }
        public HpRxSel RxSel { get; private set; }
        public HpSigSel SigSel { get; private set; }
        public int Balance { get; private set; }
        public int RxMix { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null) throw new MsgPayloadSizeException("HPConfig: null payload data.");
            // The payload after index must be exactly two bytes, so a payload with trailing data
            // is rejected.
            if ((data.Length - index) != PAYLOAD_SIZE) throw new MsgPayloadSizeException("HPConfig: invalid payload data length.");
            // An unknown sub-command matches no case and changes nothing.
            switch ((NETv2Msg.SubCmd)data[index])
            {
                case (NETv2Msg.SubCmd.HPCONFIG_VOL):
                    // The sbyte cast makes the value signed, so 0xF4 reads as -12 rather than 244.
                    Volume = (sbyte)data[index + 1];
                    break;
                case (NETv2Msg.SubCmd.HPCONFIG_RX_SEL):
                    RxSel = (HpRxSel)data[index + 1];
                    break;
                case (NETv2Msg.SubCmd.HPCONFIG_SIG_SEL):
                    SigSel = (HpSigSel)data[index + 1];
                    break;
                case (NETv2Msg.SubCmd.HPCONFIG_BAL):
                    Balance = (sbyte)data[index + 1];
                    break;
                case (NETv2Msg.SubCmd.HPCONFIG_RX_MIX):
                    RxMix = (sbyte)data[index + 1];
                    break;
            }
        }

    }
}
