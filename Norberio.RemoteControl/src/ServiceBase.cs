/*
 * Holds shared WCF net.tcp settings: a default port, an address template that takes host and port,
 * and a factory for an unsecured binding.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Norberio.RemoteControl
{
    public abstract class ServiceBase
    {
        protected const int SERVER_PORT = 32789;
        protected const string CONNECTION_URI = "net.tcp://{0}:{1}/www.vendor.example/manager.remote";

        /// <summary>
        /// The TCP port of the remote service, SERVER_PORT unless set.
        /// </summary>
        public int Port { get; set; } = SERVER_PORT;

        /// <summary>
        /// Caps messages and buffers at 16384 bytes. Sends time out after 5 seconds, open and close
        /// after 10 seconds, and the caller sets the receive timeout.
        /// </summary>
        protected Binding GetBinding(TimeSpan receiveTimeout)
        {
            return new NetTcpBinding(SecurityMode.None) {MaxReceivedMessageSize = 1024 * 16, MaxBufferSize = 1024 * 16, SendTimeout = new TimeSpan(0, 0, 5), ReceiveTimeout = receiveTimeout, OpenTimeout = new TimeSpan(0, 0, 10), CloseTimeout = new TimeSpan(0, 0, 10)};
        }
    }
}
