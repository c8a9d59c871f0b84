using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Axes;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using SeldeVo;

namespace Wpf_SelvaVio.Frequency_Tool.ViewModels
{
    public class SweepTimeItem
    {
        /// <summary>
        /// Gets sweep time in micro seconds.
        /// </summary>
        public int Value { get; }
        /// <summary>
        /// Gets sweep time in human readable format.
        /// </summary>
        public string Text { get; }

        public SweepTimeItem(int value)
        {
            Value = value;
            // No unit scaling is applied: 500 gives "500 us" and 2000 gives "2000 us".
            Text = $"{value} us";
        }
    }

    /// <summary>
    /// Immutable: Text is fixed at construction from the step number.
    /// </summary>
    public class AttenuationItem
    {
        /// <summary>
        /// Gets attenuation step: 0, 1, 2 for 0, -10, -20 dB.
        /// </summary>
        public int Value { get; }
        /// <summary>
        /// Gets attenuation in human readable format.
        /// </summary>
        public string Text { get; }

        public AttenuationItem(int value)
        {
            Value = value;
            // Only steps 0, 1 and 2 get a label. Any other value is still kept in Value but shows
            // an empty Text.
            switch (value)
            {
                case 0: Text = "0 dB"; break;
                case 1: Text = "-10 dB"; break;
                case 2: Text = "-20 dB"; break;
                default: Text = ""; break;
            }
        }
    }
}
