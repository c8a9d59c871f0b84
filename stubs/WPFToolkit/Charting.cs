// Stand-in for the WPF Toolkit charting controls (System.Windows.Controls.DataVisualization.Toolkit),
// written for this project: only the control types WpfSelvaVio styles (data points, axis label, axis).
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class DataPoint : Control
    {
    }

    public class LineDataPoint : DataPoint
    {
    }

    public class AreaDataPoint : DataPoint
    {
    }

    public class NumericAxisLabel : Control
    {
    }

    public class LinearAxis : Control
    {
    }
}
