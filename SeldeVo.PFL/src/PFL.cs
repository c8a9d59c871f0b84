/*
 * Drives a rack device over the NETv21 protocol: PFL owns the connection and remote-control state,
 * and Proc turns incoming messages into cached device state and queues outgoing commands. Bytes
 * from a remote link go through RemoteDataRecevied into Proc.HandleRxMsg. There, positive replies
 * are decoded locally first, then by the base processor, and otherwise reported as unhandled.
 * Bootloader replies go to the firmware upgrader while it runs. Whenever the parent is remotable,
 * every received message is also relayed to RemoteServer. Setting the master or slave control mode
 * registers or releases the device with RemoteServer, and browsing queues the open, status, config
 * and who commands in a set order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Transport;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Tibbo;
using Norberio.RemoteControl;
using static SeldeVo.WDevice;

namespace SeldeVo.PFL
{
	using Log = Norberio.Common.Log;

	//*************************************************************************

	public class PFL : ConnectionDevice, INetIfSupported, IRemotableDevice
	{
		//---------------------------------------------------------------------

		private MasterControlAllowedMode _masterControlMode;
		/// <summary>
		/// Stays None until set through SlaveControlMode, which also keeps ControlledBySlaveManager
		/// in step.
		/// </summary>
		private SlaveControlMode _slaveControlMode;
		private string _slaveInputPassword;

		//---------------------------------------------------------------------

		public PFL(Device model)
			: base()
		{
			// Starts as an empty string, not null, so SlaveInputPassword can be read before
			// anything is assigned.
			_slaveInputPassword = "";

			// The processor is assigned and its browse event wired before InitMainProcessor is
			// called, so that call finds _mainProc in place.
			_mainProc = new Proc(this, model);
			_mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
			base.InitMainProcessor();

			_family = WDevice.Family.NORBERIO_RACK;
		}

		

		//---------------------------------------------------------------------

		#region INetIfSupported interface methods

		public INetIfDevice GetNetIfDevice
		{
			// Each read builds a new manager that allows only subnet mask and gateway edits and
			// flags that a reboot is needed afterwards.
			get { return new TibboMgr() { EditableParmeters = EditableParmeters.SubnetMask | EditableParmeters.Gateway, IsRebootRequired = true }; }
		}

		#endregion

		//---------------------------------------------------------------------

		public MasterControlAllowedMode MasterControlMode
		{
			get { return _masterControlMode; }
			set
			{
				// Acts only on a real change, so assigning the current mode again makes no
				// RemoteServer call and raises no event.
				if (_masterControlMode != value)
				{
					_masterControlMode = value;

					// Any mode other than None registers the device with RemoteServer under that
					// mode, while None disconnects it; the property event fires only after
					// RemoteServer has been told.
					if (_masterControlMode != MasterControlAllowedMode.None)
					{
						RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
					}
					else
					{
						RemoteServer.Instance.LocalDeviceDisconnected(this, false);
					}

					OnPropertyChanged("MasterControlMode");
				}
			}
		}

		public SlaveControlMode SlaveControlMode
		{
			get { return _slaveControlMode; }
			set
			{
				if (_slaveControlMode != value)
				{
					_slaveControlMode = value;
					// Derived from the mode: true for every mode except None.
					ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;
					
					OnPropertyChanged("SlaveControlMode");
				}
			}
		}

		public bool RemoteControlled { get; set; }

		public bool ControlledBySlaveManager { get; private set; }

		//---------------------------------------------------------------------

		public void RemoteDataRecevied(byte[] data)
		{
			// Parses the whole array as one NETv21 message and hands it to the processor exactly
			// as a locally received reply would be.
			var msg = new NETv21Msg(data, data.Length);

			if (msg is Msg)
			{
				_mainProc.HandleRxMsg(msg);
			}
		}

		public void RemoteConnectionOpened(Sender sender)
		{
			// The protocol is set on the sender before it reaches the processor, whose Sender
			// setter wraps it in a new NETv21 command sender, so each opened connection replaces
			// the previous command sender.
			sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
			_mainProc.Sender = sender;

			// Set before OnRemoteConnectionOpened runs, so handlers of that event already see
			// IsPortOpened as true for a proxy device.
			IsConnectedThroughSlaveManager = true;

			OnRemoteConnectionOpened();
		}

		public void RemoteConnectionClosed()
		{
			// Cleared before the closed event, so handlers see the port as closed.
			IsConnectedThroughSlaveManager = false;

			OnConnectionClosed(this, EventArgs.Empty);
		}

		public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
		{
			//add the encoding scheme for the NETv2 protocol
			if (_devConnMgr.IsPortOpened) _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv21), priority);
		}

		public IPAddress MasterManagerIp { get; set; }

		public string SlaveInputPassword { get => _slaveInputPassword; set => _slaveInputPassword = value; }

		public override bool IsPortOpened
		{
			get
			{
				// A remote proxy has no local port, so its open state comes from the slave-manager
				// link instead of the connection manager.
				if (IsRemoteDeviceProxy)
				{
					return IsConnectedThroughSlaveManager;
				}

				return _devConnMgr.IsPortOpened;
			}
		}
		//---------------------------------------------------------------------
	}

	//*************************************************************************

	public class Proc : Processor, IFwUpdateDevice, ILiveControl
	{
		//---------------------------------------------------------------------

		private Netv21FwUpgrader _upgrader;

		//---------------------------------------------------------------------

		#region Properties

		public AutoStatus AutoStatus { get; private set; }
		public Errors Errors { get; private set; }
		public Events Events { get; private set; }
		public String MacAddress { get; private set; }

		#endregion

		/// <summary>
		/// The base processor is built for NETv21 with the address array {0}, no device memories
		/// and little-endian byte order.
		/// </summary>
		public Proc(WDevice device, WDevice.Device model)
			: base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, model)
		{
			// Autostatus decoding uses the processor's endianness.
			AutoStatus = new AutoStatus(_endianness);
			Errors = new Errors();
			Events = new Events();
			_upgrader = new Netv21FwUpgrader(this);
		}

		//---------------------------------------------------------------------
		//	Core : receiver
		//---------------------------------------------------------------------

		public override bool HandleRxMsg(Msg msg)
		{
			// bDone starts false, so a reply is reported as handled only when some decoder accepts
			// it.
			bool bDone = false, raiseEvt = true;
			NETv21Msg m = msg as NETv21Msg;

			// Positive replies are tried in three steps: local decode, then base decode, then an
			// UNHANDLED_CMD report. An exception in either decoder is logged under the device's
			// commercial name and reported instead, leaving bDone false.
			if (NetMsg.IsPositiveResponse(m.ResponseCode))    //messages with response set to 0 and don't have payload
			{
				try
				{
					bDone = DecodeRxMsg(m, out raiseEvt);
					if (!bDone)
						bDone = base.HandleRxMsg(m);
					if (!bDone)
						OnErrorResponse(m, Msg.ParseError.UNHANDLED_CMD, null);
					else
						if (raiseEvt)
						OnDataChanged((NETv21Msg.Group)m.Header.Group, (NETv21Msg.Command)m.Header.Command);
				}
				catch (MsgPayloadSizeException exc)
				{
					Log.TraceException(exc, WDevice.GetCommercialName(_device.DeviceModel));
					OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, exc);
				}
				catch (Exception exc)
				{
					Log.TraceException(exc, WDevice.GetCommercialName(_device.DeviceModel));
					OnErrorResponse(m, Msg.ParseError.RAISED_EX, exc);
				}
			}
			else
			{
				// For negative responses, only the four bootloader commands are passed on, and
				// only while the upgrader runs; other groups and commands are reported as
				// unhandled. This path always returns false.
				switch (((NETv21Msg.Group)m.Header.Group))
				{
					case NETv21Msg.Group.Bootloader:
						switch ((NETv21Msg.Command)m.Header.Command)
						{
							case NETv21Msg.Command.Bootloader_Erase:
							case NETv21Msg.Command.Bootloader_Read:
							case NETv21Msg.Command.Bootloader_Exec:
							case NETv21Msg.Command.Bootloader_Write:
								if (_upgrader.Running)
									_upgrader.RxMsg(m);
								break;
							default:
								OnErrorResponse(m, Msg.ParseError.UNHANDLED_CMD, null);
								break;
						}
						break;
					default:
						OnErrorResponse(m, Msg.ParseError.UNHANDLED_CMD, null);
						break;
				}

			}

			// Runs after either path, so a remotable parent relays every received message, handled
			// or not.
			if (Parent is IRemotableDevice)
				RemoteServer.Instance.DeviceReceivedData(Parent, msg);

			return bDone;
		}

		//---------------------------------------------------------------------

		private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
		{
			// Returns true when this method consumed the message. False lets HandleRxMsg try the
			// base processor.
			bool bDone = true;
			raiseEvt = true;

			switch ((NETv21Msg.Group)msg.Header.Group)
			{
				case NETv21Msg.Group.System:
					switch ((NETv21Msg.Command)msg.Header.Command)
					{
						// A product-name reply needs no stored data here but still counts as
						// handled.
						case NETv21Msg.Command.System_ProdName: //it is the reply to the device that is not in boot loader mode and should provide the running product ver
							break;
						case NETv21Msg.Command.System_AppVer:
							// The version format is chosen from the payload size, so replies of
							// different lengths decode into the matching layout.
							_verMain = Version.CreateFromPayload(false, msg.Payload, 0, Device.PFL, true, Version.GetFormatFromSize(msg.PayloadSize, 1));
							break;

						case NETv21Msg.Command.System_Error:
							// Error reports are ignored while the bootloader runs, and an empty
							// payload is skipped.
							if (!_node.Who.IsBLRunning)
								if (msg.PayloadSize >= 1)
								this.Errors.SetFromPayload(msg.Payload, 0);
							break;
						case NETv21Msg.Command.System_Event:
							if (msg.PayloadSize >= 1)
							{
								this.Events.SetFromPayload(msg.Payload, 0);
								// When the device reports it powered on (as after a firmware
								// update), the extended status is read again so the cached state
								// matches the device.
								if (this.Events.Codes.Contains(Events.Code.PWR_ON))
								{
									BrowseMain(false);
								}
							}
							break;

						case NETv21Msg.Command.System_Who:
							// ExecBrowse does not queue ReadWho in the antenna modes, so here a
							// who reply received while browsing in those modes queues another
							// ReadWho.
							if (BrowseData.Browsing)
							{
								switch (_browseData.Mode)
								{
									case BrowsingMode.WITH_ANTENNA:
									case BrowsingMode.SPECTRUM_WITH_ANTENNA:
										SendCmd_ReadWho();
										break;
								}
							}
							// The base processor stores the who data.
							bDone = false;
							break;

						default:
							bDone = false;
							break;
					}
					break;

				case NETv21Msg.Group.Control:
					switch ((NETv21Msg.Command)msg.Header.Command)
					{
						// A save acknowledgement changes no state but counts as handled.
						case NETv21Msg.Command.Control_Save:
							break;
						case NETv21Msg.Command.Control_Autostatus:
							// Unlike the error and event replies, the payload length is not
							// checked before decoding.
							this.AutoStatus.SetFromPayload(msg.Payload, 0);
							break;
						default:
							bDone = false;
							break;
					}
					break;

				case NETv21Msg.Group.Bootloader:
					switch ((NETv21Msg.Command)msg.Header.Command)
					{
						case NETv21Msg.Command.Bootloader_Erase:
						case NETv21Msg.Command.Bootloader_Read:
						case NETv21Msg.Command.Bootloader_Exec:
						case NETv21Msg.Command.Bootloader_Write:
							// When no upgrade is running, a bootloader reply falls through to the
							// base processor.
							if (_upgrader.Running)
								_upgrader.RxMsg(msg);
							else
								bDone = false;
							break;
						default:
							bDone = false;
							break;
					}
					break;

				default:
					bDone = false;
					break;
			}

			return bDone;
		}

		

		//---------------------------------------------------------------------
		//	Core : emitter
		//---------------------------------------------------------------------

		protected override void ExecBrowse()
		{
			// Open is sent before the base browse. In SETUP mode it is sent again after it.
			SendCmd_Open(_browseData.Password, "");

			base.ExecBrowse();

			switch (_browseData.Mode)
			{
				case BrowsingMode.SETUP:
					SendCmd_Open(_browseData.Password, "");
					break;
				case BrowsingMode.DEFAULT:				
					// With no known product version, the mode is switched to UPGRADE and only the
					// config is read. Because the mode has changed, the second switch below still
					// queues ReadWho. Example: DEFAULT with a null ProductVer sends Open, the base
					// browse, ReadConfig, then ReadWho.
					if (_device.ProductVer == null)
					{
						_browseData.Mode = BrowsingMode.UPGRADE;
						SendCmd_ReadConfig();
					}
					else
					{
						BrowseMain();
						ReadDiagnosticCommon();
					}
					break;
				case BrowsingMode.WITH_ANTENNA:
				case BrowsingMode.SPECTRUM_WITH_ANTENNA:
					SendCmd_ReadConfig();
					break;
			}

			//IMPORTANT: THIS COMMAND NEEDS TO BE RECEIVED (prefferably 2nd) BEFORE THE ConnectionState is set to connected because the message will have the deviceID field populated thus deviceID needs to be ready
			switch (_browseData.Mode)
			{
				// The antenna modes skip ReadWho here; their who request is sent from the
				// who-reply handling in DecodeRxMsg instead.
				case BrowsingMode.WITH_ANTENNA:
				case BrowsingMode.SPECTRUM_WITH_ANTENNA:
					break;
				default:
					SendCmd_ReadWho();
					break;
			}

		}

		//---------------------------------------------------------------------

		private void BrowseMain(bool updateAntennaDevices = true)
		{
			// Queues only an extended-status read at medium priority; it is used both by browsing
			// and when a power-on event is received.
			SendCmd_ReadStatusExt();
		}

		//---------------------------------------------------------------------

		public void SendCmd_ReadWho()
		{
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_ReadWho();
		}

		//---------------------------------------------------------------------

		public void SendCmd_ReadStatusExt()
		{
			((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(CommMgr.TxPriorityLevel.Medium);
		}

		/// <summary>
		/// Like most of the senders below, this casts _sender through NetV21CmdSender to
		/// NetV2CmdSender to reach the NETv2 command, so the cast throws InvalidCastException if
		/// the sender is any other type.
		/// </summary>
		public void SendCmd_ReadStatus()
		{
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.Medium);
		}
		//---------------------------------------------------------------------

		public void SendCmd_ReadErrors()
		{
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_ReadErrors();
		}
		/// <summary>
		/// Asks the device for its event list; the reply is decoded into Events and may trigger an
		/// extended-status read on power-on.
		/// </summary>
		public void SendCmd_ReadEvents()
		{
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_ReadEvents();
		}
		/// <summary>
		/// Used by browsing in the antenna and upgrade paths as well as by callers.
		/// </summary>
		public void SendCmd_ReadConfig()
		{
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_ReadConfig();
		}
		public void SendCmd_ReadAutoStatus()
		{
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_ReadAutoStatus();
		}
		/// <summary>
		/// Disabling autostatus is skipped, with no error, while the device is reached through the
		/// slave manager. Enabling requires a non-zero period: (true, 0) throws, while (false, 0)
		/// is sent normally on a direct link.
		/// </summary>
		public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
		{
			if (!enabled && _device.IsConnectedThroughSlaveManager)
			{
				return;
			}

			if (enabled && ms == 0)
				throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
			((NetV2CmdSender)(NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
		}
		/// <summary>
		/// Uses the NETv21 sender directly, without the NETv2 cast.
		/// </summary>
		public void SendCmd_SaveAllParam()
		{
			((NetV21CmdSender)_sender).SendCmd_SaveAllParams();
		}

		/// <summary>
		/// Passes the code bytes unchanged to the NETv21 sender.
		/// </summary>
		public void SendCmd_WriteActCodeSet(byte[] code)
		{
			((NetV21CmdSender)_sender).SendCmd_WriteActCodeSet(code);
		}

		//---------------------------------------------------------------------

		#region Datalist

		/// <param name="parameter">A Parameter instance (from the class SeldeVo.DataList.Parameter)</param>
		public void SendCmd_DataListReadData(SeldeVo.DataList.Parameter parameter)
		{
			// Each data-list overload below forwards to the matching overload on _sender without
			// any cast, so it works with whatever sender is currently set.
			_sender.SendCmd_DataListReadData(parameter);
		}

		/// <param name="parameter">A Parameter instance (from the class Brarolio.Core.DataList.Parameter)</param>
		public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
		{
			_sender.SendCmd_DataListReadData(parameter);
		}

		/// <param name="parameter">A Parameter instance (from the class SeldeVo.DataList.Parameter)</param>
		/// <param name="value">A string to write</param>
		public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, string value)
		{
			_sender.SendCmd_DataListWriteData(parameter, value);
		}

		/// <param name="parameter">A Parameter instance (from the class Brarolio.Core.DataList.Parameter)</param>
		/// <param name="value">A string to write</param>
		public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
		{
			_sender.SendCmd_DataListWriteData(parameter, value);
		}

		/// <param name="parameter">A Parameter instance (from the class SeldeVo.DataList.Parameter)</param>
		/// <param name="value">A double (typically to write an index) to write</param>
		public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, double value)
		{
			_sender.SendCmd_DataListWriteData(parameter, value);
		}

		/// <param name="parameter">A Parameter instance (from the class Brarolio.Core.DataList.Parameter)</param>
		/// <param name="value">A double (typically to write an index) to write</param>
		public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
		{
			_sender.SendCmd_DataListWriteData(parameter, value);
		}

		/// <param name="parameter">A Parameter instance (from the class SeldeVo.DataList.Parameter)</param>
		/// <param name="data">An array of bytes to write</param>
		public virtual void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, byte[] data)
		{
			_sender.SendCmd_DataListWriteData(parameter, data);
		}

		/// <param name="parameter">A Parameter instance (from the class Brarolio.Core.DataList.Parameter)</param>
		/// <param name="data">An array of bytes to write</param>
		public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
		{
			_sender.SendCmd_DataListWriteData(parameter, data);
		}

		#endregion

		/// <summary>
		/// The base save request is mapped to the NETv21 save-all command.
		/// </summary>
		public override void SaveAllParameters()
		{
			SendCmd_SaveAllParam();
		}


		//---------------------------------------------------------------------

		#region IFwUpdateDevice Members

		public IFwUpdater FwUpdateManager
		{
			// Returns the single upgrader created in the constructor; its Running state decides
			// where bootloader replies go.
			get { return _upgrader; }
		}
		public override Sender Sender
		{
			// Write-only: each assignment wraps the transport sender in a new NETv21 command
			// sender, using the first address byte, the processor endianness and false.
			set { _sender = new NetV21CmdSender(value, _ad[0], _endianness, false); }
		}
		#endregion

		#region ILiveControl Structure

		public void ReadDiagnosticCommon()
		{
			System.Threading.Tasks.Task.Run(() => {
				return;
			});
		}
		#endregion

	}
	//*************************************************************************
}
