using Norberio.Common.Exceptions;

namespace SeldeVo.MTK952.Preset
{
    public class LoadedPreset : ISetFromPayload
    {
        /// <summary>
        /// Two bytes are read: the preset type, then the preset index.
        /// </summary>
        const int PAYLOAD_SIZE = 2;

        /// <summary>
        /// Gets the Type of loaded preset.
        /// </summary>
        /// <value>The Type of preset.</value>
        public Type Type
        {
            get; private set;
        }

        /// <summary>
        /// Gets the index of loaded preset.
        /// </summary>
        /// <value>The index of preset.</value>
        public int Index
        {
            get; private set;
        }

        /// <summary>
        /// Sets loaded preset from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException(
                    "LoadedPreset: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException(
                    "LoadedPreset: invalid payload data length.");
            }

            // The type byte is cast without a range check, so an unknown byte gives an undefined
            // Type value.
            Type = (Type)data[index];
            Index = data[index + 1];
        }
    }
}
