namespace Brarolio.Core.DataList
{
	/// <summary>
	/// Connection status with the target
	/// </summary>
	public enum ConnectionStatus
	{
		/// <summary>
		/// No connection
		/// </summary>
		Disconnected,
		/// <summary>
		/// Members take sequential values from their order, so inserting a member renumbers the
		/// rest.
		/// </summary>
		OpeningCommunicationChannel,
		ConnectingToTarget,
		CommunicationOpened,
		Connected,
		ClosingCommunication,
		CommunicationClosed,
		ClosingCommunicationChannel,
		ConnectionLost
	}
}
