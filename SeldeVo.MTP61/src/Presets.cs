using System;
using System.Collections.Generic;

using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Preset.
    /// </summary>
    public class Preset
    {
        /// <summary>
        /// Max preset name size.
        /// </summary>
        public const int NAME_SIZE = 16;

        /// <summary>
        /// True if preset is valid.
        /// </summary>
        public bool IsValid { get; internal set; }
        /// <summary>
        /// Preset name.
        /// </summary>
        public Name Name { get; internal set; }
        /// <summary>
        /// Preset type.
        /// </summary>
        public PresetType Type { get; internal set; }

        /// <summary>
        /// Constructor.
        /// </summary>
      public Preset()
      {
         // A new preset starts with an empty name until a reply fills it.
         Name = new Name(NAME_SIZE);
         ResetName();
      }

        internal void ResetName()
        {
            Name.Value = "";
        }

      internal void SetNameFromPayload(Byte[]data, int index)
      {
            string n = "";
            // Reads at most 16 bytes, or fewer if the payload ends sooner. Each byte becomes one
            // char with no text decoding, and Trim then removes surrounding whitespace.
            int charCount = Math.Min(NAME_SIZE, data.Length - index);
            for (int i = 0; i < charCount; i++)
            {
                n += ((char)data[index++]).ToString();
            }
            Name.Value = n.Trim();
      }
   }

    /// <summary>
    /// MTP61 Presets collection.
    /// </summary>
    public class Presets : List<Preset>
    {
      public Presets(): base() { }
    }
}
