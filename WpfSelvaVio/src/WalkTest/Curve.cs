namespace Wpf_SelvaVio.WalkTest
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media;
	using Abt.Controls.SciChart.Model.DataSeries;
	using Abt.Controls.SciChart.Visuals.Axes;
	using Abt.Controls.SciChart.Visuals.RenderableSeries;
	using SeldeVo;

	/// <summary>
	/// One reading (e.g. RSSI-A) of every channel in the test: one series per channel, all on the
	/// Y axis YAxisId.
	/// </summary>
	public class Curve : Dictionary<IWalkTestChannel, CurveData>
	{
		public string YAxisId { get; set; }
	}

	/// <summary>
	/// The series of one channel: time (s) against the value, drawn as a line or as impulses.
	/// </summary>
	public class CurveData
	{
		public BaseRenderableSeries Series { get; private set; }
		public XyDataSeries<double, double> Data { get; private set; }

		public CurveData(string name, Style style, IWalkTestChannel channel, Color color, bool line)
		{
			Data = new XyDataSeries<double, double> { SeriesName = name };
			Series = line ? new FastLineRenderableSeries() : (BaseRenderableSeries)new FastImpulseRenderableSeries();
			if (style != null)
				Series.Style = style;
			Series.SeriesColor = color;
			Series.DataSeries = Data;
		}
	}

	/// <summary>
	/// Battery axis: the level in percent.
	/// </summary>
	public class BatteryLabelProvider : NumericLabelProvider
	{
		public override string FormatLabel(IComparable dataValue)
		{
			return base.FormatLabel(dataValue) + "%";
		}
	}

	/// <summary>
	/// PTT axis: WalkTestWnd.PTT_ON / PTT_OFF as ON / OFF, nothing between them.
	/// </summary>
	public class PttLabelProvider : NumericLabelProvider
	{
		public override string FormatLabel(IComparable dataValue)
		{
			double value = Convert.ToDouble(dataValue);
			if (value == WalkTestWnd.PTT_ON)
				return "ON";
			if (value == WalkTestWnd.PTT_OFF)
				return "OFF";
			return string.Empty;
		}
	}
}
