using System;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MPR30Eng
{
	/// <summary>
	/// MPR30 engineering device.
	/// </summary>
	public class MPR30Eng : WDevice, IDeviceConnection
	{
		#region Antenna suggestion

		public class AntennaSuggestionData
		{
			public ushort freq1MHz;
			public ushort freq2MHz;
			public string FirstText;
			public string SecondText;
			public string ThirdText;

			public AntennaSuggestionData(ushort freq1MHz, ushort freq2MHz, string firstText, string secondText, string thirdText)
			{
				this.freq1MHz = freq1MHz;
				this.freq2MHz = freq2MHz;
				this.FirstText = firstText;
				this.SecondText = secondText;
				this.ThirdText = thirdText;
			}
		}

		#endregion

		#region Private properties

		/// <summary>
		/// Device connection manager.
		/// </summary>
		private DeviceConnectionMgr _devConnMgr;

		#endregion

		#region Constructor

		public MPR30Eng()
			: base()
		{
			// The connection manager has to exist and its events must be wired before the
			// processor is created, because OnConnectionOpened reads _devConnMgr.Transport.
			_devConnMgr = new DeviceConnectionMgr(this, -1);
			_devConnMgr.ConnectionOpened += OnConnectionOpened;
			_devConnMgr.ConnectionClosed += OnConnectionClosed;
			_devConnMgr.RxMsg += OnRxMsg;

			// Create the message processors list
			_mainProc = new TIProc(this);
			_mainProc.BrowseCompleted += OnProcessorBrowseCompleted;
			InitMainProcessor();
			ListChMemProc.Add(_mainProc);
			_family = Family.MPR30;
		}

		#endregion

		#region IDeviceConnection

		/// <summary>
		/// Event triggered when a communication port has been opened.
		/// </summary>
		public event EventHandler ConnectionOpened;
		private void OnConnectionOpened(object sender, EventArgs e)
		{
			// A new Sender is built on every open, because the transport can change between
			// connections. It is cleared on close so no commands go to a closed port.
			_mainProc.Sender = new Sender(_devConnMgr.Transport);
			ConnectionOpened?.Invoke(sender, e);
		}

		/// <summary>
		/// Event triggered when a communication port has been closed.
		/// </summary>
		public event EventHandler ConnectionClosed;
		private void OnConnectionClosed(object sender, EventArgs e)
		{
			_mainProc.Sender = null;
			ConnectionClosed?.Invoke(sender, e);
		}

		/// <summary>
		/// Routes a message received from the device to the main processor.
		/// </summary>
		protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
		{
			_mainProc.HandleRxMsg(e.Message);
		}

		/// <summary>
		/// Notifies that the main processor has completed the browse.
		/// </summary>
		private void OnProcessorBrowseCompleted(object sender, EventArgs e)
		{
			OnBrowseCompleted();
		}

		/// <summary>
		/// Event raised when a communication timeout occurs.
		/// </summary>
		public event Norberio.Protocol.Msg.EventHandler Timeout
		{
			add { _devConnMgr.CommunicationTimeout += value; }
			remove { _devConnMgr.CommunicationTimeout -= value; }
		}

		/// <summary>
		/// Checks whether the communication port is opened or not.
		/// </summary>
		public override bool IsPortOpened
		{
			get { return _devConnMgr.IsPortOpened; }
		}

		/// <summary>
		/// Establishes the communication with a device
		/// </summary>
		/// <param name="connData">Connection data to use for connection.</param>
		/// <returns></returns>
		public bool Connect(ConnectionData connData)
		{
			return _devConnMgr.Connect(connData);
		}

		/// <summary>
		/// Reconnects on a location lost.
		/// </summary>
		/// <returns>True if the reconnection had success, false, otherwise.</returns>
		public bool Reconnect()
		{
			return _devConnMgr.Reconnect();
		}

		/// <summary>
		/// Closes the communication with a device.
		/// <seealso cref="WDevice.CloseCommunication"/>
		/// </summary>
		public void Disconnect()
		{
			// When the device is opened, closing goes through CloseCommunication. Otherwise the
			// port is dropped straight through the connection manager.
			if(IsOpened)
			{
				CloseCommunication();
			}
			else
			{
				_devConnMgr.Disconnect();
			}
		}

		/// <summary>
		/// Flush the pending messages on the communication port.
		/// </summary>
		public void FlushConnection()
		{
			_devConnMgr.FlushConnection();
		}

		/// <summary>
		/// Open the log file for the communication port and start logging.
		/// </summary>
		/// <param name="path">Path to the log file.</param>
		/// <seealso cref="CloseCommunicationLog"/>
		public void OpenCommunicationLog(string path)
		{
			_devConnMgr.OpenCommunicationLog(path);
		}

		/// <summary>
		/// Close the log file and the associated stream.
		/// </summary>
		/// <note>Access to the log file should be done after the file is closed to avoid inconsistencies.</note>
		/// <seealso cref="OpenCommunicationLog"/>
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
		/// Gets or sets the timeout used when the message does not expect any response.
		/// </summary>
		public int CommunicationTimeout
		{
			// This reads and writes the transport directly, so a Transport that is still null when
			// the property is used would throw.
			get { return (int)_devConnMgr.Transport.RespTimeout; }
			set { _devConnMgr.Transport.RespTimeout = value; }
		}

		/// <summary>
		/// Gets or sets the total number of tries for a Rx or Tx message.
		/// </summary>
		public int MaxTries
		{
			get { return _devConnMgr.Transport.MaxTries; }
			set { _devConnMgr.Transport.MaxTries = value; }
		}

		public ITransport Transport
		{
			get { return _devConnMgr.Transport; }
		}
		#endregion
	}
}
