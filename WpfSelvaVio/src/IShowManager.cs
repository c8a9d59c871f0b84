/*
 * Declares the contract for show state: whether a show is loaded, multi-selection on mouse
 * release, and connection data stored per device unique id.
 */
using SeldeVo;
using Norberio.Physical;
using System.Collections.Generic;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio
{
  public interface IShowManager
  {
    bool HandleMultipleSelectedDevicesOnMouseRelease(DragCanvas canvas, List<IChannelInterface> selectedDevices);

    bool IsShowLoaded { get; set; }

    void AddConnectionData(string deviceUniqueId, Norberio.Physical.ConnectionData data);
    /// <summary>
    /// Follows the Try pattern: the return value tells whether data was found.
    /// </summary>
    bool TryGetConnectionData(string deviceUniqueId, out ConnectionData data);
  }
}
