/*
 * Pairs a required name with a required IChMemMgr; a null for either throws ArgumentNullException.
 * Both stay fixed after construction.
 */
using System;

namespace SeldeVo
{
    public class SecondaryChMemMgr : ISecondaryChMem
    {
        public string Name { get; private set; }
        public IChMemMgr ChMemMgr { get; private set; }

        public SecondaryChMemMgr(string name, IChMemMgr chMemMgr)
        {
            Name = name ?? throw new ArgumentNullException("name");
            ChMemMgr = chMemMgr ?? throw new ArgumentNullException("chMemMgr");
        }
    }
}
