/*
 * Declares a two-value LED shape choice, and the contract a parent device control uses to add
 * child devices to the live monitor or remove them.
 */
using Wpf_SelvaVio.Devices;
using SeldeVo;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio
{
  namespace UC
  {
    public enum LedShape
    {
      Circle,
      Square
    }
  }

  namespace Devices
  {

    public interface IParentDeviceControl
    {
      void AddChildDeviceToLiveMonitor(ICompositeChildDevice device);
      void RemoveChildrenFromLiveMonitor();
    }
  }
}
