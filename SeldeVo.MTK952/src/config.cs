/*
 * Base container for a module configuration decoded from a device payload; subclasses fill the
 * protected setters in their SetFromPayload overrides.
 */
using Norberio.Common.Exceptions;
using SeldeVo.MTK952.Mode;
using System.Collections.Generic;

namespace SeldeVo.MTK952
{
    public class Config : DeviceData, ISetFromPayload
    {
        public byte HWType { get; protected set; }
        public byte Out { get; protected set; }

        public ushort MinFreqMHz { get; protected set; }
        public ushort MaxFreqMHz { get; protected set; }
        public ushort PllStepHz { get; protected set; }

        public byte ChMemGroups { get; protected set; }
        public byte ChMemChannels { get; protected set; }

        public int BandsNum { get; protected set; }
        public List<FreqRange> Ranges { get; protected set; }

        public HwBoardOptions Boards { get; protected set; }

        public Config(WDevice.Endianness endiannes) :
            base(endiannes)
        {
            // MTK952Config keeps this default because it reads a single range.
            BandsNum = 1;
        }

        /// <summary>
        /// Does nothing here, so a plain Config keeps default values, with Ranges and Boards null.
        /// </summary>
        public virtual void SetFromPayload(byte[] data, int index)
        {
        }
    }
}
