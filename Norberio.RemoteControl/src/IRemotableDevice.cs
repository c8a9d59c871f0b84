using System.Net;
using static Norberio.Physical.CommMgr;
using Norberio.Transport;

namespace Norberio.RemoteControl
{
    public interface IRemotableDevice
    {
        // allowed mode from master (server) manager
        MasterControlAllowedMode MasterControlMode { get; set; }

        // current access mode to a device from a slave (client) manager
        SlaveControlMode SlaveControlMode { get; set; }

        // if device is controlled by at least one slave manager
        bool RemoteControlled { get; set; }

        // if this device is actualy controlled by a slave manager
        bool ControlledBySlaveManager { get; }


        // send data received from local device
        void RemoteDataRecevied(byte[] data);

        // inform device that a slave manager has connected
        void RemoteConnectionOpened(Sender sender);

        // inform device that a slave manager has disconnected
        void RemoteConnectionClosed();

        // send a command from a slave manager
        void SendCommand(byte[] data, TxPriorityLevel priority);

        // slave manager uses this method to define its master
        IPAddress MasterManagerIp { get; set; }

        // inform the device that our password has changed
        string SlaveInputPassword { get; set; }
    }
}
