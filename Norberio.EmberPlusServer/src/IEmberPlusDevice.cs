/*
 * Contract a device implements so the server can host it: the server subscribes to
 * EmberPlusDetachRequired to detach it, builds its tree through ExecuteAttachToProvider, and
 * forwards remote writes through UpdateOnDevice.
 */
using System;
using EmberPlusProviderClassLib;

namespace Norberio.EmberPlusServer
{
    public interface IEmberPlusDevice
    {
        event EventHandler EmberPlusDetachRequired;

        bool AttchRequired { get; set; }
        void AttachToProvider();
        void DetachFromProvider();
        IEmberPlusDeviceProvider EmberPlusDeviceProvider { get; }

        DeviceSubscriptionData ExecuteAttachToProvider(EmberPlusProvider provider, int id, Func<string, int, string, int, string> funcCreateIdentifier);
        void UpdateParameter<T>(int channel, string name, T value);
        void UpdateOnDevice<T>(int channel, string name, T value);
    }
}
