// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.Axes), written for this project: the tick
// and label providers an axis asks for tick positions and label text.
using System;
using System.Collections.Generic;
using Abt.Controls.SciChart.Visuals.Axes.LabelProviders;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public interface ITickProvider
    {
        double[] GetMajorTicks(IAxisParams axis);
        double[] GetMinorTicks(IAxisParams axis);
    }

    /// <summary>
    /// Ticks at round steps (1, 2 or 5 times a power of ten) giving about ten major ticks over the
    /// visible range, with five minor steps per major step.
    /// </summary>
    public class NumericTickProvider : ITickProvider
    {
        public virtual double[] GetMajorTicks(IAxisParams axis)
        {
            return GetTicks(axis, 1);
        }

        public virtual double[] GetMinorTicks(IAxisParams axis)
        {
            return GetTicks(axis, 5);
        }

        private static double[] GetTicks(IAxisParams axis, int divisions)
        {
            if (axis?.VisibleRange == null)
                return new double[0];
            double min = Convert.ToDouble(axis.VisibleRange.Min);
            double max = Convert.ToDouble(axis.VisibleRange.Max);
            if (!(max > min))
                return new double[0];

            double rough = (max - min) / 10;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double step = rough / magnitude < 2 ? magnitude : rough / magnitude < 5 ? 2 * magnitude : 5 * magnitude;
            step /= divisions;

            var ticks = new List<double>();
            for (double tick = Math.Ceiling(min / step) * step; tick <= max; tick += step)
            {
                ticks.Add(tick);
            }
            return ticks.ToArray();
        }
    }

    /// <summary>
    /// Formats values with the axis's TextFormatting.
    /// </summary>
    public class NumericLabelProvider : ILabelProvider
    {
        protected IAxis ParentAxis { get; private set; }

        public virtual void Init(IAxis parentAxis)
        {
            ParentAxis = parentAxis;
        }

        public virtual string FormatLabel(IComparable dataValue)
        {
            return Convert.ToDouble(dataValue).ToString(ParentAxis?.TextFormatting);
        }
    }
}
