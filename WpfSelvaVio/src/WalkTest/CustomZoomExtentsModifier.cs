namespace Wpf_SelvaVio.WalkTest
{
	using System;
	using Abt.Controls.SciChart;
	using Abt.Controls.SciChart.ChartModifiers;
	using Abt.Controls.SciChart.Visuals.Axes;

	/// <summary>
	/// Double click zooms to the data, then keeps the time axis to the last WindowSize seconds.
	/// </summary>
	public class CustomZoomExtentsModifier : ZoomExtentsModifier
	{
		public int WindowSize { get; set; }

		public override void OnModifierDoubleClick(ModifierMouseArgs e)
		{
			base.OnModifierDoubleClick(e);
			IAxis xAxis = ParentSurface?.XAxes.Count > 0 ? ParentSurface.XAxes[0] : null;
			if (xAxis?.VisibleRange != null)
			{
				double max = Convert.ToDouble(xAxis.VisibleRange.Max);
				if (max - Convert.ToDouble(xAxis.VisibleRange.Min) > WindowSize)
					xAxis.VisibleRange = new DoubleRange(max - WindowSize, max);
			}
		}
	}
}
