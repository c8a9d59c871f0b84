// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.TooltipModifiers), written for this project:
// series info for X,Y series, as returned by GetSeriesInfo.
using System;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.Visuals.TooltipModifiers
{
    public class XySeriesInfo : SeriesInfo
    {
        public XySeriesInfo(IRenderableSeries renderableSeries, HitTestInfo hitTestInfo)
            : base(renderableSeries, hitTestInfo)
        {
            YValue = hitTestInfo.YValue;
        }

        public IComparable YValue { get; }
    }
}
