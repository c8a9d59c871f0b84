/*
 * Wraps one TvChannel for the selection list, starting selected and with a RangeFreq built from
 * its label, start and stop frequencies; ToString gives "label: start-stop".
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using Wpf_SelvaVio.Intermodulation.Models;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class TvChViewModel : ViewModelBase
    {
        public TvChannel TvChannel { get; private set; }

        [Reactive]
        public bool IsSelected { get; set; }
        /// <summary>
        /// Plain property: unlike IsSelected it has no [Reactive], so setting it raises no
        /// notification of its own.
        /// </summary>
        public bool IsEnabled { get; set; }
        public RangeFreq Range { get; private set; }

        public TvChViewModel(TvChannel channel)
        {
            this.TvChannel = channel ?? throw new ArgumentNullException(nameof(channel));
            Range = new RangeFreq(TvChannel.Label, TvChannel.StartFrequency, TvChannel.StopFrequency);

            IsSelected = true;
        }

        public override string ToString() => $"{TvChannel.Label}: {Range.StartFreq}-{Range.StopFreq}";
    }
}
