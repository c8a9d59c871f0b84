/*
 * Shortens numeric chart axis labels by dividing by a power of a thousand and adding a G, M or K
 * suffix.
 */
using System;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    public class EngineeringLabelProvider : NumericLabelProvider
    {
        public override string FormatLabel(IComparable dataValue)
        {
            var value = Convert.ToDouble(dataValue);

            // Thresholds are checked largest first, so 2,500,000 becomes "2.5M", while anything
            // below 1,000, negatives included, prints rounded with no suffix.
            if (value >= 1e9)
            {
                return string.Format("{0:0.#}G", value / 1e9);
            }
            else if (value >= 1e6)
            {
                return string.Format("{0:0.#}M", value / 1e6);
            }
            else if (value >= 1e3)
            {
                return string.Format("{0:0.#}K", value / 1e3);
            }
            else
            {
                return string.Format("{0:0}", value);
            }
        }
    }
}
