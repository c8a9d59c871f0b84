/*
 * Defines event arguments that carry a device's unique id, optionally with whether its connection
 * was lost. It also defines a per-device record that pairs a device with its local and remote
 * manager addresses and a 20-second inactivity timer. When the timer elapses it stops itself and
 * passes the device's unique id to the timeout callback given at construction. Callers must
 * restart it whenever data arrives to keep the device from timing out.
 */
using System;
using System.Timers;
using SeldeVo;

namespace Norberio.RemoteControl
{
    public class RemoteDeviceEventArgs : EventArgs
    {
        public string DeviceUniqueId { get; private set; }

        public RemoteDeviceEventArgs(string deviceUniqueId)
        {
            this.DeviceUniqueId = deviceUniqueId;
        }
    }

    public class RemoteDeviceDisconnectedEventArgs : RemoteDeviceEventArgs
    {
        public bool ConnectionLost { get; private set; }

        public RemoteDeviceDisconnectedEventArgs(string deviceUniqueId, bool connectionLost) : base(deviceUniqueId)
        {
            this.ConnectionLost = connectionLost;
        }
    }

    internal class RemoteDevice 
    {
        /// <summary>
        /// Shared by every instance. Each constructor pre-increments it, so the first record gets
        /// ID 1 and the second gets ID 2.
        /// </summary>
        static int _id = 0;
        public int ID { get; private set; }

        internal readonly Timer Timer;
        internal string LocalSlaveManagerIp { get; private set; }
        internal string RemoteMasterManagerIp { get; private set; }
        internal WDevice Device { get; private set; }

        private Action<string> _timeoutAction;

        public RemoteDevice(WDevice device, string localSlaveManagerIp, string remoteMasterManagerIp, Action<string> timeoutAction)
        {
            this.Device = device;
            this.LocalSlaveManagerIp = localSlaveManagerIp;
            this.RemoteMasterManagerIp = remoteMasterManagerIp;
            this._timeoutAction = timeoutAction;

            this.Timer = new Timer() { Interval = 20000 };
            // The handler stops the timer before invoking the callback, so a timeout fires once
            // per start rather than every 20000 ms.
            this.Timer.Elapsed += (object s, ElapsedEventArgs e) =>
                                                {
                                                    this.Timer.Stop();
                                                    _timeoutAction.Invoke(this.Device.UniqueId);
                                                };

            ID = ++_id;
        }

        /// <summary>
        /// Stopping before starting resets the countdown to the full interval. If the timer was
        /// never started, this starts it.
        /// </summary>
        public void RestartCommunicationTimer()
        {
            this.Timer.Stop();
            this.Timer.Start();
        }

        public void StopCommunicationTimer()
        {
            this.Timer.Stop();
        }
    }
}
