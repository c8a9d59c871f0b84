/*
 * Forwards the data of one device's messages to a remote server channel and switches permanently
 * into a faulted state on the first send error. After that, every Send returns without doing
 * anything. The CommunicationFaulted delegate is invoked when the fault occurs, so the owner can
 * tear down the device link.
 */
using Log.Core;
using System;
using System.ServiceModel;
using Norberio.Physical;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.Transport;

namespace Norberio.RemoteControl
{
    public class RemoteSender : ISender
    {
        /// <summary>
        /// A public delegate field rather than an event. It is invoked right after _isFaulted is
        /// set, so sends that start after that point do not invoke it again.
        /// </summary>
        public EventHandler CommunicationFaulted;

        private IRemoteServer _remoteServer = null;
        private string _clientIp;
        private bool _isFaulted = false;

        public string DeviceUniqueId { get; private set; }

        public ConnectionData.TransportProtocol TransportProtocol { get; private set; }
        public ConnectionData.ApplicationProtocol AppProtocol { get; set; }

        public RemoteSender(IRemoteServer remoteServer, string deviceUniqueId, string clientIp)
        {
            this._remoteServer = remoteServer;
            this.DeviceUniqueId = deviceUniqueId;
            // TransportProtocol has only a private setter and is assigned only here, so it stays
            // None for the life of the instance.
            this.TransportProtocol = ConnectionData.TransportProtocol.None;
            this._clientIp = clientIp;
        }

        public void Send(Msg msg, TxPriorityLevel priority)
        {
            if (_isFaulted)
                return;

            if (_remoteServer != null)
            {
                try
                {
                    // If the server object is not a WCF communication object, commObj is null.
                    // Both state checks are then skipped and the command is sent directly.
                    ICommunicationObject commObj = _remoteServer as ICommunicationObject;
                    // A Faulted channel faults the sender; any other channel that is not Opened drops
                    // the message silently without faulting the sender, so it can still recover.
                    if (commObj != null && commObj.State == CommunicationState.Faulted)
                        throw new CommunicationObjectFaultedException("The remote channel is faulted.");
                    if (commObj != null && commObj.State != CommunicationState.Opened)
                        return;

                    // Only msg.Data is forwarded, together with the device id and the priority.
                    // Any other content of the message is not sent.
                    _remoteServer.SendCommand(DeviceUniqueId, msg.Data, priority);
                }
                catch (Exception ex)
                {
                    Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomains.ID.App, LogEvents.Remote.MASTER_MGR,
                                    ex,
                                    "An error occurred sending data of device {UniqueId:l} to remote slave SelvaVio {clientIp:l}.\nConnection will be closed",
                                    DeviceUniqueId, _clientIp);

                    // Nothing resets this flag, so once it is set the instance stays unusable and
                    // a new sender has to be created.
                    _isFaulted = true;
                    CommunicationFaulted?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
