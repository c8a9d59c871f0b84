using System;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Event data raised after a preset has been read.
    /// </summary>
    public class PresetReadEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the preset type.
        /// </summary>
        /// <value>The preset type.</value>
        public Type Type
        {
            get; private set;
        }

        /// <summary>
        /// Gets the preset index.
        /// </summary>
        /// <value>The preset index.</value>
        public int Index
        {
            get; private set;
        }

        /// <summary>
        /// Copies the preset type and index so handlers know which preset was read.
        /// </summary>
        public PresetReadEventArgs(Type type, int index)
        {
            Type = type;
            Index = index;
        }
    }
}
