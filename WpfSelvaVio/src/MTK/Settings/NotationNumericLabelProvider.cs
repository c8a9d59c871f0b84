using System;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Wpf_SelvaVio.MTK.Settings
{
    /// <summary>
    /// Axis labels in short notation: 10, 100, 1k, 10k (the frequency axis of the EQ graph).
    /// </summary>
    public class NotationNumericLabelProvider : NumericLabelProvider
    {
        public override string FormatLabel(IComparable dataValue)
        {
            double value = Convert.ToDouble(dataValue);
            if (Math.Abs(value) >= 1000)
                return (value / 1000).ToString("0.#") + "k";
            return value.ToString("0.#");
        }
    }
}
