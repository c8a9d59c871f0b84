using System;
using System.Collections.Generic;

namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// RxRssi needed to get the data from the Rx device.
    /// </summary>
    internal class RxRssi : List<RssiSample>
    {
        public RxRssi()
        {
        }
    }

    /// <summary>
    /// Collection of values needed for calculate the RSSI statistics.
    /// </summary>
    internal class RssiLogData
    {
        internal DateTime TimeStamp { get; set; }

        internal int Min { get; set; }

        internal int Max { get; set; }

        internal int Mean { get; set; }

        internal RssiLogData()
        { }

        /// <summary>
        /// Copies all four fields, so the new entry shares no state with the source and later edits
        /// to one leave the other unchanged.
        /// </summary>
        internal RssiLogData(RssiLogData data)
        {
            TimeStamp = data.TimeStamp;
            Min       = data.Min;
            Max       = data.Max;
            Mean      = data.Mean;
        }
    }

    /// <summary>
    /// List of RSSI statistic values of a single MRK unit.
    /// </summary>
    internal class RssiLogList : List<RssiLogData>
    {
        internal RssiLogList()
        { }

        /// <summary>
        /// Deep copy: each entry is cloned, so the new list can be changed while the source keeps
        /// being filled.
        /// </summary>
        internal RssiLogList(RssiLogList list)
        {
            foreach (RssiLogData item in list)
            {
                Add(new RssiLogData(item));
            }
        }
    }

    /// <summary>
    /// RxRssiLogData is a list of RX. Each element contains a list of MRK unit of that Rx.
    /// </summary>
    internal class RxRssiLogData : List<RssiLogList>
    {
        internal RxRssiLogData()
        { }

        internal RxRssiLogData(RxRssiLogData list)
        {
            foreach (RssiLogList item in list)
            {
                Add(new RssiLogList(item));
            }
        }

        /// <summary>
        /// Empties each unit list but keeps the list per unit, so the count and index of units stay
        /// the same for the next statistics round.
        /// </summary>
        public void Reset()
        {
            foreach (RssiLogList item in this)
            {
                item.Clear();
            }
        }
    }

    /// <summary>
    /// RssiLogDataCollection collects the RSSI of all RX.
    /// </summary>
    internal class RssiLogDataCollection : List<RxRssiLogData>
    {
        internal RssiLogDataCollection()
        { }

        /// <summary>
        /// Copies down to every RssiLogData, so a snapshot stays fixed after Reset or new samples.
        /// </summary>
        internal RssiLogDataCollection(RssiLogDataCollection list)
        {
            foreach (RxRssiLogData item in list)
            {
                Add(new RxRssiLogData(item));
            }
        }

        /// <summary>
        /// Keeps the RX and unit structure and only drops the logged values, by delegating to each
        /// RX's Reset.
        /// </summary>
        public void Reset()
        {
            foreach (RxRssiLogData item in this)
            {
                item.Reset();
            }
        }
    }
}
