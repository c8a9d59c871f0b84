/*
 * Holds one power table entry: its level, its three-character label and its position, all fixed by
 * the constructor.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class PowerTableItem
    {
        public int Level { get; private set; }

        public string Text { get; private set; }


        public int Index { get; private set; }


        public PowerTableItem(int level, string text, int index)
        {
            Level = level;
            Text = text;
            Index = index;
        }
    }
}
