// Stand-in for SciChart (Abt.Controls.SciChart), written for this project: the range types that
// axes and data series use.
using System;

namespace Abt.Controls.SciChart
{
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }

        IRange GrowBy(double minFraction, double maxFraction);
        IRange SetMinMax(double min, double max);
    }

    /// <summary>
    /// A mutable Min..Max range of doubles. Values set through IRange are converted to double.
    /// </summary>
    public class DoubleRange : IRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }

        IComparable IRange.Min
        {
            get { return Min; }
            set { Min = Convert.ToDouble(value); }
        }

        IComparable IRange.Max
        {
            get { return Max; }
            set { Max = Convert.ToDouble(value); }
        }

        /// <summary>
        /// Grows the range in place by fractions of its width; negative fractions shrink it.
        /// </summary>
        public IRange GrowBy(double minFraction, double maxFraction)
        {
            double diff = Max - Min;
            Min -= diff * minFraction;
            Max += diff * maxFraction;
            return this;
        }

        public IRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }

        public override string ToString()
        {
            return string.Format("DoubleRange Min={0}, Max={1}", Min, Max);
        }
    }

    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldRange, IRange newRange)
        {
            OldVisibleRange = oldRange;
            NewVisibleRange = newRange;
        }

        public IRange OldVisibleRange { get; }
        public IRange NewVisibleRange { get; }
    }
}
