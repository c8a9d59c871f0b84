using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// Up-down whose step depends on the range the value is in: each entry of RangeSteps is one of
    /// the control's Ranges (e.g. 5..60 by 5, then 70..120 by 10).
    /// </summary>
    public class AdvancedNumericUpDown : UnMeasUpDown
    {
        public ObservableCollection<NumericUpDownRangeStep> RangeSteps { get; } = new ObservableCollection<NumericUpDownRangeStep>();

        /// <summary>
        /// Composite format of the value as text, e.g. "{}{0} Hz".
        /// </summary>
        public string StringFormat { get; set; } = "{0}";

        public AdvancedNumericUpDown()
        {
            RangeSteps.CollectionChanged += OnRangeStepsChanged;
        }

        private void OnRangeStepsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Ranges.Clear();
            foreach (NumericUpDownRangeStep range in RangeSteps)
                Ranges.Add(new NumRange() { Minimum = range.Min, Maximum = range.Max, Step = range.Step, Divisor = Divisor, NumDec = range.DecimalPlaces > 0 ? (uint)range.DecimalPlaces : NumDec });
        }

        /// <summary>
        /// Hides the up/down buttons (the inverse of ShowButtons).
        /// </summary>
        public bool HideUpDownButtons
        {
            get { return !ShowButtons; }
            set { ShowButtons = !value; }
        }
    }

    /// <summary>
    /// One range of an AdvancedNumericUpDown: values from Min to Max by Step.
    /// </summary>
    public class NumericUpDownRangeStep
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Step { get; set; }
        public int DecimalPlaces { get; set; }
    }
}
