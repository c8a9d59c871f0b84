// Stand-in for SciChart (Abt.Controls.SciChart.Numerics.CoordinateCalculators), written for this
// project: converts between pixels and data values along one axis.
using System;

namespace Abt.Controls.SciChart.Numerics.CoordinateCalculators
{
    public interface ICoordinateCalculator<T>
    {
        double GetCoordinate(T dataValue);
        T GetDataValue(double pixelCoordinate);
    }

    /// <summary>
    /// Maps min..max onto 0..size pixels. A vertical axis runs upwards, so max is at pixel 0.
    /// A logarithmic calculator does the same on the logarithms of the values.
    /// </summary>
    internal class AxisCoordinateCalculator : ICoordinateCalculator<double>
    {
        private readonly double _min;
        private readonly double _max;
        private readonly double _size;
        private readonly bool _isVertical;
        private readonly double _logBase;

        public AxisCoordinateCalculator(double min, double max, double size, bool isVertical, double logBase = 0)
        {
            _logBase = logBase;
            _min = ToScale(min);
            _max = ToScale(max);
            _size = size;
            _isVertical = isVertical;
        }

        public double GetCoordinate(double dataValue)
        {
            double fraction = (ToScale(dataValue) - _min) / (_max - _min);
            return _isVertical ? (1 - fraction) * _size : fraction * _size;
        }

        public double GetDataValue(double pixelCoordinate)
        {
            double fraction = pixelCoordinate / _size;
            if (_isVertical)
                fraction = 1 - fraction;
            return FromScale(_min + fraction * (_max - _min));
        }

        private double ToScale(double value)
        {
            return _logBase > 0 ? Math.Log(value, _logBase) : value;
        }

        private double FromScale(double value)
        {
            return _logBase > 0 ? Math.Pow(_logBase, value) : value;
        }
    }
}
