/*
 * Represents a preset with a fixed-size Name and raises BrowseCompleted once a name reply has been
 * applied. It also maps preset indexes to short display aliases.
 */
using System;

using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MPR51Eng
{
    public class Preset : ISetFromPayload
    {
        public event EventHandler BrowseCompleted;

        public const int NAME_SIZE = 12;

        public bool IsValid
        {
            get;
            internal set;
        }

        public Name Name
        {
            get;
            private set;
        }

        public Preset(WDevice.Endianness endianness)
        {
            Name = new Name(NAME_SIZE);
            ResetName();
        }

        internal void ResetName()
        {
            Name.Value = "";
        }

        /// <summary>
        /// Only a payload whose first byte is 2 is applied. Any other value is ignored, leaves Name
        /// unchanged and raises no event. A null array throws MsgPayloadSizeException.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Preset: null payload data.");
            }

            if (data[index] == 2)
            {
                // The name is read from offset 2 after the passed index. The
                // data[index] check reads from index and throws if index is out of range.
                Name.SetFromPayload(data, index + 2);
                OnBrowseCompleted();
            }
        }

        /// <summary>
        /// Indexes 0 to 2 map to P1 to P3, 3 and 4 to U1 and U2 (index 4 gives "U" plus 4 - 3 + 1,
        /// that is U2), and any other index, including a negative one, gives "?".
        /// </summary>
        public static string GetAliasFromIndex(int index)
        {
            if ((index >= 0) && (index < 5))
            {
                if (index < 3)
                {
                    return string.Format("P{0}", index + 1);
                }
                else
                {
                    return string.Format("U{0}", (index - 3) + 1);
                }
            }
            else
            {
                return ("?");
            }
        }

        private void OnBrowseCompleted()
        {
            if (BrowseCompleted != null)
            {
                BrowseCompleted(this, EventArgs.Empty);
            }
        }
    }
}
