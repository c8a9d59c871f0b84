/*
 * Wraps one channel-memory Channel as a combo item whose Value is the channel index. Two
 * subscriptions follow the channel on the main-thread scheduler and add their disposables to
 * _disposables. The first turns hidden and locked into the status brush and selectability. The
 * second turns Freq into a numeric MHz value and the item text.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;
using Norberio.Common;
using static SeldeVo.ChMem;

namespace Wpf_SelvaVio.Plugin.ViewModels
{
    public class ChMemChannelViewModel : ChMemGroupChannelViewModelBase
    {
        #region Properties

        public Channel Channel
        {
            get;
            private set;
        }

        [Reactive]
        public double Frequency { get; private set; }

        #endregion

        #region Constructors

        public ChMemChannelViewModel(Channel channel)
        {
            Channel = channel; 
            Value = channel.Index;

            // WhenAnyValue also emits the current values, so the status is set shortly after
            // construction.
            _disposables.Add(
                this.WhenAnyValue(x => x.Channel.IsHidden, x => x.Channel.IsLocked)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        UpdateStatus(x.Item1, x.Item2);
                    }));

            _disposables.Add(
                this.WhenAnyValue(x => x.Channel.Freq)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        // Freq is in Hz and is converted to MHz with three decimals. Text uses the
                        // same precision plus the unit suffix.
                        Frequency = DataConverter.FreqHzToMHz(x, 3);
                        Text = Formatter.FreqMHz(x, suffix: true, precision: 3);
                    }));
        }
        #endregion
    }
}
