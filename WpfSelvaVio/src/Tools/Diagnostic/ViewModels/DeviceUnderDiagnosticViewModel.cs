/*
 * Wraps one managed device for a diagnostic view. Reactive pipelines copy the transport's response
 * timeout and timeout count, the device's lost-connection count and its status into UI-bound
 * properties on the main thread, and they push edits of ResponseTimeout back to the transport. A
 * ping command, offered only for Ethernet connections, runs either a single ping or a repeating
 * loop, and colours each result against the response timeout. Callers first use
 * StartDataAcquisition to mark a measure running; UpdateMeasure then refreshes the statistics
 * until acquisition is stopped.
 */
using Norberio.Common;
using Norberio.Physical;
using Norberio.Physical.Net;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using SeldeVo;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.Tools.Diagnostic.ViewModels
{
    using Log = Norberio.Common.Log;

    public class DeviceUnderDiagnosticViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once, when the type is first used, so the WPF application and this resource
        /// must already exist by then.
        /// </summary>
        private static readonly SolidColorBrush DEFAULT_BRUSH = (SolidColorBrush)System.Windows.Application.Current.FindResource("ForegroundParamBrush");
        private static readonly SolidColorBrush RED_BRUSH = Brushes.Red;
        private static readonly SolidColorBrush ORANGE_BRUSH = Brushes.Orange;

        /// <summary>
        /// Highest ping in milliseconds seen so far. It is reset only when a repeat run starts, so
        /// single pings keep comparing against earlier maxima.
        /// </summary>
        private int _maxPingTime;

        private ObservableAsPropertyHelper<int> _connectionsLost;
		private ObservableAsPropertyHelper<SolidColorBrush> _connectionsLostForeground;
		private ObservableAsPropertyHelper<SolidColorBrush> _timeoutCountForeground;
		private ObservableAsPropertyHelper<bool> _connectionActive;


		public ManagedDevice ManagedDevice { get; }
		
		[Reactive] public bool ItemSelected { get; set; }
		
		[Reactive] public bool IsEnabled { get; set; }

		public bool IsMeasureRunning { get; private set; }

        [Reactive] public int ResponseTimeout { get; set; }

        [Reactive] public StatsViewModel Statistic { get; private set; }

        public int ConnectionsLost { get => _connectionsLost.Value; }

        [Reactive] public int TimeoutCount { get; private set; }                

        /// <summary>
        /// Falls back to DEFAULT_BRUSH because the helper stays null for devices that are not an
        /// IDeviceConnection.
        /// </summary>
        public SolidColorBrush ConnectionsLostForeground { get => _connectionsLostForeground?.Value ?? DEFAULT_BRUSH; }

		public SolidColorBrush TimeoutCountForeground { get => _timeoutCountForeground?.Value ?? DEFAULT_BRUSH; }

        [Reactive] public Color ConnectionLedColor { get; private set; }

        /// <summary>
        /// The helper is created for every device, so no null fallback is needed here.
        /// </summary>
        public bool ConnectionActive { get => _connectionActive.Value; }

        public bool IsPingAvailable { get; private set; } = false;
		
		[Reactive] public string PingResult { get; private set; } = string.Empty;

        [Reactive] public SolidColorBrush PingResultForeground { get; private set; }

        [Reactive] public string PingButtonLabel { get; private set; }

		/// <summary>
		/// Holds a PingMode as an int. It is cast to PingMode for the label and compared with
		/// (int)PingMode values in the command.
		/// </summary>
		[Reactive] public int SelectedPingMode { get; set; } = 0;

		public static IEnumerable<PingMode> PingModes => Enum.GetValues(typeof(PingMode)).Cast<PingMode>();

		[Reactive] public bool IsPingActive { get; private set; }

		[Reactive] public string MaxPingTime { get; private set; }

        public ReactiveCommand<Unit, Unit> PingCommand { get; private set; }

        public DeviceUnderDiagnosticViewModel(ManagedDevice managedDevice)
        {
            IsEnabled = true;
            ManagedDevice = managedDevice ?? throw new ArgumentNullException(nameof(managedDevice));

            WDevice dev = ManagedDevice.Device;
            IDeviceConnection dc = dev as IDeviceConnection;
            if (dc != null)
            {
                // Ping is offered only for the Ethernet logical port. The command returns at
                // once otherwise.
                IsPingAvailable = (dc.ConnectionData.LogicalPort == ConnectionData.LogicPort.Ethernet);

                // Transport to UI: each response timeout change on the transport is copied into
                // ResponseTimeout on the main thread.
                _disposables.Add(dc.WhenAnyValue(x => x.Transport.RespTimeout)
					.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => ResponseTimeout = x, ex => Log.TraceException(ex)));                
                // UI to transport: the throttle writes only the last edit of a 500 ms burst. Zero
                // or negative values are dropped, so they never reach the transport.
                _disposables.Add(this.WhenAnyValue(x => x.ResponseTimeout)
                    .DistinctUntilChanged().Throttle(TimeSpan.FromMilliseconds(500)).Subscribe(x => {
						if (x > 0) dc.Transport.RespTimeout = x;
					}, ex => Log.TraceException(ex)));
                
				_disposables.Add(dc.WhenAnyValue(x => x.Transport.TimeoutCount)
					.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => TimeoutCount = x));
                
                // The count is red as soon as any connection has been lost.
                _connectionsLostForeground = this.WhenAnyValue(x => x.ManagedDevice.ConnectionsLost)
					.Select(x => (x > 0) ? RED_BRUSH : DEFAULT_BRUSH)
					.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ConnectionsLostForeground);
                _disposables.Add(_connectionsLostForeground);
                
                // No ObserveOn is needed here because TimeoutCount is already set on the main
                // thread.
                _timeoutCountForeground = this.WhenAnyValue(x => x.TimeoutCount)
                    .Select(x => (x > 0) ? ORANGE_BRUSH : DEFAULT_BRUSH)
                    .ToProperty(this, x=>x.TimeoutCountForeground);
                _disposables.Add(_timeoutCountForeground);

				// In Repeat mode the label reads STOP while the loop runs and START otherwise.
				// Once mode and any unknown value show "Ping".
				_disposables.Add(this.WhenAnyValue(x => x.SelectedPingMode, x => x.IsPingActive).ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(x => {
						switch ((PingMode)x.Item1)
						{
							case PingMode.Repeat:
								PingButtonLabel = (x.Item2) ? "STOP" : "START";
								break;
							case PingMode.Once:
							default:
								PingButtonLabel = "Ping";
								break;
						}

					}));
				// Statistic exists only for connection devices, which is why StartDataAcquisition
				// checks it for null.
				Statistic = new StatsViewModel(dc.DevConnMgr.CommMgr.ResponseTimesBuffer);
            }
            else
            {
				// Devices without a connection show zeros and have no ping or statistics.
				ResponseTimeout = 0;
				TimeoutCount = 0;
            }

            _connectionsLost = this.WhenAnyValue(x => x.ManagedDevice.ConnectionsLost).Select(x => x)
                .ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x=>x.ConnectionsLost);
            _disposables.Add(_connectionsLost);

            _disposables.Add(this.WhenAnyValue(x => x.ManagedDevice.Status).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                // Green means connected, red means lost, and every other status shows pink.
                Color col = x switch
                {
                    ManagedDeviceStatus.Connected => Colors.Green,
                    ManagedDeviceStatus.ConnectionLost => Colors.Red,
                    _ => Colors.Pink,
                };
                ConnectionLedColor = col;
            }));

            _connectionActive = this.WhenAnyValue(x => x.ManagedDevice.Status).ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x switch
                {
                    ManagedDeviceStatus.Connected => true,
                    ManagedDeviceStatus.ConnectionLost => false,
                    _=> false,
                }).ToProperty(this,x=>x.ConnectionActive);
            this._disposables.Add(_connectionActive);

			// The command body is synchronous; ExecutePing is async void, so it returns before the
			// ping completes.
			PingCommand = ReactiveCommand.Create(() =>
			{
				if (!IsPingAvailable) return;

				if (ManagedDevice.Device is IDeviceConnection dc)
				{
					try
					{
						switch (SelectedPingMode)
						{
							case (int)PingMode.Once:
								IsPingActive = true;
								MaxPingTime = string.Empty;
								ExecutePing(new PingService(1000), dc);
								IsPingActive = false;
								break;

							// A second execution in Repeat mode clears IsPingActive. The loop then
							// ends when it checks the flag after its current one-second delay.
							case (int)PingMode.Repeat:
								if (IsPingActive)
								{
									IsPingActive = false;
								}
								else
								{
									IsPingActive = true;
									ExecuteContinuousPing(new PingService(1000), dc);
								}
								break;
						}
					}
					catch(Exception ex)
					{
						// The message is shown in red and any repeat loop is stopped.
						PingResult = $"Error: {ex.Message}";
						PingResultForeground = RED_BRUSH;
						IsPingActive = false;
					}
				}
			});
        }

        /// <summary>
        /// Every item is disabled and marked running on start, but only the selected item starts
        /// acquisition and resets its statistics. Stop is sent whether or not the item is selected.
        /// </summary>
        internal void StartDataAcquisition(bool start)
        {
            if(Statistic != null)
            {
				if(ManagedDevice.Device is IDeviceConnection dc)
				{
					if (start)
					{
						if (ItemSelected)
						{
							dc.DevConnMgr.CommMgr.StartResponseTimeAcquisition();
							Statistic.Reset();
						}
						IsEnabled = false;
						IsMeasureRunning = true;
					}
					else
					{
						dc.DevConnMgr.CommMgr.StopResponseTimeAcquisition();
						IsEnabled = true;
						IsMeasureRunning = false;
					}
				}
			}
		}

        /// <summary>
        /// Statistic is non-null here, because IsMeasureRunning is set only after
        /// StartDataAcquisition has checked it.
        /// </summary>
        internal void UpdateMeasure()
        {
            if (IsMeasureRunning)
            {
                Statistic.UpdateMeasure();
            }
		}


		private async void ExecutePing(PingService pingService, IDeviceConnection dc)
		{
			PingResult = string.Empty;
			// A null result means the ping got no reply, and it is shown as a timeout.
			long? t = await pingService.PingAsync(dc.ConnectionData.Eth.RemoteIP.ToString());
			SolidColorBrush sb;
			if (t != null)
			{
				PingResult = string.Format("{0} ms", t.Value);
				// The maximum is tracked in both modes, but its text is shown only in Repeat mode.
				if(t.Value > _maxPingTime)
				{
					_maxPingTime = (int)t.Value;
					if (SelectedPingMode == (int)PingMode.Repeat) MaxPingTime = string.Format("Max: {0} ms", _maxPingTime);
				}

				// Colours are set relative to ResponseTimeout. With 200: up to 100 ms gives the
				// default brush, 101–159 gives orange and 160 or more gives red. With a timeout of
				// 0, any non-zero time is red.
				if (t.Value <= ResponseTimeout * 0.5)
				{
					sb = DEFAULT_BRUSH;
				}
				else if (t.Value < ResponseTimeout * 0.8)
				{
					sb = ORANGE_BRUSH;
				}
				else
				{
					sb = RED_BRUSH;
				}

			}
			else
			{
				PingResult = "Timeout";
				sb = RED_BRUSH;
			}
			PingResultForeground = sb;
		}


		/// <summary>
		/// Pings are not awaited, so a new one starts every second even if the previous one has not
		/// yet returned. The flag is checked only between delays.
		/// </summary>
		private async void ExecuteContinuousPing(PingService pingService, IDeviceConnection dc)
		{
			_maxPingTime = 0;
			while (IsPingActive)
			{				
				ExecutePing(pingService, dc);                
				await Task.Delay(1000);
			}
		}
	}
}
