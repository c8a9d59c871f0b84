/*
 * Runs a serially attached UPKmini through NETv2 packets. Opening the serial port first sends an
 * OPEN command. The device's OPEN reply then raises Opened and writes the network timeout.
 * Outgoing application messages are wrapped in NET commands. Incoming NET replies are unwrapped
 * into RxMsgQueue[0]. Closing sends CLOSE and polls the _opened flag, shared with the receive
 * path, for up to two seconds before closing the port.
 */
using System;
using System.Threading;
using System.IO.Ports;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common;

namespace Norberio.Transport
{
	/// <summary>
	/// UPKmini diretamente conectado via serial (USB)
	/// </summary>
	public class UPKmini: TransportBase
	{
		private byte UPKMINI_AD;

		private NETv2Pkt _netv2;
		private bool _browsed;
		private bool _opened;
		private System.Timers.Timer _tmrClose;
		private bool _closeSent;
		private bool _closeReceived;

		public UPKmini(ConnectionData connData) :
			base(connData.AppProtocol)
		{
			// Any other logical port throws before InitCommMgr runs.
			if (connData.LogicalPort == ConnectionData.LogicPort.UPKmini)
				_commMgr = new SerialCommMgr(connData.Serial.Name, connData.Serial.BaudRate);
			else throw new Exception("UPKmini::Constructor(): invalid communication port!");

			// The caller's ConnectionData is changed so InitCommMgr sees the NETV2 transport
			// protocol.
			connData.TransProtocol = ConnectionData.TransportProtocol.NETV2;
			InitCommMgr(connData);

			_netv2 = new NETv2Pkt(ProtocolType.NETv2);

			_browsed = false;
			_opened = false;
			_closeSent = false;

			_tmrClose = new System.Timers.Timer();
			_tmrClose.Interval = 1000;
			_tmrClose.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerClose_Tick);
		}

		/// <summary>
		/// Decode advances idx, so one buffer can hold several packets. The result is true if at
		/// least one packet decoded.
		/// </summary>
		protected override bool HandleRxMsg(Msg msg)
		{
			bool rxEvent = false;
			lock (_lock)
			{
				int idx = 0;
				while (idx < msg.Size)
				{
					NETv2Msg netMsg = (NETv2Msg)_netv2.Decode(msg.Data, msg.Size, ref idx);
					if (netMsg != null)
					{
						rxEvent = true;
						bool sendNext = true;

						if (netMsg.IsCmdAck) 
							StopTimer();
						switch (netMsg.Command)
						{
							case NETv2Msg.Cmd.OPEN:
								_opened = true;
								_browsed = false;
								base.OnCommMgr_Opened(null, EventArgs.Empty);
								// The device gets a timeout 30 below RespTimeout, for example 970
								// when RespTimeout is 1000.
								SendCmd_WriteNetTimeout(RespTimeout - 30);
								break;
							case NETv2Msg.Cmd.CLOSE:
								// A CLOSE reply counts only after a CLOSE was sent. It sets the
								// flag SendCmd_Close polls for, and it holds back the next
								// transmission.
								if (_closeSent)
								{
									_closeSent = false;
									sendNext = false;
									_closeReceived = true;
								}
								break;
							case NETv2Msg.Cmd.NET:
								if (netMsg.ResponseCode == NetMsg.RespCode.OK &&
									netMsg.SubCommand == NETv2Msg.SubCmd.NET_RAW)
								{
									Msg appMsg = null;
									// The first NET_RAW reply fixes the application protocol.
									// NETv2 extraction is tried before NETv1, and later replies
									// use only the protocol that matched.
									if (AppProtocol == ConnectionData.ApplicationProtocol.Undef)
									{
										appMsg = UPKminiPkt.ExtractNetV2Msg(netMsg);
										if (appMsg != null)
										{
											AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
										}
										else
										{
											appMsg = UPKminiPkt.ExtractNetV1Msg(netMsg);
											if (appMsg != null)
												AppProtocol = ConnectionData.ApplicationProtocol.NETv1;
										}
										if (appMsg != null)
											RxMsgQueue[0].Put(appMsg);
									}
									else
									{
										switch (AppProtocol)
										{
											case Physical.ConnectionData.ApplicationProtocol.NETv1:
												appMsg = UPKminiPkt.ExtractNetV1Msg(netMsg);
												break;
											case Physical.ConnectionData.ApplicationProtocol.NETv2:
												appMsg = UPKminiPkt.ExtractNetV2Msg(netMsg);
												break;
										}
										if (appMsg != null)
											RxMsgQueue[0].Put(appMsg);
									}
								}
								else if (netMsg.ResponseCode == NetMsg.RespCode.NET_BUSY) //Busy
								{
									if( _commMgr.ResendLastMsg() == false )
									{
										OnTimeout(); //send Timeout event to upper layer
									}
									else
									{
										sendNext = false;
									}
								}
								break;
						}
						if (sendNext)
						{
							_commMgr.ContinueSend();
						}
					}
				}
			}
			return rxEvent;
		}

		protected override void OnCommMgr_Opened(object sender, EventArgs e)
		{
			// Opened is not raised here. It waits for the device's OPEN reply, handled in
			// HandleRxMsg.
			if (!_browsed)
				this.SendCmd_Open();
			else
				base.OnCommMgr_Opened(sender, e);
		}

		protected override void OnCommMgr_Closed(object sender, EventArgs e)
		{
			_opened = false;
			base.OnCommMgr_Closed(sender, e);
		}

		private void SendCmd_Open()
		{
			_commMgr.SendMsg(NETv2Pkt.Encode(NETv2Msg.Create(NETv2Msg.Cmd.OPEN, UPKMINI_AD, null), ProtocolType.NETv2));
		}

		private void SendCmd_Close()
		{
			int tries = this.MaxTries;
			this.MaxTries = 1;
			_closeReceived = false;

			_commMgr.SendMsg(NETv2Pkt.Encode(NETv2Msg.Create(NETv2Msg.Cmd.CLOSE, UPKMINI_AD, null), ProtocolType.NETv2));

			this.MaxTries = tries;

			// wait 2 secs for close ack
			int timeoutMs = 2000;
			// Polls every 10 ms, at most 200 times. ClosePort clears _opened, which ends the loop.
			do
			{
				Thread.Sleep(10);
				timeoutMs -= 10;
				if (_closeReceived)
					ClosePort();
			} while (_opened && timeoutMs > 0);

			// If no CLOSE reply arrives in time, the port is closed anyway.
			if (!_closeReceived)
				ClosePort();
		}

		/// <summary>
		/// The value is cut to 16 bits, so 70000 is sent as 4464. The packet is one leading byte
		/// followed by those two bytes. The message goes out with High priority.
		/// </summary>
		public void SendCmd_WriteNetTimeout(int value)
		{
			byte[] pkt = new byte[3];
			byte[] timeout = System.BitConverter.GetBytes((UInt16)value);
			int idx = 0;
			pkt[idx++] = 5;
			System.Array.Copy(timeout, 0, pkt, idx, timeout.Length);
			_commMgr.SendMsg(NETv2Pkt.Encode(NETv2Msg.Create(NETv2Msg.Cmd.NET, UPKMINI_AD, pkt), ProtocolType.NETv2), CommMgr.TxPriorityLevel.High);
		}



		public override void Close()
		{
			if (_commMgr != null)
			{
				// CLOSE is sent at most once while open. Otherwise the base transport closes
				// directly.
				if (_opened && !_closeSent)
				{
					_closeSent = true;
					SendCmd_Close();
				}
				else
					base.Close();
			}
			else
				throw new NullReferenceException("UPKmini::Close(): null reference to CommMgr.");
		}

		public override bool Open()
		{
			bool opened = false;
			// Retries base.Open every 10 ms for up to 5 seconds, about 500 attempts.
			int timeoutMs = 5000;
			do
			{
				opened = base.Open();
				Thread.Sleep(10);
				timeoutMs -= 10;
			}
			while (!opened && timeoutMs > 0);
			return opened;
		}

		public override void Send(Msg msg, CommMgr.TxPriorityLevel priority)
		{
			// wrap msg in a pkt
			byte[] payload = new byte[1 + msg.Data.Length];
			payload[0] = 6;
			for (int i = 0; i < msg.Data.Length; ++i)
				payload[1 + i] = msg.Data[i];
			_commMgr.SendMsg(NETv2Pkt.Encode(NETv2Msg.Create(NETv2Msg.Cmd.NET, UPKMINI_AD, payload), ProtocolType.NETv2), priority);
		}

		/// <summary>
		/// With the 1000 ms interval, the timer fires once and closes the port.
		/// </summary>
		private void OnTimerClose_Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
			StopCloseTimer();
		}

		private void StartsCloseTimer()
		{
			lock (_tmrClose)
			{
				if (!_tmrClose.Enabled)
				{
					_tmrClose.Enabled = true;
					_tmrClose.Start();
				}
			}
		}

		private void StopCloseTimer()
		{
			// Locking the timer keeps the Enabled check and stop together, so one start leads to
			// only one close.
			lock (_tmrClose)
			{
				if (_tmrClose.Enabled)
				{
					_tmrClose.Stop();
					_tmrClose.Enabled = false;
					StopTimer();
					ClosePort();
				}
			}
		}

		private void ClosePort()
		{ 
			// Close errors are logged, not rethrown. _opened is cleared in every case so polling
			// loops end.
			try
			{
				base.Close();
			}
			catch (Exception ex)
			{
				Common.Log.TraceException(ex);
			}
			finally
			{
				_opened = false;
			}

		}


	}
}
