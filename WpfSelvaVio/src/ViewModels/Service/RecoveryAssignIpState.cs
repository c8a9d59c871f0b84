/*
 * Lists steps and end states of a recovery IP assignment, with Idle as the default.
 */
using System.Reactive;
using ReactiveUI;
using Brarolio.Core;

namespace Wpf_SelvaVio.ViewModels.Service
{
  public enum RecoveryAssignIpState
  {
    Idle,
    Connected,
    Login,
    SetIp,
    Reboot,
    Success,
    Error
  }
}
