/*
 * Shows the live tile of one MCR54 receiver as a stack of a title, frequency and group/channel
 * labels and an alarm button. Initialize reads every label from the receiver held in _ch. It runs
 * again on each channel data change, posted to the UI thread, so the whole tile is redrawn each
 * time.
 */
using System;
using System.Windows.Controls;
using SeldeVo.MCR54;
using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.MCR54.View
{
    /// <summary>
    /// Live tile of one MCR54 receiver: its name, tuned frequency (OFF when powered off), group and
    /// channel, and the alarm button of the row.
    /// </summary>
    public class MCR54Live : LiveMonitorCtrl
    {
        private readonly Proc _proc;
        private readonly TextBlock _lTitle = new TextBlock();
        private readonly Label _lFreq = new Label();
        private readonly Label _lGrCh = new Label();
        private readonly Button _btnAlarm = new Button { Content = "!" };

        public MCR54Live(SeldeVo.MCR54.MCR54 device, Receiver rx, object deviceInterface, int index)
            : base(device, deviceInterface, index)
        {
            _proc = device.MainProcessor as Proc;
            _ch = rx;
            // The click clears the row's alarm through the ConnListCtrl passed in as
            // deviceInterface.
            _btnAlarm.Click += (s, e) => ((ConnListCtrl)_deviceInterface).Alarm = false;
            // The button starts in the Normal view status, with the override on.
            SetAlarmStatus(_btnAlarm, ViewStatus.Normal, true);
            Content = new StackPanel { Children = { _lTitle, _lFreq, _lGrCh, _btnAlarm } };
        }

        public void SetViewStatus(ViewStatus status, bool ovr = false)
        {
            SetAlarmStatus(_btnAlarm, status, ovr);
        }

        protected override void Initialize()
        {
            try
            {
                var rx = (Receiver)_ch;
                _lTitle.Text = rx.Name.Value;
                // A receiver that is powered off shows OFF instead of its frequency.
                _lFreq.Content = rx.IsPowered ? FormatFreq(rx.TunedFreq.FreqHz) : "OFF";
                // The unit-wide sync group from the processor is shown together with the
                // receiver's group and channel.
                _lGrCh.Content = FormatGrCh(rx.TunedChannel.Group, rx.TunedChannel.Channel, _proc.SyncGroup);
            }
            catch (Exception ex)
            {
                // The power parameter is there only once the unit's data list is known.
                Log.WriteStringToLog(ex, "Initialize");
            }
        }

        protected override void OnChannelDataChanged(object sender, DataChangedEventArgs e)
        {
            // Events can arrive off the UI thread; the call is posted to the dispatcher and this
            // call returns, so the labels are set only on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnChannelDataChanged(sender, e)));
                return;
            }
            // No command is filtered out: any change to the channel rebuilds every label.
            Initialize();
        }
    }
}
