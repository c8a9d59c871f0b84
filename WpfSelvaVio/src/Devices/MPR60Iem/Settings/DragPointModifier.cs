/*
 * Supplies a chart modifier for a settings chart. On mouse down it picks the parent surface's
 * first renderable series as the target, keeping an earlier choice. Mouse move acts only while a
 * point index is selected and the left button is held, converting the pointer's Y pixel into a
 * data value. Mouse up clears the selected index.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Services.Interfaces;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    public class DragPointModifier : ChartModifierBase
    {
        IRenderableSeries _targetSeries;
        /// <summary>
        /// -1 means no point is selected.
        /// </summary>
        int _selectedIndex = -1;

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);
            // Without a parent surface there is no series to target.
            if (ParentSurface == null)
                return;

            var mousePoint = e.MousePoint;

            if (this._targetSeries == null)
                this._targetSeries = ParentSurface.RenderableSeries[0];
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);
            if (this._selectedIndex >= 0)
            {
                if (e.MouseButtons == MouseButtons.Left)
                {
                    double newY = this.GetCurrentYValue(e.MousePoint.Y);
                    var ds = (XyDataSeries<double, double>)this._targetSeries.DataSeries;
                }
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);
            // Releasing the button always clears the selection, so moves after that change
            // nothing.
            this._selectedIndex = -1;
        }

        private double GetCurrentYValue(double mouseY)
        {
            // The current coordinate calculator reflects the axis range at the time of the call,
            // so the pixel-to-data conversion follows zooming and panning.
            var yCalc = ParentSurface.YAxis.GetCurrentCoordinateCalculator();
            return yCalc.GetDataValue(mouseY);
        }
    }
}
