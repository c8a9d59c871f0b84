/*
 * Exposes the MTP30 device to callers by pairing a DeviceConnectionMgr, which owns the transport,
 * with an FSProc processor that decodes replies. The constructor wires manager events to handlers:
 * when a connection opens the processor gets a new Sender over the manager's transport, when it
 * closes the Sender is cleared, and each received message is passed to the processor. The
 * IDeviceConnection members mostly delegate straight to the manager or its transport.
 */
using System;
using Norberio.Physical;
using Norberio.Transport;
using Norberio.Protocol;

using SeldeVo;
using Norberio.Common;
using System.Threading;

namespace SeldeVo.MTP30
{
	/// <summary>
	/// Final device class used by the user
	/// </summary>
	public class MTP30 : WDevice, IDeviceConnection
	{
		private DeviceConnectionMgr         _devConnMgr;


		public MTP30()
		{
			_devConnMgr = new DeviceConnectionMgr(this, 30);
			_devConnMgr.ConnectionOpened += OnConnectionOpened;
			_devConnMgr.ConnectionClosed += OnConnectionClosed;
			_devConnMgr.RxMsg += OnRxMsg;

			// The processor is created before InitMainProcessor runs, and its browse completion is
			// re-raised as the device's own BrowseCompleted.
			_mainProc = new FSProc(this);
			_mainProc.BrowseCompleted += OnMainProcBrowseCompleted;
			InitMainProcessor();
			_family = Family.MTP30;
		}

		private void OnConnectionOpened(object sender, EventArgs e)
		{
			// The sender is assigned before ConnectionOpened is raised, so handlers of that event
			// can already send commands.
			_mainProc.Sender = new Sender(_devConnMgr.Transport);
			if (ConnectionOpened != null)
				ConnectionOpened(sender, e);
		}


		private void OnConnectionClosed(object sender, EventArgs e)
		{
			// The processor's sender is dropped before subscribers hear of the close.
			_mainProc.Sender = null;
			if (ConnectionClosed != null)
				ConnectionClosed(sender, e);
		}


		protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
		{
			// The bool result of HandleRxMsg is not used here; failures surface through the
			// processor's error responses.
			_mainProc.HandleRxMsg(e.Message);
		}


		void OnMainProcBrowseCompleted(object sender, EventArgs e)
		{
			OnBrowseCompleted();
		}

		#region IDeviceConnection Members

		public event EventHandler ConnectionOpened;
		public event EventHandler ConnectionClosed;
		public event Msg.EventHandler Timeout
		{
			// Timeout has no backing field: subscriptions go straight to the manager's
			// CommunicationTimeout event.
			add     { _devConnMgr.CommunicationTimeout += value; }
			remove  { _devConnMgr.CommunicationTimeout -= value; }
		}

		public bool IsPortOpened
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
			// An opened device is shut through CloseCommunication; otherwise only the manager's
			// connection is dropped.
			if (IsOpened)
				CloseCommunication();
			else 
				_devConnMgr.Disconnect();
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


		public ConnectionData ConnectionData 
		{ 
			get { return _devConnMgr.ConnectionData; }
			set { _devConnMgr.ConnectionData = value; }
		}

		public DeviceConnectionMgr DevConnMgr
		{
			get { return _devConnMgr; }
		}

		/// <summary>
		/// Read/Write Communication Timeout
		/// </summary>
		public int CommunicationTimeout
		{
			// Both the timeout and the retry count live on the manager's current transport, not on
			// the device.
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
			get { return _devConnMgr.Transport; }
		}

		event EventHandler IDeviceConnection.BrowseCompleted
		{
			// The explicit interface event maps onto the inherited BrowseCompleted event.
			add { BrowseCompleted += value; }
			remove { BrowseCompleted -= value; }
		}

		#endregion
	}
}
