/*
 * Lists the states a managed device can be in. Undef is the zero value, so a new ManagedDevice
 * reports Undef until its link opens, closes or times out.
 */
using System.Threading;
using System.Windows.Controls;
using Norberio;
using SeldeVo;
using Log.Core;
using ReactiveUI;
using Norberio.Physical;
using Timer = System.Timers.Timer;
using Norberio.Remote;
using DynamicData.Binding;

namespace Wpf_SelvaVio.Data
{
  public enum ManagedDeviceStatus
  {
    Undef,
    Discovered,
    DiscoveredPending,
    DiscoveredChild,
    Busy,
    DiscoveryFailed,
    NotReachable,
    Connected,
    ConnectionLost,
    Remotable,
    NotSupported,
    IpDuplicated,
    BootMode,
    MacError
  }
}
