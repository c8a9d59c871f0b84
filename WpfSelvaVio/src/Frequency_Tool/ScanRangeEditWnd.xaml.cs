/*
 * Lets the user pick a scan range and a step, kept within bounds the caller sets before showing
 * the window. The Loaded handler copies the four limits and StepList into the controls.
 * BtnOk_Click checks that start is below stop before it stores the result. The caller reads
 * ChannelMinFreqValue, ChannelMaxFreqValue and Step only after a true dialog result. Those two
 * values stay null when the dialog is cancelled.
 */
using System.Collections.Generic;
using System.Windows;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Asks for a scan range (kHz) within the given limits and a step from StepList. The range
    /// starts as the whole allowed span; OK gives ChannelMinFreqValue, ChannelMaxFreqValue and Step.
    /// </summary>
    public partial class ScanRangeEditWnd : Window
    {
        public decimal ChannelMinFreqMinimum { get; set; }
        public decimal ChannelMinFreqMaximum { get; set; }
        public decimal ChannelMaxFreqMinimum { get; set; }
        public decimal ChannelMaxFreqMaximum { get; set; }
        public decimal? ChannelMinFreqValue { get; private set; }
        public decimal? ChannelMaxFreqValue { get; private set; }
        public List<double> StepList { get; set; }
        public double Step { get; set; }

        public ScanRangeEditWnd()
        {
            InitializeComponent();
            // The limits are set through properties after construction, so they are read on
            // Loaded.
            Loaded += ScanRangeEditWnd_Loaded;
        }

        private void ScanRangeEditWnd_Loaded(object sender, RoutedEventArgs e)
        {
            numMinFreq.Minimum = ChannelMinFreqMinimum;
            numMinFreq.Maximum = ChannelMinFreqMaximum;
            numMinFreq.Value = ChannelMinFreqMinimum;
            numMaxFreq.Minimum = ChannelMaxFreqMinimum;
            numMaxFreq.Maximum = ChannelMaxFreqMaximum;
            numMaxFreq.Value = ChannelMaxFreqMaximum;
            cmbStep.ItemsSource = StepList;
            // This selects an item only when Step equals a list value exactly. Otherwise nothing
            // is selected.
            cmbStep.SelectedItem = Step;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Equal values are rejected too, so start 470000 with stop 470000 shows the warning.
            if (!numMinFreq.Value.HasValue || !numMaxFreq.Value.HasValue || numMinFreq.Value >= numMaxFreq.Value)
            {
                MessageBox.Show(this, "The start must be below the stop", "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ChannelMinFreqValue = numMinFreq.Value;
            ChannelMaxFreqValue = numMaxFreq.Value;
            // With no step selected, Step keeps the value the caller passed in.
            if (cmbStep.SelectedItem != null)
                Step = (double)cmbStep.SelectedItem;
            DialogResult = true;
        }
    }
}
