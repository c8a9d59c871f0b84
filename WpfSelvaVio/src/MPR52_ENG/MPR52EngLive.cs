/*
 * Shows one MPR52 receiver as a live tile: a stack of title, tuned frequency, group/channel line
 * and an alarm button. The constructor builds the stack and binds the receiver; Initialize reads
 * the receiver's name, tuned frequency and tuned group and channel. Every data change of the
 * channel rereads all three on the UI thread.
 */
using System;
using System.Windows.Controls;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.MPR52_ENG
{
    /// <summary>
    /// Live tile of one MPR52 receiver: its name, tuned frequency, group and channel, and the
    /// alarm button of the row.
    /// </summary>
    public class MPR52EngLive : LiveMonitorCtrl
    {
        /// <summary>
        /// Kept for its SyncGroup, used when formatting group and channel.
        /// </summary>
        private readonly TIProc _proc;
        private readonly TextBlock _lTitle = new TextBlock();
        private readonly Label _lFreq = new Label();
        private readonly Label _lGrCh = new Label();
        private readonly Button _btnAlarm = new Button { Content = "!" };

        public MPR52EngLive(MPR52Eng device, Rx rx, object deviceInterface, int index)
            : base(device, deviceInterface, index)
        {
            _proc = device.MainProcessor as TIProc;
            _ch = rx;
            // Clicking clears Alarm on the owning row; the deviceInterface passed in must be a
            // ConnListCtrl for the cast to succeed.
            _btnAlarm.Click += (s, e) => ((ConnListCtrl)_deviceInterface).Alarm = false;
            // The button starts in the Normal status, forced through by the override flag.
            SetAlarmStatus(_btnAlarm, ViewStatus.Normal, true);
            Content = new StackPanel { Children = { _lTitle, _lFreq, _lGrCh, _btnAlarm } };
        }

        public void SetViewStatus(ViewStatus status, bool ovr = false)
        {
            SetAlarmStatus(_btnAlarm, status, ovr);
        }

        protected override void Initialize()
        {
            var rx = (Rx)_ch;
            _lTitle.Text = rx.Name.Value;
            _lFreq.Content = FormatFreq(rx.TunedFreq.FreqHz);
            _lGrCh.Content = FormatGrCh(rx.TunedChannel.Group, rx.TunedChannel.Channel, _proc.SyncGroup);
        }

        protected override void OnChannelDataChanged(object sender, DataChangedEventArgs e)
        {
            // Changes can come from another thread, so the handler queues itself on the
            // dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnChannelDataChanged(sender, e)));
                return;
            }
            // Any change redraws the whole tile, not only the value that changed.
            Initialize();
        }
    }
}
