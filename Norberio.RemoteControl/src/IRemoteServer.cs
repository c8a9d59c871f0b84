/*
 * Defines a duplex WCF contract: a session-based server offers remotable devices to clients and
 * pushes device data and state changes back through a callback interface. One enum gives the
 * control level a client is granted, the other the level a local device allows, including
 * password-required variants.
 */
using System.ServiceModel;
using static Norberio.Physical.CommMgr;

namespace Norberio.RemoteControl
{
	/// <summary>
	/// Values are set explicitly, so their numbers stay fixed even if members are reordered.
	/// </summary>
	public enum SlaveControlMode
	{
		None = 0,
		Monitoring = 1,
		Control = 2,
		CustomControl = 3
	}

	/// <summary>
	/// Values here are implicit from zero, so reordering members changes the numbers they carry.
	/// </summary>
	public enum MasterControlAllowedMode
	{
		None,
		Monitoring,
		MonitoringControlPswReq,
		MonitoringControl,
		MonitoringCustomControlPswReq,
		MonitoringCustomControl
	}

	// Callback contract - used to send notification REMOTE -> LOCAL
	public interface IRemoteClientCallback
	{
		/// <summary>
		/// One-way callbacks return nothing to the server, so delivery failures on the client are
		/// not reported back.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void DataReceived(string deviceUniqueId, byte[] msg);

		[OperationContract(IsOneWay = true)]
		void LocalDeviceDisconnected(string deviceUniqueId, bool connectionLost);

		[OperationContract(IsOneWay = true)]
		void LocalDeviceChangedControlMode(string deviceUniqueId, MasterControlAllowedMode mode);
	}

	// Main contract
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IRemoteClientCallback))]
	public interface IRemoteServer
	{
		/// <summary>
		/// Two-way operations make the caller wait for the server's reply.
		/// </summary>
		[OperationContract(IsOneWay = false)]
		bool Connect(string clientIP);

		[OperationContract(IsOneWay = true)]
		void Disconnect(string clientIP);

		[OperationContract(IsOneWay = false)]
		RemotableDevicesCollection GetRemotableDevices();

		[OperationContract(IsOneWay = false)]
		bool ConnectToDevice(string clientIP, string machineName, string userName, string deviceUniqueId, string password = "");

		[OperationContract(IsOneWay = false)]
		bool DisconnectFromDevice(string clientIP, string deviceUniqueId);

		/// <summary>
		/// Unlike the other device operations, this takes no client address and is one-way, so the
		/// caller gets no result or error.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void SendCommand(string deviceUniqueId, byte[] data, TxPriorityLevel priority);

		[OperationContract(IsOneWay = false)]
		SlaveControlMode GetAllowedSlaveControlMode(string clientIP, string deviceUniqueId);

		[OperationContract(IsOneWay = false)]
		bool ApplyControlPassword(string clientIP, string deviceUniqueId, string password);
	}
}
