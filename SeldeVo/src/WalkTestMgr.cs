using System;

namespace SeldeVo
{
    /// <summary>
    /// Collects the walk test samples of one receiver channel while a walk test runs and hands
    /// each one to the SampleDataReceived subscribers.
    /// </summary>
    public class WalkTestMgr
    {
        private readonly IWalkTestDevice _device;
        private readonly IWalkTestChannel _channel;
        private readonly object _lock = new object();
        private WalkTestDataItem _lastData = new WalkTestDataItem();

        public event EventHandler<SampleDataReceivedArgument> SampleDataReceived;

        public bool IsLinkQualitySupported { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Detector in use on the receiver; the channel updates it whenever the device reports it.
        /// </summary>
        public RssiDetector.Detector RssiDetector { get; set; }

        public WalkTestMgr(bool isLinkQualitySupported, IWalkTestDevice device = null, IWalkTestChannel channel = null)
        {
            IsLinkQualitySupported = isLinkQualitySupported;
            _device = device;
            _channel = channel;
        }

        public void Start(RssiDetector.Detector detector)
        {
            RssiDetector = detector;
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Keeps the sample as the latest one and raises SampleDataReceived.
        /// </summary>
        public void AddData(WalkTestDataItem item)
        {
            lock (_lock)
            {
                _lastData = item;
            }
            SampleDataReceived?.Invoke(this, new SampleDataReceivedArgument(_device, _channel) { Data = item });
        }

        /// <summary>
        /// The latest sample, or an empty one before the first sample arrives.
        /// </summary>
        public WalkTestDataItem GetData()
        {
            lock (_lock)
            {
                return _lastData;
            }
        }
    }
}
