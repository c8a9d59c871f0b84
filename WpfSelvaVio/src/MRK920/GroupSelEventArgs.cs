/*
 * Event data carrying a group number set at construction; the Group setter stores nothing.
 */
using System;

namespace Wpf_SelvaVio.MRK920
{
    public class GroupSelEventArgs : EventArgs
    {
        private int _Group;

        public int Group
        {
            get { return _Group; }
            set { }
        }

        public GroupSelEventArgs(int Group)
        {
            _Group = Group;
        }
    }
}
