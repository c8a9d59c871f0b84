/*
 * Operations the server offers devices: attach, detach, check whether a device is attached, and
 * push a parameter value by channel and name.
 */
namespace Norberio.EmberPlusServer
{
    public interface IEmberPlusDeviceProvider
    {
        bool IsDeviceAttached(IEmberPlusDevice device);
        void UpdateParameter<T>(IEmberPlusDevice device, int channel, string name, T value);
        void AttachDevice(IEmberPlusDevice device);
        void DetachDevice(IEmberPlusDevice device);
    }
}
