/*
 * Models the MATF device on top of a main processor (Proc) created in the constructor, and routes
 * its traffic through either the local connection manager or a remote slave-manager connection.
 * The master and slave control modes register or unregister the device with RemoteServer. Virtual
 * child nodes are built from the processor's detected input slots. Settings go to XML as processor
 * config on the root element plus a "UserSettings" child, and they are read back in the same
 * layout.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Norberio.Common.Data;
using SeldeVo.MATF.Data;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Tibbo;
using Norberio.Transport;

#endregion

namespace SeldeVo.MATF
{
	public class MATF : ConnectionDevice, INetIfSupported, INetMaster, IRemotableDevice, IHandleVirtualChildrenDevice, ISettingsDevice
	{
		private MasterControlAllowedMode _masterControlMode;
		
		#region Construction

		public MATF()
		{
			//Set Main Processor
			_mainProc = new Proc(this, Device.MATF);
			// The handler is attached before InitMainProcessor runs, so any browse completion
			// raised from then on reaches OnProcessorBrowseCompleted.
			_mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

			//Init Main Processor
			InitMainProcessor();

			_family = Family.MATF;
		}

		#endregion

		#region INetIfSupported Members

		public INetIfDevice GetNetIfDevice
		{
			get
			{
				// Each read builds a new manager whose editable parameters are DHCP, subnet mask
				// and gateway combined as flags, and it marks such changes as needing a reboot.
				return new TibboMgr
				{
					EditableParmeters = EditableParmeters.Dhcp | EditableParmeters.SubnetMask | EditableParmeters.Gateway,
					IsRebootRequired = true
				};
			}
		}

		#endregion

		#region RemoteControl

		/// <summary>
		/// Send a raw message via CommMgr (use by MasterControl)
		/// </summary>
		internal void SendRawMessage(Msg msg, CommMgr.TxPriorityLevel priority)
		{
			// When there is no connection manager or comm manager, the message is dropped without
			// error.
			if (_devConnMgr != null && _devConnMgr.CommMgr != null)
			{ _devConnMgr.CommMgr.SendMsg(msg, priority); }
		}

		#endregion
		
		#region Public

		public override bool FwCanBeUpdated
		{
			get
			{
				// Firmware updates are offered only over the Ethernet logical port; missing
				// connection data gives false.
				return _devConnMgr.ConnectionData != null && _devConnMgr.ConnectionData.LogicalPort == ConnectionData.LogicPort.Ethernet;
			}
		}

		public List<WDevice> ConnectedDeviceList => (_mainProc as Proc).NetDeviceList;

		public MasterControlAllowedMode MasterControlMode
		{
			get
			{
				return _masterControlMode;
			}
			set
			{
				if (_masterControlMode != value)
				{
					_masterControlMode = value;

					// Every mode except None registers this device with the remote server;
					// switching to None unregisters it. Setting the same value again does
					// nothing.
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

		private SlaveControlMode _slaveControlMode;
		public SlaveControlMode SlaveControlMode
		{
			get
			{
				return _slaveControlMode;
			}
			set
			{
				if (_slaveControlMode != value)
				{
					_slaveControlMode = value;
					// Any nonzero mode value sets ControlledBySlaveManager; only the mode whose
					// underlying value is 0 clears it.
					ControlledBySlaveManager = (uint)_slaveControlMode != 0;
					
					OnPropertyChanged("SlaveControlMode");
				}
			}
		}

		/// <summary>
		/// Determines if the device is remote-controlled through Master Manager
		/// </summary>
		public bool RemoteControlled { get; set; }

		/// <summary>
		/// Indicates if the Device is controlled by internal Slave Manager
		/// </summary>
		public bool ControlledBySlaveManager { get; private set; }

		public void RemoteDataRecevied(byte[] data)
		{
			// The whole buffer, with its full length, is wrapped as one NETv21 message and passed
			// to the processor's receive path.
			var netv21Msg = new NETv21Msg(data, data.Length);
			if(netv21Msg != null)
			{
				_mainProc. HandleRxMsg(netv21Msg);
			}
		}

		public void RemoteConnectionOpened(Sender sender)
		{
			// The sender is forced to NETv21 and becomes the processor's sender, so outgoing
			// processor traffic uses the remote link; the flag set next makes IsPortOpened true
			// for proxies.
			sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
			_mainProc.Sender = sender;
			IsConnectedThroughSlaveManager = true;
			OnRemoteConnectionOpened();
		}

		public void RemoteConnectionClosed()
		{
			IsConnectedThroughSlaveManager = false;
			// The flag is cleared before the closed event is raised, so handlers already see the
			// proxy port as closed.
			OnConnectionClosed(this, EventArgs.Empty);
		}

		public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
		{
			if (_devConnMgr.IsPortOpened)
			{
				// The raw bytes are wrapped in a NETv21 packet; nothing is sent or queued while
				// the port is closed.
				_devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv21), priority);
			}
		}

		#endregion

		public IPAddress MasterManagerIp { get; set; }

		private string _slaveInputPassword;
		public string SlaveInputPassword
		{
			get
			{
				return _slaveInputPassword;
			}
			set
			{
				_slaveInputPassword = value;
			}
		}

		public override bool IsPortOpened
		{
			get
			{
				// A remote proxy has no local port of its own, so it reports the slave-manager
				// connection state instead.
				if (IsRemoteDeviceProxy)
				{
					return IsConnectedThroughSlaveManager;
				}
				else
				{
					return _devConnMgr.IsPortOpened;
				}
			}
		}

		public List<IDeviceVirtualChildNode> VirtualChildrenDevices { get; private set; } = new List<IDeviceVirtualChildNode>();

		public void CreateVirtualChildrenNodes()
		{
			var proc = _mainProc as Proc;

			// The list is rebuilt from scratch, keeping only input slots that are detected and
			// also implement the child-node interface.
			VirtualChildrenDevices.Clear();

			foreach (var input in proc.InputSlots)
			{
				if (input.SlotDetectionState == Data.SlotDetectionState.Detected)
				{
					var node = input as IDeviceVirtualChildNode;
					if (node != null)
					{
						VirtualChildrenDevices.Add(node);
					}
				}
			}
		}

		public void RemoveVirtualChildrenNodes()
		{
			VirtualChildrenDevices.Clear();
		}

		public event EventHandler SettingsWriteCompleted;

		public void SaveDeviceSettings(string fname)
		{
			SaveSettings(fname);
		}

		public void LoadDeviceSettings(string fname)
		{
			try
			{
				LoadSettings(fname);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		protected override void SaveSpecializedSettings(XElement root)
		{
			// Config goes first onto the root, then user settings go into their own child;
			// LoadSpecializedSettings reads them back in the same layout.
			SaveSettingsConfig(root);
			SaveSettingsUser(root);
		}

		protected override void LoadSpecializedSettings(XElement root)
		{
			var proc = MainProcessor as Proc;

			try
			{
				proc.NodeLoadConfig(root);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			try
			{
				XElement xmlData = root.Element("UserSettings");
				proc.NodeLoadSettings(xmlData);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void SaveSettingsConfig(XElement root)
		{
			(MainProcessor as Proc).NodeSaveConfig(root);
		}

		private void SaveSettingsUser(XElement root)
		{
			var proc = MainProcessor as Proc;
			// The element is attached to the root before it is filled, so whatever
			// NodeSaveSettings writes before throwing stays in the tree.
			XElement xmlSettings = new XElement("UserSettings");
			root.Add(xmlSettings);

			try
			{
				proc.NodeSaveSettings(xmlSettings);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Builds a map from parameter to its stored value out of UserSettings/DataList/Parameter
		/// elements; a missing section yields an empty map.
		/// </summary>
		private Dictionary<IParameter, SettingsData> LoadUserSettings(XElement root)
		{
			var proc = MainProcessor as Proc;

			var data = new Dictionary<IParameter, SettingsData>();

			XElement xmlSettings = root.Element("UserSettings");

			if (xmlSettings != null)
			{
				try
				{
					var xmlData = xmlSettings.Element("DataList");
					if (xmlData != null)
					{
						foreach (var dataEl in xmlData.Elements("Parameter"))
						{
							try
							{
								uint addr;
								string str = dataEl.Attribute("Address").Value;

								// For example, "0x1A" becomes "1A" and parses as 26; "1A" without
								// the prefix also parses as 26, and the parse ignores culture.
								if (str.StartsWith("0x"))
								{ str = str.Substring(2); }

								if (uint.TryParse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out addr))
								{
									// The first parameter with a matching address is used; an
									// unmatched address skips the element.
									var param = proc.Parameters.FirstOrDefault(x => x.Value != null && x.Value.Address == addr).Value;
									if (param != null)
									{
										SettingsData settingsData;

										var stringValue = dataEl.Attribute("Value").Value;
										var numericValueAttribute = dataEl.Attribute("NumericValue");

										int numericValue;
										// A missing or non-integer NumericValue is stored as -1.
										if (numericValueAttribute != null && int.TryParse(numericValueAttribute.Value, out numericValue))
										{
											settingsData = new SettingsData(stringValue, numericValue);
										}
										else
										{
											settingsData = new SettingsData(stringValue, -1);
										}

										// A second entry for the same parameter throws here and is
										// swallowed below, so the first entry wins; a missing
										// Address or Value attribute is skipped the same way.
										data.Add(param, settingsData);
									}
								}
							}
							catch (Exception) { }
						}
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return data;
		}
	}
}
