/*
 * Processor for a NETv21 device that uses the single address 0, and it decodes only System and
 * Bootloader replies itself. Positive replies go first to DecodeRxMsg and then to the base
 * processor. A reply that neither of them claims is reported as unhandled, and a handled reply
 * raises the data-changed event. Bootloader replies, positive or negative, reach the
 * Netv21FwUpgrader only while it is running. A browse opens the device, runs the base browse and
 * then reads its identity.
 */
using System;
using Norberio.Common;
using Protocol = Norberio.Protocol;
using Transport = Norberio.Transport;
using Common = Norberio.Common;
using System.Collections.Generic;
using Norberio.Physical;
namespace SeldeVo.BBOX3
{
	using Log = Norberio.Common.Log;
	public class FSProc : Processor, IFwUpdateDevice
	{
		public FSProc(WDevice device, WDevice.Device model)
			: base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, model)
		{
			// The upgrader's Running flag decides whether bootloader replies are passed to it or
			// fall through.
			_upgrader = new Netv21FwUpgrader(this);
		}

		#region Rx & Tx message handlers

		public override bool HandleRxMsg(Protocol.Msg msg)
		{
			bool handled = false;
			Protocol.NETv21Msg m = msg as Protocol.NETv21Msg;

			// Every incoming message is expected to be a NETv21Msg, since m is read without a null
			// check.
			if (Protocol.NetMsg.IsPositiveResponse(m.ResponseCode))
			{
				try
				{
					bool evtDataChanged = true;
					// If DecodeRxMsg declines, evtDataChanged stays true, so a reply that the base
					// class handles still raises the data-changed event.
					handled = DecodeRxMsg(m, out evtDataChanged);
					if (!handled) handled = base.HandleRxMsg(m);
					if (!handled)
					{
						OnErrorResponse(m, Protocol.Msg.ParseError.UNHANDLED_CMD, null);
					}
					else if (evtDataChanged)
					{
						OnDataChanged((Protocol.NETv21Msg.Group)m.Header.Group, 
							(Protocol.NETv21Msg.Command)m.Header.Command);
					}
				}
				catch (Common.Exceptions.MsgPayloadSizeException ex)
				{
					Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
					OnErrorResponse(m, Protocol.Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
				}
				catch (Exception ex)
				{
					Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
					OnErrorResponse(m, Protocol.Msg.ParseError.RAISED_EX, ex);
				}
			}
			else // Negative response
			{
				// In the case of a negative response, the request is followed ONLY IF it was for Firmware update
				// This is necessary otherwise no logging would be done
				if (m.Header.Group == (int)Protocol.NETv21Msg.Group.Bootloader)
				{
					Protocol.NETv21Msg.Command command = (Protocol.NETv21Msg.Command)m.Header.Command;
					switch (command)
					{
						case Protocol.NETv21Msg.Command.Bootloader_Erase:
						case Protocol.NETv21Msg.Command.Bootloader_Read:
						case Protocol.NETv21Msg.Command.Bootloader_Write:
						case Protocol.NETv21Msg.Command.Bootloader_Exec:
							// While the upgrader is idle, these negative replies are dropped
							// without an error report.
							if (_upgrader.Running)
							{
								_upgrader.RxMsg(m);
							}
							break;
						default:
							OnErrorResponse(m, Protocol.Msg.ParseError.UNHANDLED_CMD, null);
							break;
					}
				}
				else
				{
					OnErrorResponse(m, Protocol.Msg.ParseError.UNHANDLED_CMD, null);
				}
			}

			// A negative reply always returns false, even when it was passed to the upgrader.
			return handled;
		}

		/// <summary>
		/// Returns false for anything outside its System and Bootloader cases, so the caller falls
		/// back to the base class. raiseEvt is never cleared here.
		/// </summary>
		private bool DecodeRxMsg(Protocol.NETv21Msg msg, out bool raiseEvt)
		{
			bool ok = true;
			raiseEvt = true;

			Protocol.NETv21Msg.Group group = (Protocol.NETv21Msg.Group)msg.Header.Group;
			switch (group)
			{
				case Protocol.NETv21Msg.Group.System:

					Protocol.NETv21Msg.Command command = (Protocol.NETv21Msg.Command)msg.Header.Command;
					switch (command)
					{
						// Reset and Who replies count as handled without any decoding, so the base
						// class never sees them.
						case Protocol.NETv21Msg.Command.System_Reset:
							break;
						case Protocol.NETv21Msg.Command.System_AppVer:
							// The version format is always 0, whatever the payload size.
							_verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.BBOX,
								 true, 0);
							break;
						case Protocol.NETv21Msg.Command.System_Who:
							break;
						default:
							ok = false;
							break;
					}
					break;

				case Protocol.NETv21Msg.Group.Bootloader:

					Protocol.NETv21Msg.Command commandLera = (Protocol.NETv21Msg.Command)msg.Header.Command;
					switch (commandLera)
					{
						case Protocol.NETv21Msg.Command.Bootloader_Erase:
						case Protocol.NETv21Msg.Command.Bootloader_Read:
						case Protocol.NETv21Msg.Command.Bootloader_Write:
						case Protocol.NETv21Msg.Command.Bootloader_Exec:
							if (_upgrader.Running)
							{
								_upgrader.RxMsg(msg);
							}
							else
							{
								// With the upgrader idle, the reply is left to the base class.
								ok = false;
							}
							break;
						default:
							ok = false;
							break;
					}
					break;

				default:
					ok = false;
					break;
			}

			return ok;
		}
		#endregion

		#region Message sending

		/// <summary>
		/// Relies on _sender being the NetV21CmdSender that the Sender setter builds.
		/// </summary>
		public void SendCmd_ReadWho()
		{
			((NetV2CmdSender)(_sender as NetV21CmdSender)).SendCmd_ReadWho();
		}

		#endregion

		#region Internal behaviour

		protected override void ExecBrowse()
		{
			// ok is never cleared, so the identity read always follows the base browse.
			bool ok = true;

			if (_browseData.Mode != WDevice.BrowsingMode.OnlyGroup)
			{
				// OnlyGroup browsing skips opening the device with the password.
				SendCmd_Open(_browseData.Password, "");
			}
			// Calling base method after since as no answer is expected following the open commands
			base.ExecBrowse();

			if (ok)
			{
				SendCmd_ReadWho();
			}
		}

		public void OnActivity(int percentage, string msg)
		{
			base.OnActivity(percentage, msg);
		}

		#endregion

		#region Event handlers

		protected override void OnNodeOpened(object sender, EventArgs e)
		{
			base.OnNodeOpened(sender, e);
		}

		#endregion

		#region Public properties

		public IFwUpdater FwUpdateManager
		{
			get { return _upgrader; }
		}

		public override Transport.Sender Sender
		{
			set
			{
				// Every command goes to _ad[0], the only address given to the base constructor.
				_sender = new NetV21CmdSender(value, _ad[0], _endianness, false);
			}
		}

		#endregion

		#region Attributes

		private Netv21FwUpgrader _upgrader;

		#endregion
	}
}
