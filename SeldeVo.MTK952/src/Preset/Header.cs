using System;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Preset header.
    /// </summary>
    public class Header : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Preset names hold up to 16 characters. "Empty" marks an unused slot.
        /// </summary>
        public const int PRS_NAME_LEN = 16;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public Name Name
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public Flags Flags
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the load lock flags.
        /// </summary>
        /// <value>The load lock flags.</value>
        public LoadLockFlags LoadLockFlags
        {
            get;
            internal set;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.Header"/> class.
        /// </summary>
        /// <param name="endianness">Endianness.</param>
        public Header(Endianness endianness)
            : base(endianness)
        {
            Name = new Name(PRS_NAME_LEN);
            Name.Value = "Empty";
            Flags = new Flags(endianness);
            LoadLockFlags = new LoadLockFlags(endianness);
            // Reset sets up the default load mask, so a new header already marks every mode
            // parameter as loadable.
            Reset();
        }

        /// <summary>
        /// Reset this instance.
        /// Ocurrs When preset is invalid.
        /// </summary>
        internal void Reset()
        {
            // Only the visible bit is cleared. The valid bit stays as the flags last held it.
            Flags.IsVisible = false;

            Name.Value = "Empty";
            // Every lock bit and load bit is cleared first, so only the mode parameter load bits
            // end up set.
            LoadLockFlags.Load = 0x00000000;
            LoadLockFlags.Lock = 0x00000000;
            LoadLockFlags.SetParamLoad(LoadLockParam.Mode, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModeCompander, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModeHPF, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModeLPF, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModePre, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModeFmPeakDev, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModeTsq, true);
            LoadLockFlags.SetParamLoad(LoadLockParam.ModeTsqDev, true);
        }

        /// <summary>
        /// Sets preset header from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            Param param = (Param)data[index];
            index++;

            switch (param)
            {
                case Param.GeneralFirst:
                    Name.SetFromPayload(data, index);
                    break;

                case Param.Flags:

                    if (NeedArrayReverse(_endianness))
                    {
                        // The reversal is done in place on the caller's buffer, so the same bytes
                        // cannot be parsed twice.
                        Array.Reverse(data, index, 2);
                    }

                    Flags.Value = BitConverter.ToUInt16(data, index);
                    // Only the valid and visible bits are kept; any other bits in the payload are
                    // dropped.
                    Flags.Value &= 0x0003;
                    break;

                case Param.LockLoadFlags:

                    if (NeedArrayReverse(_endianness))
                    {
                        // Each 4-byte mask is reversed separately, keeping lock before load. The
                        // caller's buffer is modified.
                        Array.Reverse(data, index, LoadLockFlags.FLAGS_BYTE_LEN);
                        Array.Reverse(data, index + LoadLockFlags.FLAGS_BYTE_LEN, LoadLockFlags.FLAGS_BYTE_LEN);
                    }

                    LoadLockFlags.Lock = BitConverter.ToUInt32(data, index);
                    LoadLockFlags.Load = BitConverter.ToUInt32(data, index + LoadLockFlags.FLAGS_BYTE_LEN);
                    break;
            }
        }
    }
}
