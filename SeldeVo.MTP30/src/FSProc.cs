/*
 * Handles replies for the MTP30 device on the NETv1 protocol and starts its browse sequence. Each
 * received message goes through HandleRxMsg, which first tries the local DecodeRxMsg, then the
 * base Processor, and reports an unhandled-command error when neither accepts it. Commands go out
 * through the Sender property, which wraps the given sender in a NETv1 command sender; the owning
 * device sets it when a connection opens.
 */
using System;
using System.Collections.Generic;
using SeldeVo;
using Norberio.Common;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using Norberio.Common.Exceptions;

namespace SeldeVo.MTP30
{
    using Log = Norberio.Common.Log;

	/// <summary>
	/// Sync processor of the MTP30 device.
	/// </summary>
	public class FSProc : Processor
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">MTP30 device.</param>
		public FSProc(WDevice device)
			: base(device, ConnectionData.ApplicationProtocol.NETv1, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MTP30)
		{
		}

		#region protected sync methods


		public override bool HandleRxMsg(Msg msg)
		{
			bool ret = false;
			bool raiseEvt = true;
			NETv1Msg rxMsg = msg as NETv1Msg;

			try
			{
				raiseEvt = true;
				// DecodeRxMsg returns false for ACK replies so that they fall through to the base
				// processor; any other status has already been reported inside it and counts as
				// handled.
				ret = DecodeRxMsg(rxMsg, out raiseEvt);

				if (!ret)
					ret = base.HandleRxMsg(rxMsg);

				if (!ret)
					OnErrorResponse(rxMsg, Msg.ParseError.UNHANDLED_CMD, null);
				else
				{
					// Listeners learn which command and subcommand changed the data; raiseEvt lets
					// a decoder suppress this event.
					if (raiseEvt)
						OnDataChanged((byte)rxMsg.Header.Command, (byte)rxMsg.SubCommand);
				}
			}
			catch(MsgPayloadSizeException exception)
			{
				Log.TraceException(exception, "MTP30");
				OnErrorResponse(rxMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, exception);
			}
			catch (Exception e)
			{
				Log.TraceException(e, "MTP30");
				OnErrorResponse(rxMsg, Msg.ParseError.UNHANDLED_CMD, e);
			}

			return ret;
		}


		#endregion


		#region private sync methods

		bool DecodeRxMsg(NETv1Msg msg, out bool raiseEvt)
		{
			bool recognized = false;
			raiseEvt = true;

			recognized = true;
			// Only non-ACK replies are handled here: they are reported with ParseError.NONE and
			// return true, so HandleRxMsg still raises OnDataChanged for them.
			if (msg.Status == NETv1Msg.MsgStatus.ACK)
			{
				NETv1Msg.Cmd command = msg.Header.Command;

				recognized = false;
			}
			else
			{
				OnErrorResponse(msg, Msg.ParseError.NONE, null);
			}

			return recognized;
		}




		#endregion

		#region browsing methods

		/// <summary>
		/// At this point, communication is opened, all settings have browsed ok.
		/// </summary>
		/// 
		protected override void ExecBrowse()
		{
			// In FunctionOnly mode the open command with the password is skipped; the serial
			// number is read in every mode at high priority.
			if (this._browseData.Mode != WDevice.BrowsingMode.FunctionOnly)
			{
				SendCmd_Open(_browseData.Password);
			}

			SendCmd_ReadSerial(Norberio.Physical.CommMgr.TxPriorityLevel.High);
		}


		void ParModifiedBrowse()
		{
		}

		#endregion


		#region protected event RaiseMethods

		/// <summary>
		/// On Activity off line or after communication error
		/// </summary>
		/// <param name="percentage">Percentage</param>
		/// <param name="msg">Message</param>
		new public void OnActivity(int percentage, string msg)
		{
			base.OnActivity(percentage, msg);
		}

		protected override void OnNodeOpened(object sender, EventArgs e)
		{
			base.OnNodeOpened(sender, e);
		}
		#endregion


		public override Sender Sender
		{
			set 
			{
				// Wraps the given sender so commands are encoded as NETv1 with the processor's
				// endianness.
				_sender = new NetV1CmdSender(value, _endianness);
			}
		}
    }
}
