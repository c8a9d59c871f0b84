using Brarolio.Core.DataList;

namespace SeldeVo.MTP60
{
    /// <summary>
    /// MTP60 preset: the MTP61 preset with its slot index, its 16 flag bytes and the data list
    /// parameters of the slot, keyed by ID from 1024.
    /// </summary>
    public class Preset : MTP61.Preset
    {
        public int Index { get; internal set; }
        public byte[] Flags { get; internal set; } = new byte[16];
        public Parameters Parameters { get; internal set; } = new Parameters();
    }
}
