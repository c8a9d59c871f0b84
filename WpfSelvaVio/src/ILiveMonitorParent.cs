/*
 * Two contracts: one for attaching and detaching composite child devices in a live monitor, and
 * one for a power-range reset.
 */
using SeldeVo;

namespace Wpf_SelvaVio
{
  public interface ILiveMonitorDeviceParent
  {
    void AddChildDevice(ICompositeChildDevice compositeChildDevice);
    void DetachChildDevice(ICompositeChildDevice compositeChildDevice);
    void DetachChildrenDevices();
  }

  public interface ILiveMonitorResetPowerRange
  {
    void ResetPowerRange();
  }
}
