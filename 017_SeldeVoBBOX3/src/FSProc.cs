using System;
using Norberio.Common;
namespace SeldeVo.BBOX3
{
	public class FSProc : Processor, IFwUpdateDevice
	{
		#region Rx & Tx message handlers

		public override bool HandleRxMsg(Protocol.Msg msg)
		{
			bool handled = false;
			Protocol.NETv21Msg m = msg as Protocol.NETv21Msg;

			if (Protocol.NetMsg.IsPositiveResponse(m.ResponseCode))
			{
				try
				{
					bool evtDataChanged = true;
					handled = DecodeRxMsg(m, out evtDataChanged);
					if (!handled) handled = base.HandleRxMsg(m);
					if (!handled)
					{
						OnErrorResponse(m, Protocol.Msg.ParseError.RxWrongFormat, null);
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
					OnErrorResponse(m, Protocol.Msg.ParseError.RxPayloadTooBig, ex);
				}
				catch (Exception ex)
				{
					Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
					OnErrorResponse(m, Protocol.Msg.ParseError.RxParsing, ex);
				}
			}
			else // Negative response
			{
				// In the case of a negative response, the request is followed ONLY IF it was for Firmware update
				// This is necessary otherwise no logging would be done
				if (m.Header.Group == (int)Protocol.NETv21Msg.Group.FWUpdate)
				{
					Protocol.NETv21Msg.Command command = (Protocol.NETv21Msg.Command)m.Header.Command;
					switch (command)
					{
						case Protocol.NETv21Msg.Command.FWUpdWriteInit:
						case Protocol.NETv21Msg.Command.FWUpdWriteData:
						case Protocol.NETv21Msg.Command.FWUpdWriteComplete:
						case Protocol.NETv21Msg.Command.FWUpdAbort:
							if (_upgrader.Running)
							{
								_upgrader.RxMsg(m);
							}
							break;
						default:
							OnErrorResponse(m, Protocol.Msg.ParseError.RxUnrequestedMsg, null);
							break;
					}
				}
				else
				{
					OnErrorResponse(m, Protocol.Msg.ParseError.RxUnrequestedMsg, null);
				}
			}

			return handled;
		}

		private bool DecodeRxMsg(Protocol.NETv21Msg msg, out bool raiseEvt)
		{
			bool ok = true;
			raiseEvt = true;

			Protocol.NETv21Msg.Group group = (Protocol.NETv21Msg.Group)msg.Header.Group;
			switch (group)
			{
				case Protocol.NETv21Msg.Group.CommonModuleControl:

					Protocol.NETv21Msg.Command command = (Protocol.NETv21Msg.Command)msg.Header.Command;
					switch (command)
					{
						case Protocol.NETv21Msg.Command.JumpToLBoot:
							break;
						case Protocol.NETv21Msg.Command.ResetSystem:
							break;
						case Protocol.NETv21Msg.Command.ConfirmReset:
							break;
						case Protocol.NETv21Msg.Command.Blink:
							break;
						case Protocol.NETv21Msg.Command.ReadFwMain:
							_verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.BBOX,
								 true, 0);
							break;
						case Protocol.NETv21Msg.Command.ReadWho:
							break;
						default:
							ok = false;
							break;
					}
					break;

				case Protocol.NETv21Msg.Group.FWUpdate:

					Protocol.NETv21Msg.Command commandLera = (Protocol.NETv21Msg.Command)msg.Header.Command;
					switch (commandLera)
					{
						case Protocol.NETv21Msg.Command.FWUpdWriteInit:
						case Protocol.NETv21Msg.Command.FWUpdWriteData:
						case Protocol.NETv21Msg.Command.FWUpdWriteComplete:
							if (_upgrader.Running)
							{
								_upgrader.RxMsg(msg);
							}
							else
							{
								ok = false;
							}
							break;
						default:
							ok = false;
							break;
					}
					break;

				case Protocol.NETv21Msg.Group.FWUpdateSession:
					break;
				case Protocol.NETv21Msg.Group.NetworkReflection:
					break;
				default:
					ok = false;
					break;
			}

			return ok;
		}
		#endregion

		#region Message sending

		public void SendCmd_ReadWho()
		{
			((NetV2CmdSender)(_sender as NetV21CmdSender)).SendCmd_ReadWho();
		}

		#endregion

		#region Internal behaviour

		protected override void ExecBrowse()
		{
			bool ok = true;

			if (_browseData.Mode != WDevice.BrowsingMode.OnlyGroup)
			{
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
				_sender = new NetV21CmdSender(value, _ad[0], _endianness, false);
			}
		}

		#endregion

		#region Attributes

		private Netv21FwUpgrader _upgrader;

		#endregion
	}
}
