// Stand-in for SciChart (Abt.Controls.SciChart.Model.DataSeries), written for this project: data
// series that hold X,Y points for renderable series.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Abt.Controls.SciChart.Services.Interfaces;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }
        IList XValues { get; }
        IList YValues { get; }
        int Count { get; }
        IRange XRange { get; }
        IRange YRange { get; }

        void Clear();
        IUpdateSuspender SuspendUpdates();
        int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact);
    }

    /// <summary>
    /// X,Y points in two parallel lists. Appending an X below the last one throws unless
    /// AcceptsUnsortedData is set.
    /// </summary>
    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();
        private int _suspendCount;

        public string SeriesName { get; set; }
        public bool AcceptsUnsortedData { get; set; }
        public IList<TX> XValues => _xValues;
        public IList<TY> YValues => _yValues;
        public int Count => _xValues.Count;
        public bool IsSuspended => _suspendCount > 0;

        IList IDataSeries.XValues => _xValues;
        IList IDataSeries.YValues => _yValues;

        public IRange XRange => GetRange(_xValues);
        public IRange YRange => GetRange(_yValues);

        public void Append(TX x, TY y)
        {
            if (!AcceptsUnsortedData && _xValues.Count > 0 && x.CompareTo(_xValues[_xValues.Count - 1]) < 0)
            {
                throw new InvalidOperationException(
                    "Data has been appended to a DataSeries which is unsorted in the X-Direction. " +
                    "Set AcceptsUnsortedData = true to allow unsorted data.");
            }
            _xValues.Add(x);
            _yValues.Add(y);
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            using (var ex = x.GetEnumerator())
            using (var ey = y.GetEnumerator())
            {
                while (ex.MoveNext() && ey.MoveNext())
                {
                    Append(ex.Current, ey.Current);
                }
            }
        }

        public void Clear()
        {
            _xValues.Clear();
            _yValues.Clear();
        }

        /// <summary>
        /// Here suspending only counts nested calls so that IsSuspended can report them. The stub
        /// raises no change events from Append or Clear for a suspension to hold back, unlike
        /// SciChart, whose data series notify their surface of changes and defer that while updates
        /// are suspended.
        /// </summary>
        public IUpdateSuspender SuspendUpdates()
        {
            _suspendCount++;
            return new UpdateSuspender(() => _suspendCount--);
        }

        /// <summary>
        /// Index of x in the (sorted) X values; -1 when Exact finds no equal value or the series is
        /// empty. RoundDown and RoundUp give the nearest index on that side, clamped to the data.
        /// </summary>
        public int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact)
        {
            if (Count == 0)
                return -1;

            double target = Convert.ToDouble(x);
            int below = -1;
            for (int i = 0; i < Count; i++)
            {
                double value = Convert.ToDouble(_xValues[i]);
                if (value == target)
                    return i;
                if (value < target)
                    below = i;
            }

            int above = below + 1 < Count ? below + 1 : -1;
            switch (searchMode)
            {
                case SearchMode.RoundDown:
                    return below >= 0 ? below : 0;
                case SearchMode.RoundUp:
                    return above >= 0 ? above : Count - 1;
                case SearchMode.Nearest:
                    if (below < 0)
                        return above;
                    if (above < 0)
                        return below;
                    return target - Convert.ToDouble(_xValues[below]) <= Convert.ToDouble(_xValues[above]) - target ? below : above;
                default:
                    return -1;
            }
        }

        public IDataSeries Clone()
        {
            var clone = new XyDataSeries<TX, TY>
            {
                SeriesName = SeriesName,
                AcceptsUnsortedData = AcceptsUnsortedData
            };
            clone._xValues.AddRange(_xValues);
            clone._yValues.AddRange(_yValues);
            return clone;
        }

        private static IRange GetRange<T>(List<T> values)
        {
            var numbers = values.Select(v => Convert.ToDouble(v)).Where(v => !double.IsNaN(v)).ToList();
            return numbers.Count == 0 ? null : new DoubleRange(numbers.Min(), numbers.Max());
        }
    }
}
