// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.RenderableSeries), written for this project:
// series that tie a data series to a surface's axes, with their colours and hit testing. Nothing
// is drawn.
using System;
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.TooltipModifiers;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        Color SeriesColor { get; set; }
        bool IsVisible { get; set; }
        bool IsSelected { get; set; }
        string XAxisId { get; set; }
        string YAxisId { get; set; }

        HitTestInfo HitTest(Point rawPoint, bool interpolate = false);
        SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo);
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        /// <summary>
        /// Pixels between a point and the series within which HitTest reports a hit.
        /// </summary>
        public const double HitTestRadius = 7.07;

        public static readonly DependencyProperty SeriesColorProperty = DependencyProperty.Register(
            nameof(SeriesColor), typeof(Color), typeof(BaseRenderableSeries), new PropertyMetadata(Colors.White));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(int), typeof(BaseRenderableSeries), new PropertyMetadata(1));

        public static new readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            nameof(IsVisible), typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(true));

        public IDataSeries DataSeries { get; set; }
        public bool AntiAliasing { get; set; } = true;
        public bool IsSelected { get; set; }
        public Style SelectedSeriesStyle { get; set; }
        public string XAxisId { get; set; } = AxisBase.DefaultAxisId;
        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;

        /// <summary>
        /// Set by the surface that holds the series.
        /// </summary>
        internal ISciChartSurface ParentSurface { get; set; }

        public Color SeriesColor
        {
            get { return (Color)GetValue(SeriesColorProperty); }
            set { SetValue(SeriesColorProperty, value); }
        }

        public int StrokeThickness
        {
            get { return (int)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public new bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Finds the data point nearest in X to rawPoint (pixels relative to the plot area). It is
        /// a hit when rawPoint lies within HitTestRadius of that point in Y, or with interpolate of
        /// the line between the neighbouring points.
        /// </summary>
        public virtual HitTestInfo HitTest(Point rawPoint, bool interpolate = false)
        {
            if (ParentSurface == null || DataSeries == null || DataSeries.Count == 0 || !IsVisible)
                return HitTestInfo.Empty;

            var xAxis = ParentSurface.XAxes.GetAxisById(XAxisId);
            var yAxis = ParentSurface.YAxes.GetAxisById(YAxisId);
            if (xAxis == null || yAxis == null)
                return HitTestInfo.Empty;

            var xCalc = xAxis.GetCurrentCoordinateCalculator();
            var yCalc = yAxis.GetCurrentCoordinateCalculator();
            double xData = xCalc.GetDataValue(rawPoint.X);
            int index = DataSeries.FindIndex(xData, SearchMode.Nearest);
            double x = Convert.ToDouble(DataSeries.XValues[index]);
            double y = Convert.ToDouble(DataSeries.YValues[index]);

            double yAtPoint = y;
            int next = xData >= x ? index + 1 : index - 1;
            if (interpolate && next >= 0 && next < DataSeries.Count)
            {
                double x2 = Convert.ToDouble(DataSeries.XValues[next]);
                double y2 = Convert.ToDouble(DataSeries.YValues[next]);
                if (x2 != x)
                    yAtPoint = y + (y2 - y) * (xData - x) / (x2 - x);
            }

            bool isHit = Math.Abs(yCalc.GetCoordinate(yAtPoint) - rawPoint.Y) <= HitTestRadius;
            return new HitTestInfo
            {
                IsHit = isHit,
                DataSeriesIndex = index,
                XValue = x,
                YValue = y
            };
        }

        public virtual SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo)
        {
            return new XySeriesInfo(this, hitTestInfo);
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        public double[] StrokeDashArray { get; set; }
    }

    public class FastMountainRenderableSeries : BaseRenderableSeries
    {
        public Brush AreaBrush { get; set; }
        public double ZeroLineY { get; set; }
    }

    public class FastImpulseRenderableSeries : BaseRenderableSeries
    {
    }

    public class HitTestInfo
    {
        public static readonly HitTestInfo Empty = new HitTestInfo { DataSeriesIndex = -1 };

        public bool IsHit { get; set; }
        public int DataSeriesIndex { get; set; }
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
    }

    public class SeriesInfo
    {
        /// <summary>
        /// This stub fills in only the series, its name and the X value, while SciChart's
        /// SeriesInfo also carries more of the hit, such as the Y value and the series colour.
        /// </summary>
        public SeriesInfo(IRenderableSeries renderableSeries, HitTestInfo hitTestInfo)
        {
            RenderableSeries = renderableSeries;
            SeriesName = renderableSeries.DataSeries?.SeriesName;
            XValue = hitTestInfo.XValue;
        }

        public IRenderableSeries RenderableSeries { get; }
        public string SeriesName { get; }
        public IComparable XValue { get; }
    }
}
