/*
 * Lists discovery activities, with Idle first as the zero default.
 */
namespace Wpf_SelvaVio
{
  public enum DiscoveryActivity
  {
    Idle,
    SearchingDevices,
    CheckingMissingDevices,
    SearchingDuplicatedIp,
    CheckingCompositeDevices,
    SearchingRemoteDevices,
    ActiveDevicesDiscovery
  }
}
