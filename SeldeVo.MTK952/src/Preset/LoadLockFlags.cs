using System;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Load and lock flags of the configuration parameters.
    /// </summary>
    public class LoadLockFlags : DeviceData
    {
        /// <summary>
        /// Byte length of each 32-bit mask. The wire format carries the lock mask first, then the
        /// load mask.
        /// </summary>
        public const int FLAGS_BYTE_LEN = 4;
        /// <summary>
        /// Gets the lock flags
        /// </summary>
        /// <value>The lock flags.</value>
        public uint Lock { get; internal set; }

        /// <summary>
        /// Gets he load flags.
        /// </summary>
        /// <value>The load flags.</value>
        public uint Load { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.LoadLockFlags"/> class.
        /// </summary>
        /// <param name="endianness">Endianness.
        /// </param>
        public LoadLockFlags(Endianness endianness)
            : base(endianness)
        {
        }

        /// <summary>
        /// Determines if the parameter <paramref name="param"/> is
        /// locked.
        /// </summary>
        /// <returns><c>true</c> if this param is locked; otherwise, <c>false</c>.</returns>
        /// <param name="param">Parameter to be checked.</param>
        public bool IsParamLocked(LoadLockParam param)
        {
            // Each LoadLockParam value is a bit position, so a value of 3 tests mask 0x8. The enum
            // value must stay below 32 for the uint mask.
            int n = 1 << (int)param;

            return ((Lock & (uint)n) != 0);
        }

        /// <summary>
        /// Sets the parameter <paramref name="param"/> to locked mode.
        /// </summary>
        /// <param name="param">Dedicated parameter.</param>
        /// <param name="locked"><c>true</c> Locked.<c>false</c> Unlocked.</param>
        public void SetParamLocked(LoadLockParam param, bool locked)
        {
            int n = 1 << (int)param;

            if (locked)
            {
                Lock |= (uint)n;
            }
            else
            {
                // ~n clears only this parameter's bit. The int-to-uint cast keeps all the other
                // bits set in the mask.
                Lock &= (uint)~n;
            }
        }

        /// <summary>
        /// Determines if the parameter <paramref name="param"/> is
        /// possible to load.
        /// </summary>
        /// <returns><c>true</c> if this param is loadble; otherwise, <c>false</c>.</returns>
        /// <param name="param">Parameter to be checked</param>
        public bool IsParamLodable(LoadLockParam param)
        {
            int n = 1 << (int)param;

            return ((Load & (uint)n) != 0);
        }

        /// <summary>
        /// Sets the parameter <paramref name="param"/> to load mode.
        /// </summary>
        /// <param name="param">Dedicated parameter.</param>
        /// <param name="load"><c>true</c> Load parameter.<c>false</c> No nothing.</param>
        public void SetParamLoad(LoadLockParam param, bool load)
        {
            int n = 1 << (int)param;

            if (load)
            {
                Load |= (uint)n;
            }
            else
            {
                Load &= (uint)~n;
            }
        }

        /// <summary>
        /// Set all parameter loadable or not loadable.
        /// </summary>
        /// <param name="yes"><c>true</c> all params loadble</param>
        public void SetAllParamLoadable(bool yes)
        {
            // Sets or clears all 32 bits, including bits with no LoadLockParam.
            Load = (uint)(yes == true ? 0xFFFFFFFF : 0x00000000);
        }

        /// <summary>
        /// Set all parameter locked or unlocked.
        /// </summary>
        /// <param name="yes"><c>true</c>all params locked.</param>
        public void SetAllParamLocked(bool yes)
        {
            Lock = (uint)(yes == true ? 0xFFFFFFFF : 0x00000000);
        }
        /// <summary>
        /// Gets the bytes of 4 lock flags and 4 load flags.
        /// </summary>
        /// <returns>The bytes.</returns>
        public byte[] GetBytes()
        {
            // The result is 8 bytes: lock mask in bytes 0-3, then load mask in bytes 4-7, each in
            // device byte order.
            byte[] lockLoadFlagsBytes = new byte[FLAGS_BYTE_LEN + FLAGS_BYTE_LEN];
            byte[] lockFlagBytes      = BitConverter.GetBytes(Lock);
            byte[] loadFlagBytes      = BitConverter.GetBytes(Load);

            // Each 4-byte mask is reversed on its own, so lock stays ahead of load whatever the
            // endianness.
            if (NeedArrayReverse(_endianness))
            {
                Array.Reverse(lockFlagBytes, 0, lockFlagBytes.Length);
                Array.Reverse(loadFlagBytes, 0, loadFlagBytes.Length);
            }

            for (int i = 0; i < lockFlagBytes.Length; i++)
            {
                lockLoadFlagsBytes[i] = lockFlagBytes[i];
            }

            for (int i = 0; i < loadFlagBytes.Length; i++)
            {
                lockLoadFlagsBytes[FLAGS_BYTE_LEN + i] = loadFlagBytes[i];
            }

            return lockLoadFlagsBytes;
        }

    }
}
