/*
 * Lists the states of a remote service flow: run state, login state, StaOperation and each target
 * device's status. Each enum's first member is its zero default.
 */
using SeldeVo;
using Norberio.Remote;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
  public enum RemoteServiceRunState
  {
    Idle,
    GetCustomer,
    GetServiceRequest
  }

  public enum RemoteLoginState
  {
    None,
    RequiringLogin,
    RequiringValidation,
    Logged,
    Failed
  }

  public enum StaOperation
  {
    None,
    Activate,
    Deactivate
  }

  public enum TargetDeviceStatus
  {
    Offline,
    FwNotValid,
    OperationNotRequired,
    Ready,
    Running,
    Success,
    Error,
    GetDeviceToken,
    GetActivationCode
  }
}
