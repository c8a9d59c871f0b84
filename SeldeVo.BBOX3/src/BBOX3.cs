/*
 * Links a connection manager to a main processor for the BBOX family. The constructor subscribes
 * to the manager's open, close and receive events and to the processor's browse completion. When a
 * connection opens, the processor gets a Sender over the manager's transport. When it closes, that
 * Sender is set to null, and each received message goes to the processor. Most public members pass
 * straight through to the manager or its transport.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Transport;
using Protocol = Norberio.Protocol;

namespace SeldeVo.BBOX3
{
	public class BBOX3 : WDevice, IDeviceConnection {

		#region Constructors

		public BBOX3() : base()
		{
			_devConnMgr = new DeviceConnectionMgr(this, 30);
			_devConnMgr.ConnectionOpened	+= new EventHandler(OnConnectionOpened);
			_devConnMgr.ConnectionClosed	+= new EventHandler(OnConnectionClosed);
			_devConnMgr.RxMsg				+= new Protocol.Msg.EventHandler(OnRxMsg);
			_mainProc = new FSProc(this, Device.BBOX);
			_mainProc.BrowseCompleted		+= new EventHandler(OnMainProcBrowseCompleted);

			// Runs only after _mainProc has been created and its BrowseCompleted handler attached.
			InitMainProcessor();

			_family = Family.BBOX;
		}

		#endregion

		#region Event handlers

		private void OnConnectionOpened(object sender, EventArgs e)
		{
			// A new Sender is built on each open, so the processor always writes to the transport
			// of the current connection.
			_mainProc.Sender = new Sender(_devConnMgr.Transport);
			if (ConnectionOpened != null)
			{
				ConnectionOpened(sender, e);
			}
		}

		private void OnConnectionClosed(object sender, EventArgs e)
		{
			// Until the next open, the processor has no Sender.
			_mainProc.Sender = null;
			if (ConnectionClosed != null)
			{
				ConnectionClosed(sender, e);
			}
		}

		protected void OnRxMsg(object sender, Protocol.Msg.MsgEventArgs e)
		{
			_mainProc.HandleRxMsg(e.Message);
		}

		private void OnMainProcBrowseCompleted(object sender, EventArgs e)
		{
			OnBrowseCompleted();
		}

		#endregion

		#region Public events

		public event EventHandler ConnectionOpened;
		public event EventHandler ConnectionClosed;
		/// <summary>
		/// This event has no backing field: add and remove go straight to the manager's
		/// CommunicationTimeout, so subscribers receive the manager's timeouts directly.
		/// </summary>
		public event Protocol.Msg.EventHandler Timeout
		{
			add
			{
				_devConnMgr.CommunicationTimeout += value;
			}
			remove
			{
				_devConnMgr.CommunicationTimeout -= value;
			}
		}

		#endregion

		#region Public methods

		public override bool IsPortOpened
		{
			get { return _devConnMgr.IsPortOpened; }
		}

		public bool Connect(ConnectionData connData)
		{
			return _devConnMgr.Connect(connData);
		}

		public bool Reconnect()
		{
			return _devConnMgr.Reconnect();
		}

		public void Disconnect()
		{
			// While communication is open, closing goes through CloseCommunication; only otherwise
			// is the manager disconnected directly.
			if (IsOpened)
			{
				CloseCommunication();
			}
			else
			{
				_devConnMgr.Disconnect();
			}
		}

		public void FlushConnection()
		{
			_devConnMgr.FlushConnection();
		}

		public void OpenCommunicationLog(string path)
		{
			_devConnMgr.OpenCommunicationLog(path);
		}

		public void CloseCommunicationLog()
		{
			_devConnMgr.CloseCommunicationLog();
		}

		#endregion

		#region Public properties

		public ConnectionData ConnectionData
		{
			get
			{
				return _devConnMgr.ConnectionData;
			}
			set
			{
				_devConnMgr.ConnectionData = value;
			}
		}

		public DeviceConnectionMgr DevConnMgr
		{
			get
			{
				return _devConnMgr;
			}
		}

		public int CommunicationTimeout
		{
			get { return _devConnMgr.Transport.RespTimeout; }
			set { _devConnMgr.Transport.RespTimeout = value; }
		}

		public int MaxTries
		{
			get { return _devConnMgr.Transport.MaxTries; }
			set { _devConnMgr.Transport.MaxTries = value; }
		}

		public ITransport Transport
		{
			get
			{
				return _devConnMgr.Transport;
			}
		}

		#endregion

		#region Attributes

		private DeviceConnectionMgr			_devConnMgr;

		#endregion
	}
}
