/*
 * Connects to a remote device over TCP or UDP and turns received bytes into messages for the
 * CommMgr base. Open takes a lock and closes any previous connection. It then creates and binds
 * the TX socket, plus a separate bound RX socket for UDP in broadcast mode. It connects with a
 * one-second wait, arms an asynchronous receive and calls base.Open. Receive callbacks re-arm
 * themselves with the same StateObject until _closing is set or the socket fails, and each chunk
 * is traced and raised through OnRxMsg. Send updates the base before writing to the TX socket, and
 * Close shuts down and disposes both sockets under the _closing guard.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ProtocolType = System.Net.Sockets.ProtocolType;
using System.Net.NetworkInformation;
using System.Threading;

using Norberio.Common;
using Norberio.Protocol;
using Log.Core;

namespace Norberio.Physical
{
	public class EthCommMgr : CommMgr
	{

		/// <summary>
		/// One instance is created each time a receive loop is started and comes back through
		/// IAsyncResult.AsyncState. The same buffer is handed to every re-armed receive of that
		/// loop, so a single read yields at most BUFFER_SIZE bytes.
		/// </summary>
		private class StateObject
		{
			public Socket workSocket = null;
			public const int BUFFER_SIZE = 2048;
			public byte[] buffer = new byte[BUFFER_SIZE];
		}

		/// <summary>
		/// Milliseconds EthOpen waits for _locker before giving up and returning false.
		/// </summary>
		private const int LOCK_TIMEOUT          = 200;
		/// <summary>
		/// Milliseconds a blocking send on the TX socket may take before it throws, which Send
		/// reports as a TX error.
		/// </summary>
		private const int SOCKET_SEND_TIMEOUT   = 200;

		/// <summary>
		/// Used for both sending and receiving over TCP, only for sending over UDP in broadcast
		/// mode, and for both directions over UDP in no-broadcast mode. IsOpen reads its Connected
		/// state.
		/// </summary>
		private Socket _socketTx;
		/// <summary>
		/// Created only for UDP when _udpNoBroadcast is false. It is bound to the same local
		/// endpoint as the TX socket, which ReuseAddress on both sockets permits.
		/// </summary>
		private Socket _socketRxUdp;
		private IPEndPoint _localEP;
		/// <summary>
		/// Set to RemoteIP:IpRemotePort on UDP open. In broadcast mode,
		/// BeginReceiveFrom/EndReceiveFrom overwrite it with the sender of each datagram. In
		/// no-broadcast mode it keeps the configured remote.
		/// </summary>
		private EndPoint _remoteEP;
		/// <summary>
		/// When true, UDP uses one socket for both directions and broadcast is never enabled.
		/// </summary>
		private bool _udpNoBroadcast;
		/// <summary>
		/// True while Close runs: a nested Close returns at once, and receive callbacks stop
		/// without re-arming.
		/// </summary>
		private bool _closing;
		private bool _isConnecting;

		public enum IpProtocol { Tcp, Udp }

		#region Properties

		// /// <summary>
		// /// Get/Set remote IP used for opening/creating UDP and TCP sockets
		// /// </summary>
		public IPAddress RemoteIP       { get; set; }
		public IPAddress LocalIP        { get; set; }

		// /// <summary>
		// /// Get/Set remote port used for opening/creating UDP and TCP sockets
		// /// </summary>
		public int IpRemotePort { get; set; }

		// /// <summary>
		// /// Get/Set local port used for binding sockets for UDP use
		// /// </summary>
		public int IpLocalPort  { get; set; }

		// /// <summary>
		// /// The IP protocol
		// /// </summary>
		public IpProtocol IpProt { get; set; }

		#endregion   //-- properties

		private object _locker = new object();

		/// <summary>
		/// Only stores settings; no socket exists until Open. IpLocalPort is not set here, so it
		/// stays 0 unless assigned before Open, and the bind then takes any free local port.
		/// </summary>
		public EthCommMgr(IPAddress remoteIP, IPAddress localIP, int ipPort, IpProtocol ipProtocol, bool udpNoBroadcast = false)
		{
			LogicPort           = ConnectionData.LogicPort.Ethernet;
			PhysicalPort        = ConnectionData.PhyPort.Ethernet;
			RemoteIP            = remoteIP;
			IpRemotePort        = ipPort;
			IpProt              = ipProtocol;
			LocalIP             = localIP;
			_udpNoBroadcast     = udpNoBroadcast;
		}

		/// <summary>
		/// Every open path runs under _locker with a bounded wait. The result is true only when the
		/// connect succeeded, the receive was armed, no earlier step set fail and base.Open
		/// returned true.
		/// </summary>
		private bool EthOpen(int tries)
		{
      bool lockWasTaken = false;
      // TryEnter rather than lock: a second Open arriving while one is in progress fails after
      // LOCK_TIMEOUT instead of queuing behind it.
      Monitor.TryEnter(_locker, LOCK_TIMEOUT, ref lockWasTaken);
      if (!lockWasTaken)
      {
        Common.Log.Trace(Name + ": EthOpen - lock not taken, return false");
        return false;
      }

      bool result = false;

			bool fail = false;

			// Reopening an open manager first tears the existing connection down, including its
			// receive loop.
			if (IsOpen)
				Close();

			if (tries >= 3)
			{
				return false;
			}

			// Close pending socket connection (ie. internal error or restart of connection)
			if (_socketTx != null)
			{
				try
				{
					LogWrapper.LogMessage(
						Serilog.Events.LogEventLevel.Debug,
						LogDomains.ID.Communication,
						LogEvents.Communication.OPEN,
						"{RemoteIP:l}:{IpRemotePort}: close pending socked before opening.",
						RemoteIP, IpRemotePort
						);
          _socketTx.Close(1);
          _socketTx.Dispose();
				}
				catch (Exception e)
				{
					Common.Log.TraceException(e, Name + " - EthCommMgr::EthOpen() - Error closing pending socket");
				}
				finally
				{
					// Clearing the field here means the block below always builds a fresh socket.
					_socketTx = null;
				}
			}	// pending socket

			if (_socketTx == null)
			{
				string protName = IpProt == IpProtocol.Tcp ? "TCP" : "UDP";
				// Name becomes the protocol, remote IP and port, as "TCP: ip:port"; log and error
				// messages use it.
				Name = protName + ": " + RemoteIP.ToString() + ":" + IpRemotePort.ToString();

        if(!this._udpNoBroadcast) {
					_localEP = new IPEndPoint(LocalIP, IpLocalPort);
				} else {
          _localEP = new IPEndPoint(LocalIP, IpLocalPort);
				}

				if (IpProt == IpProtocol.Tcp)
				{
					_socketTx			  = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
				  _socketTx.SendTimeout = SOCKET_SEND_TIMEOUT;
					// ReuseAddress lets the bind below take a local port still held by a recently
					// closed socket.
					_socketTx.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				}
				else
				{
					// UDP traffic is traced in character mode; TCP keeps whatever mode the base
					// set.
					_traceMode = TraceMode.Char;
					// create Rx for UDP
					if(!this._udpNoBroadcast) {
					_socketRxUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					_socketRxUdp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
					try
						{
							// A bind failure is only logged. The connect below is still tried, but
							// fail keeps base.Open from running, so EthOpen returns false.
							_socketRxUdp.Bind(_localEP);
						}
						catch(Exception e)
						{
							LogWrapper.LogMessage(
								Serilog.Events.LogEventLevel.Error,
								LogDomains.ID.Communication,
								LogEvents.Communication.OPEN,
								e,
								"{RemoteIP:l}:{IpRemotePort}: UDP RX socket binding error.",
								RemoteIP, IpRemotePort
								);
						
							fail = true;
						}
          }
					_socketTx			  = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				  _socketTx.SendTimeout = SOCKET_SEND_TIMEOUT;
					_socketTx.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

          if (!this._udpNoBroadcast) {
					    // Broadcast is enabled so that RemoteIP may be a broadcast address.
					    _socketTx.EnableBroadcast = true;
          }
          _remoteEP = new IPEndPoint(RemoteIP, IpRemotePort);
				}	// UDP

				try
				{
					// TX bind failures follow the same rule as the RX bind: the connect is still
					// tried, and the result stays false.
					_socketTx.Bind(_localEP);
				}
				catch(Exception e)
				{
          LogWrapper.LogMessage(
            Serilog.Events.LogEventLevel.Error,
            LogDomains.ID.Communication,
            LogEvents.Communication.OPEN,
            e,
            "{RemoteIP:l}:{IpRemotePort}: TX socket binding error.",
            RemoteIP, IpRemotePort
            );
          fail = true;
				}
			}	// socket tx == null

			try
			{
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Verbose,
					LogDomains.ID.Communication,
					LogEvents.Communication.OPEN,
					"{RemoteIP:l}:{IpRemotePort}: connecting.",
					RemoteIP, IpRemotePort
					);

				// For UDP, connect only fixes the default remote so that Send can write without an
				// endpoint. For TCP it performs the handshake, bounded by the 1000 ms wait on the
				// next line; success is false only when that wait times out.
				IAsyncResult connectResult = _socketTx.BeginConnect(RemoteIP, IpRemotePort, null, null);
				bool success = connectResult.AsyncWaitHandle.WaitOne(1000, true);
				
				if(success)
				{
					if (IpProt == IpProtocol.Tcp)
					{
						// The wait handle is also signalled when a TCP connect fails, so Connected
						// decides whether the link is up.
						if(_socketTx.Connected)
						{
							LogWrapper.LogMessage(
								Serilog.Events.LogEventLevel.Verbose,
								LogDomains.ID.Communication,
								LogEvents.Communication.OPEN,
								"{RemoteIP:l}:{IpRemotePort}: connected.",
								RemoteIP, IpRemotePort
								);
							ReceiveTcpIp(_socketTx);
						}
						else
						{
							fail = true;
						}
					}
					else
					{
            // Broadcast mode listens on the RX socket with ReceiveFrom, so replies from any sender
            // are seen. No-broadcast mode listens on the connected TX socket, which only accepts
            // datagrams from the remote endpoint.
            if (!this._udpNoBroadcast) {
							ReceiveUdp(_socketRxUdp);
						} else {
							ReceiveUdp(_socketTx);
            }
					}

					if (!fail)
					{
						try
						{
							// This is the only place result can become true.
							result = base.Open();
						}
						catch(Exception ei)
						{
							LogWrapper.LogMessage(
								Serilog.Events.LogEventLevel.Error,
								LogDomains.ID.Communication,
								LogEvents.Communication.OPEN,
								ei,
								"{RemoteIP:l}:{IpRemotePort}: on opened handling error.",
								RemoteIP, IpRemotePort
								);
							fail = true;
						}
					}
				}
				else
				{
					LogWrapper.LogMessage(
						Serilog.Events.LogEventLevel.Warning,
						LogDomains.ID.Communication,
						LogEvents.Communication.OPEN,
						"{RemoteIP:l}:{IpRemotePort}: socket opening failed.",
						RemoteIP, IpRemotePort
						);
					// A connect timeout closes everything, then sends one ping with a 100 ms
					// timeout. The ping only adds its status to the log and never changes the
					// result.
					Close();
					fail = true;
				
					try
					{
						LogWrapper.LogMessage(
							Serilog.Events.LogEventLevel.Verbose,
							LogDomains.ID.Communication,
							LogEvents.Communication.PING,
							"Pinging {RemoteIP:l}.",
							RemoteIP
							);
						Ping pingSender = new Ping();
						PingReply reply = pingSender.Send(RemoteIP, 100);

						LogWrapper.LogMessage(
							Serilog.Events.LogEventLevel.Debug,
							LogDomains.ID.Communication,
							LogEvents.Communication.PING,
							"Ping {RemoteIP:l}. Result: {Status}.",
							RemoteIP, reply.Status
							);
					}
					catch (Exception)
					{
						LogWrapper.LogMessage(
							Serilog.Events.LogEventLevel.Error,
							LogDomains.ID.Communication,
							LogEvents.Communication.PING,
							"Error pinging {RemoteIP:l} address.",
							RemoteIP
							);
					}
				}
			}
			catch(SocketException e)
			{
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.OPEN,
					e,
					"Error opening connection to {RemoteIP:l}:{IpRemotePort}.",
					RemoteIP, IpRemotePort
					);
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.OPEN,
					e,
					"Error opening connection to {RemoteIP:l}:{IpRemotePort}. SocketException = {Message:l}, Stack={Stack:l}, code={Code:X8}",
					RemoteIP, IpRemotePort, e.Message, e.StackTrace, e.ErrorCode
					);
        fail = true;
			}
			catch(Exception e)
			{
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.OPEN,
					e,
					"Error opening connection to {RemoteIP:l}:{IpRemotePort}.",
					RemoteIP, IpRemotePort
					);
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.OPEN,
					e,
					"Error opening connection to {RemoteIP:l}:{IpRemotePort}. GenericException = {Message:l}, Stack={Stack:l}, Name={Name:l}",
					RemoteIP, IpRemotePort, e.Message, e.StackTrace, e
					);
        fail = true;
			}

      if (lockWasTaken)
      {
        // Releases _locker on the paths that reach the end of the method.
        Monitor.Exit(_locker);
      }

      return result;
		}	// EthOpen


		/// <summary>
		/// Every open goes through EthOpen with a try count of 0.
		/// </summary>
		public override bool Open()
		{
			return EthOpen(0);
		}

		/// <summary>
		/// Tears down the TX socket and then any UDP RX socket before calling base.Close. Any
		/// exception escaping the steps is swallowed, so callers never see a failure.
		/// </summary>
		public override void Close()
		{
			try
			{
				// Also runs when the socket exists but is not connected, for example after a
				// failed connect, so that socket is released too.
				if (IsOpen || _socketTx != null)
				{
					if (_closing)
						return;

					_closing = true;

					//---> TCP/IP
					if (_socketTx != null)
					{
						if (_socketTx.Connected)
						{
							try {
								// Shutdown is attempted before Close so pending data is flushed
								// and the peer is told the connection is ending; a failure here is
								// logged and the close goes on.
								_socketTx.Shutdown(SocketShutdown.Both);
							}
							catch (Exception ei){
								LogWrapper.LogMessage(
									Serilog.Events.LogEventLevel.Error,
									LogDomains.ID.Communication,
									LogEvents.Communication.CLOSE,
									ei,
									"{Name:l}: socket shutdown error.",
									Name
									);
							}

              // Close(1) lets queued data be sent for up to one second before the socket is
              // released.
              _socketTx.Close(1);
							try {
								if(_socketTx.Connected)
									_socketTx.Disconnect(false);
							}
							catch (Exception ep){
								LogWrapper.LogMessage(
									Serilog.Events.LogEventLevel.Error,
									LogDomains.ID.Communication,
									LogEvents.Communication.CLOSE,
									ep,
									"{Name:l}: socket disconnect error.",
									Name

									);
							}
              _socketTx.Dispose();
              _socketTx = null;
						}
						else
						{
              // An unconnected socket skips shutdown and is closed, disposed and cleared directly.
              _socketTx.Close(1);
              _socketTx.Dispose();  
              _socketTx = null;
						}
					}	// TCP/IP pending closing

					// UDP: if used, close Rx socket
					if (_socketRxUdp != null)
					{
						// The RX socket is bound, never connected: where shutdown of an unconnected UDP
						// socket fails (Linux/Mono), the close goes on.
						try { _socketRxUdp.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            _socketRxUdp.Close(1);
						try {
							if(_socketRxUdp.Connected)
								_socketRxUdp.Disconnect(true);
						}
            catch (Exception ep)
            {
              LogWrapper.LogMessage(
                Serilog.Events.LogEventLevel.Error,
                LogDomains.ID.Communication,
                LogEvents.Communication.CLOSE,
                ep,
                "{Name:l}: UDP socket close error.",
                Name
                );

            }

						_socketRxUdp.Dispose();
            _socketRxUdp = null;
					}

					// The base is closed only after the sockets are released, and _closing is
					// cleared only after that.
					base.Close();
					_closing = false;
				}   // is open
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// A null message, or a null socket, is dropped without any error being raised.
		/// </summary>
		protected override void Send(Msg msg)
		{
			if (msg != null)
			{
				try
				{
					if (_socketTx != null)
					{
						TraceData(true, msg.Data, msg.Size);
						// LastSentMsg and TxMsg come first: a reply on a fast link can arrive before the write returns.
						base.Send(msg);
						// Blocks the calling thread for up to SOCKET_SEND_TIMEOUT.
						_socketTx.Send(msg.Data, 0, msg.Size, SocketFlags.None);
					}
				}
        catch (SocketException e)
        {
          LogWrapper.LogMessage(
            Serilog.Events.LogEventLevel.Error,
            LogDomains.ID.Communication,
            LogEvents.Communication.TX,
            e,
            "{Name:l}: socket TX error.",
            Name
            );
          // A connection reset closes the link only if the socket reports disconnected, and raises
          // no TX error. Every other socket error raises OnTxError after the same conditional
          // close.
          if (e.SocketErrorCode == SocketError.ConnectionReset)
          {
            if (_socketTx != null && !_socketTx.Connected)
            {
              Close();
            }
          }
          else
          {
            if (_socketTx != null && !_socketTx.Connected)
            {
              Close();
            }
            OnTxError(e.Message);
          }
        }
        catch (Exception e)
				{
					LogWrapper.LogMessage(
						Serilog.Events.LogEventLevel.Error,
						LogDomains.ID.Communication,
						LogEvents.Communication.TX,
						e,
						"{Name:l}: socket TX error.",
						Name
						);
          // The link is closed only when the socket no longer reports connected; a socket that is
          // still connected stays open after a failed send.
          if (_socketTx != null && !_socketTx.Connected)
					{
						Close();
					}
          OnTxError(e.Message);
				}
			}
		}

		/// <summary>
		/// Public entry to the protected Send; the write happens on the caller's thread.
		/// </summary>
		public void SendNoQueue(Msg msg)
		{
			Send(msg);
		}

		public override void Flush()
		{
			base.Flush();
		}

		/// <summary>
		/// Starts the TCP receive loop: one BeginReceive is outstanding at a time, and
		/// AsyncTcpIpReceive starts the next.
		/// </summary>
		private void ReceiveTcpIp(Socket client)
		{
			try
			{
				StateObject state = new StateObject();
				state.workSocket = client;
				client.BeginReceive(state.buffer, 0, StateObject.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(AsyncTcpIpReceive), state);
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Debug,
					LogDomains.ID.Communication,
					LogEvents.Communication.RX,
					"{Name:l}: TCP start receiving.",
					Name					);
			}
			catch (Exception e)
			{
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.RX,
					e,
					"{Name:l}: TCP start receiving error.",
					Name
					);
        // A failed start closes the link only when the socket has dropped.
        if (IsOpen && _socketTx != null && !_socketTx.Connected)
        {
          Close();
        }
      }
		}	// ReceiveTcpIp

		/// <summary>
		/// In broadcast mode the client argument is ignored and the loop always runs on
		/// _socketRxUdp; otherwise it runs on the given client.
		/// </summary>
		private void ReceiveUdp(Socket client)
		{
			try
			{
				if(!_udpNoBroadcast) {
					_socketRxUdp.EnableBroadcast = true;
					StateObject state = new StateObject();
					state.workSocket = _socketRxUdp;
					// _remoteEP is passed by ref so the completed receive can report the sender.
					_socketRxUdp.BeginReceiveFrom(state.buffer, 0, StateObject.BUFFER_SIZE, 0, ref _remoteEP, new AsyncCallback(AsyncUdpIpReceive), state);
				} else {
					StateObject state = new StateObject();
          state.workSocket = client;
					client.BeginReceive(state.buffer, 0, StateObject.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(AsyncUdpIpReceive), state);
				}
			}
			catch (Exception e)
			{
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.RX,
					e,
					"{Name:l}: UDP start receiving error.",
					Name
					);
			}
		}	// ReceiveUdp

		/// <summary>
		/// Runs on a thread-pool thread per completed read. It either raises the data and arms the
		/// next read on the same StateObject, or ends the loop. Once the loop ends, only a new Open
		/// starts another.
		/// </summary>
		private void AsyncTcpIpReceive(IAsyncResult ar)
		{
			try
			{
				StateObject state = (StateObject)ar.AsyncState;
				Socket client = state.workSocket;

				if(ar != null)
				{
					if (_closing)
						return;

					// A return of zero means the peer closed the connection; no message is raised,
					// the link is closed and no next receive is armed.
					int n = client.EndReceive(ar);

					if (n > 0)
					{
						TraceData(false, state.buffer, n);
						OnRxMsg(new PhyMsg(state.buffer, n));
					}
					else
					{
						Close();
						return;
					}
				}

				// The next read is armed only while the socket is connected and no close is in
				// progress, so a close stops the loop after the read in flight.
				if (client.Connected && !_closing)
				{
					client.BeginReceive(state.buffer, 0, StateObject.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(AsyncTcpIpReceive), state);
				}
			}
			catch (ObjectDisposedException) { }
			catch (NullReferenceException) { }
			catch (SocketException se)
			{
        switch (se.SocketErrorCode)
        {
          // An aborted connection is reopened when the base is still running, and closed if
          // reopening fails. Open passes through EthOpen, which closes the old link first.
          case SocketError.ConnectionAborted:
            if (_running)
            {
              if (Open())
                break;
              Close();
            }
            else
            {
              Close();
            }
            break;
          // Reset and shutdown end the loop quietly: nothing is logged, nothing is closed, and no
          // new receive is armed.
          case SocketError.ConnectionReset:
            break;
          case SocketError.Shutdown:
            break;
          default:
            LogWrapper.LogMessage(
              Serilog.Events.LogEventLevel.Error,
              LogDomains.ID.Communication,
              LogEvents.Communication.RX,
              se,
              "{Name:l}: TCP receiving error.",
              Name
              );
            break;
        }
			}
			catch(Exception e)
			{
				// Unexpected errors close the link only when the socket has dropped, and are then
				// logged.
				if (IsOpen && _socketTx != null && !_socketTx.Connected)
				{
					Close();
				}
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.RX,
					e,
					"{Name:l}: TCP receiving error.",
					Name
					);
			}
		}	// AsyncTcpIpReceive

		/// <summary>
		/// UDP counterpart of AsyncTcpIpReceive; each branch mirrors how the loop was started in
		/// ReceiveUdp. A zero-byte datagram raises no message but still re-arms the loop.
		/// </summary>
		private void AsyncUdpIpReceive(IAsyncResult ar)
		{
			try
			{
        if (ar == null)
          return;  // disposed

				StateObject state = (StateObject)ar.AsyncState;
				Socket client = state.workSocket;
				int n;

        if (!_udpNoBroadcast) {
					if (_closing)
						return;

					// EndReceiveFrom rewrites _remoteEP with the sender of this datagram, and the
					// next line puts that address on the message.
					n = client.EndReceiveFrom(ar, ref _remoteEP);

					if (n > 0)
					{
						TraceData(false, state.buffer, n);
						OnRxMsg(new UdpMsg(((IPEndPoint)_remoteEP).Address, state.buffer, n));
					}

					if (client != null && !_closing)
					{
						client.BeginReceiveFrom(state.buffer, 0, StateObject.BUFFER_SIZE, 0, ref _remoteEP, new AsyncCallback(AsyncUdpIpReceive), state);
					}
				} else {
					if (_closing)
						return;

					n = client.EndReceive(ar);

					if (n > 0) {
						TraceData(false, state.buffer, n);
            // A connected socket only receives from the configured remote, so _remoteEP still
            // holds RemoteIP here.
            OnRxMsg(new UdpMsg(((IPEndPoint)_remoteEP).Address, state.buffer, n));
					}

					if (client != null && !_closing) {
						client.BeginReceive(state.buffer, 0, StateObject.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(AsyncUdpIpReceive), state);
					}
        }
      }
			catch (ObjectDisposedException) { }
			catch (NullReferenceException) { }
			catch (SocketException se)
			{
        switch (se.SocketErrorCode)
        {
          // A UDP receive fails this way (Windows: reset, Linux: refused) when an earlier send got a
          // port unreachable answer; the link is still good, so the next receive is armed.
          case SocketError.ConnectionReset:
          case SocketError.ConnectionRefused:
            if (!_closing)
              ReceiveUdp(_socketTx);
            break;
          case SocketError.Shutdown:
            break;
          default:
            LogWrapper.LogMessage(
              Serilog.Events.LogEventLevel.Error,
              LogDomains.ID.Communication,
              LogEvents.Communication.RX,
              se,
              "{Name:l}: UDP receiving error.",
              Name
              );
            break;
        }
      }
      catch (Exception e) {
				LogWrapper.LogMessage(
					Serilog.Events.LogEventLevel.Error,
					LogDomains.ID.Communication,
					LogEvents.Communication.RX,
					e,
					"{Name:l}: UDP receiving error.",
					Name
					);
			}
		}	// AsyncUdpIpReceive


		/// <summary>
		/// True only when the TX socket exists and reports Connected; for UDP that follows the
		/// connect call in EthOpen. Any exception while reading the state counts as closed.
		/// </summary>
		public override Boolean IsOpen
		{
			get
			{
        // check if socket object exists and socket connected
        try
        {
          return _socketTx == null ? false : _socketTx?.Connected ?? false; 
        } catch
        {
          return false;
        }
			}
		}

	}
}
