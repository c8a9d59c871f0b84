/*
 * Holds one preset slot's validity, type and fixed-size name, plus a list type that groups slots.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MRK980
{
    public class Preset
    {
        public const int NAME_SIZE = 16;


        public bool IsValid { get; internal set; }

        public Name Name { get; internal set; }
        public PresetType Type { get; internal set; }

        public Preset()
        {
            Name = new Name(NAME_SIZE);
            ResetName();
        }


        internal void ResetName()
        {
            Name.Value = "";
        }

        /// <summary>
        /// Takes up to NAME_SIZE bytes, fewer if the payload ends first, turns each byte into the
        /// char with that code and trims surrounding white space. An index past the end gives an
        /// empty name.
        /// </summary>
        internal void SetNameFromPayload(Byte[] data, int index)
        {
            string n = "";
            int nameSize = Math.Min(NAME_SIZE, data.Length - index);

            for (int i = 0; i < nameSize; i++)
            {
                n += ((char)data[index++]).ToString();
            }

            Name.Value = n.Trim();
        }
    }

    public class Presets : List<Preset>
    {
        public Presets()
        {        
        }
    }
}
