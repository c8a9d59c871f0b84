using Norberio.Common.Exceptions;

namespace SeldeVo.MTK952
{
    /// <summary>
    /// Tuning step the user selected on the device (RF settings, user tune step): one byte holding
    /// a FrequencyStep index. Step_DefaultHw means no selection, the hardware PLL step applies.
    /// </summary>
    public class UserFrequencyStep : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Step in Hz of each FrequencyStep value, in enum order.
        /// </summary>
        private static readonly int[] StepsHz = { 0, 5000, 6250, 10000, 12500, 20000, 25000, 125000 };

        public FrequencyStep FrequencyStepSelection { get; private set; }

        public int FrequencyStepHz
        {
            get
            {
                int i = (int)FrequencyStepSelection;
                return i >= 0 && i < StepsHz.Length ? StepsHz[i] : 0;
            }
        }

        public UserFrequencyStep(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("UserFrequencyStep: null payload data.");

            if (data.Length - index < 1)
                throw new MsgPayloadSizeException("UserFrequencyStep: invalid payload data length.");

            FrequencyStepSelection = (FrequencyStep)data[index];
        }

        /// <summary>
        /// Selects the step whose size is freqHz; a size with no step leaves the selection as is.
        /// </summary>
        public void SelectByFreq(int freqHz)
        {
            for (int i = 1; i < StepsHz.Length; i++)
            {
                if (StepsHz[i] == freqHz)
                    FrequencyStepSelection = (FrequencyStep)i;
            }
        }
    }
}
