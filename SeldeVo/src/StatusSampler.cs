using System;
using System.Timers;

namespace SeldeVo
{
    /// <summary>
    /// Polls a device status where the device sends no autostatus itself: while started, the read
    /// action given at construction runs once every period.
    /// </summary>
    public class StatusSampler
    {
        private readonly Timer _timer;

        public StatusSampler(Action readStatus)
        {
            _timer = new Timer { AutoReset = true };
            _timer.Elapsed += (s, e) => readStatus();
        }

        public void Start(int ms)
        {
            _timer.Interval = ms;
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }
    }
}
