/*
 * Declares how a grid view adds, removes and checks attached ManagedDevice entries.
 */
using System.Windows.Controls;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio
{
  namespace Devices
  {
    public interface IGridDevice
    {
      void AddDevice(ManagedDevice device);
      void RemoveDevice(ManagedDevice device);
      bool IsAttachedToView(ManagedDevice device);
    }
  }
}
