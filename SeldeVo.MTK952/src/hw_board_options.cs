/*
 * HwBoardOptions stores a raw board bitmask alongside named HwBoardOption entries keyed by board
 * id.
 */
using System.Collections.Generic;

namespace SeldeVo.MTK952
{
    /// <summary>
    /// Options located in the module support board
    /// </summary>
    public class HwBoardOption
    {
        public string Name { get; internal set; }
        public bool IsPresent { get; internal set; }
    }

    public abstract class HwBoardOptions
    {
        public ushort Value { get; protected set; }

        internal void Set(ushort value)
        {
            Value = value;
            // Value is assigned first so that a SetFlags override reads the new mask when it
            // updates IsPresent.
            SetFlags();
        }

        protected virtual void SetFlags()
        {
        }

        public Dictionary<int, HwBoardOption> Options { get; protected set; } = new Dictionary<int, HwBoardOption>();
    }
}
