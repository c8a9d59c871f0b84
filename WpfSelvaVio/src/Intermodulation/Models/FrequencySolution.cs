/*
 * Holds one frequency with a name, lock flag and group index, and keeps NoiseLevel in step with
 * Frequency by querying the registered scan noise service whenever Frequency changes.
 */
using ReactiveUI;
using Splat;
using System;

namespace Wpf_SelvaVio.Intermodulation.Models
{
    using ViewModels;

    public class FrequencySolution : ViewModelBase
    {
        [ReactiveUI.Fody.Helpers.Reactive] public int Frequency { get; set; }
        [ReactiveUI.Fody.Helpers.Reactive] public double? NoiseLevel { get; private set; }
        [ReactiveUI.Fody.Helpers.Reactive] public string Name { get; set; }
        [ReactiveUI.Fody.Helpers.Reactive] public bool IsLocked { get; set; }
        public int GroupIndex { get; set; } = -1;

        public FrequencySolution(int frequency, int groupIndex = -1)
        {
            Frequency = frequency;
            GroupIndex = groupIndex;

            // WhenAnyValue emits the current value at once, so NoiseLevel is filled during
            // construction and again after every later Frequency change.
            this.WhenAnyValue(x => x.Frequency)
                .Subscribe(x => UpdateNoiseLevel((double)x));
        }

        public void ChangeFrequency(int frequency)
        {
            // Zero or negative input falls back to 170 MHz converted to Hz; setting Frequency then
            // triggers the noise refresh.
            Frequency = frequency > 0 ? frequency : DataConverter.FreqMHzToHz(170);
        }

        internal void UpdateNoiseLevel()
        {
            UpdateNoiseLevel(Frequency);
        }

        void UpdateNoiseLevel(double frequency)
        {
            var tmp = Locator.Current.GetService<INoiseLevelOnScanGetter>()
                             .GetNoiseLevelOnFrequency(DataConverter.FreqHzToMHz(frequency, 3));

            NoiseLevel = tmp;
        }
    }
}
