using System.Collections.Concurrent;
using System.Collections.Generic;
using Norberio.Physical;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// State of the current show: whether one is loaded and the connection data of its devices,
    /// by device unique id.
    /// </summary>
    public class ShowManager : IShowManager
    {
        private readonly ConcurrentDictionary<string, ConnectionData> _connections = new ConcurrentDictionary<string, ConnectionData>();

        public bool IsShowLoaded { get; set; }

        public void AddConnectionData(string deviceUniqueId, ConnectionData data)
        {
            _connections[deviceUniqueId] = data;
        }

        public bool TryGetConnectionData(string deviceUniqueId, out ConnectionData data)
        {
            return _connections.TryGetValue(deviceUniqueId, out data);
        }

        /// <summary>
        /// A release over the canvas with several channels selected ends their selection and
        /// redraws them; with one or none there is nothing to handle (false).
        /// </summary>
        public bool HandleMultipleSelectedDevicesOnMouseRelease(DragCanvas canvas, List<IChannelInterface> selectedDevices)
        {
            if (selectedDevices == null || selectedDevices.Count < 2)
                return false;
            foreach (IChannelInterface channel in selectedDevices)
            {
                channel.Clicked = false;
                channel.Refresh(canvas.SrcBmp);
            }
            return true;
        }
    }
}
