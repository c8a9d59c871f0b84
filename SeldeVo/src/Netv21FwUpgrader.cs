/*
 * Adapts the generic firmware upgrader to NETv21 messages. While an upgrade is running, RxMsg
 * keeps only group-1 bootloader replies and sends erase, read, write and execute responses to
 * their handlers. Erase and write replies are reduced to an OK flag, while read replies and
 * execute events are passed on whole. Execute events report progress until their finished byte is
 * set, which completes the activity.
 */
using System;
using Norberio.Common;
using Norberio.Protocol;
using Norberio.Transport;


namespace SeldeVo
{
	//===========================================
	//  NETv21 FW Upgrader
	//===========================================
	public class Netv21FwUpgrader : FwUpgrader
	{
		public Netv21FwUpgrader(Processor device, Func<Version, int> maxErrorsOnUpdateGetter = null) : base(device, maxErrorsOnUpdateGetter)
		{
			if (device == null)
			{
				throw new Exception("Null device passed to Netv21FwUpgrader constructor");
			}
		}

		//============================================
		protected override bool CheckWriteLastRecord(Msg msg)
		{
			var rxNetMsg = msg as NETv21Msg;
			// Compares the echoed record against the one last written, starting at payload index
			// 1. For example, with DataLen 4, Payload[1..4] is checked against Data[0..3].
			for (int i = 0; i < _lastRecord.DataLen; i++)
			{
				if (rxNetMsg.Payload[1 + i] != _lastRecord.Data[i])
				{
					return false;
				}
			}
			return true;
		}

		//============================================
		public override void RxMsg(Msg msg)
		{
			// fw upgrader is not running
			if (this.Running == false)
			{
				return;
			}

			var rxNetMsg = msg as NETv21Msg;

			// handle only group 1 commands
			if (rxNetMsg.Header.Group != 1)
			{
				return;
			}

			switch (rxNetMsg.Header.Command)
			{
				case (byte)NETv21Msg.Command.Bootloader_Erase:
					{
						HandleRxErase(rxNetMsg.ResponseCode == NetMsg.RespCode.OK);
						break;
					}
				case (byte)NETv21Msg.Command.Bootloader_Read:
					{
						HandleRxRead(rxNetMsg);
						break;
					}
				case (byte)NETv21Msg.Command.Bootloader_Write:
					{
						HandleRxWrite(rxNetMsg.ResponseCode == NetMsg.RespCode.OK);
						break;
					}
				case (byte)NETv21Msg.Command.Bootloader_Exec:
					{
						HandleExecute(rxNetMsg);
						break;
					}
				default: break;
			}
		}


		//============================================
		private void HandleExecute(NETv21Msg netv2Msg)
		{
			if (NetMsg.IsPositiveResponse(netv2Msg.ResponseCode))
			{
				if (netv2Msg.IsEvent)
				{
					// A positive response code other than OK is ignored here, while a non-positive
					// code ends the activity with an error below.
					if (netv2Msg.ResponseCode != NetMsg.RespCode.OK)
					{
						return;
					}

					var eventPayload = netv2Msg.Payload;
					byte payload0 = eventPayload[0];
					// Byte 1 is non-zero once execution has finished, and byte 2 carries the
					// progress value.
					bool finished = eventPayload[1] != 0;
					byte progress = eventPayload[2];

					if (finished)
					{
						this.OnDone(ActivityResultCode.Success, "Device programming completed");
						return;
					}

					// Progress is reported out of 100, so a byte 2 of 42 is shown as 42 of 100.
					this.OnActivity(progress, 100, "Executing operation...");
				}
			}
			else
			{
				OnDone(ActivityResultCode.Error, $"Error [{netv2Msg.ResponseCode}] occurred executing operation.");
			}
		}
	}
}
