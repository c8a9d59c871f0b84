using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI.Fody.Helpers;

namespace Wpf_SelvaVio.Tools.Diagnostic.ViewModels
{
    /// <summary>
    /// Statistics of the response times (ms) a device's link reports. Samples are gathered as they
    /// arrive; the figures are recomputed on UpdateMeasure and all read 0 until a sample exists.
    /// </summary>
    public class StatsViewModel : ViewModelBase
    {
        private readonly List<double> _samples = new List<double>();

        [Reactive] public double Minimum { get; private set; }
        [Reactive] public double Mean { get; private set; }
        [Reactive] public double Maximum { get; private set; }
        /// <summary>
        /// Population standard deviation of the samples.
        /// </summary>
        [Reactive] public double StandardDeviation { get; private set; }

        public StatsViewModel(IObservable<double> responseTimes)
        {
            _disposables.Add(responseTimes.Subscribe(time =>
            {
                lock (_samples)
                    _samples.Add(time);
            }));
        }

        public void Reset()
        {
            lock (_samples)
                _samples.Clear();
            Minimum = Mean = Maximum = StandardDeviation = 0;
        }

        public void UpdateMeasure()
        {
            double[] samples;
            lock (_samples)
                samples = _samples.ToArray();
            if (samples.Length == 0)
                return;

            double mean = samples.Average();
            Minimum = samples.Min();
            Maximum = samples.Max();
            Mean = mean;
            StandardDeviation = Math.Sqrt(samples.Sum(x => (x - mean) * (x - mean)) / samples.Length);
        }
    }
}
