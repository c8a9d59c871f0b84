/*
 * Device-area view model that uses the shared base behaviour unchanged over its ManagedDevices.
 */
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.Devices.ViewModels
{
    public class DiscoveryAreaViewModel : DevicesAreaViewModelBase
    {
        #region Constructor

        public DiscoveryAreaViewModel(ManagedDevices managedDevices) : base(managedDevices)
        {

        }
        #endregion
    }
}
