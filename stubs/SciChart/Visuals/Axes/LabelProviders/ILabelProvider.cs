// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.Axes.LabelProviders), written for this
// project: what an axis asks for its label text.
using System;

namespace Abt.Controls.SciChart.Visuals.Axes.LabelProviders
{
    public interface ILabelProvider
    {
        void Init(IAxis parentAxis);
        string FormatLabel(IComparable dataValue);
    }
}
