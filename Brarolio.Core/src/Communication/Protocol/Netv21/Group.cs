namespace Brarolio.Core.Communication.Protocol.Netv21
{
	/// <summary>
	/// Received command can belong to different groups. Group is in first three bits MSB of received command.
	/// </summary>
	public enum Group
	{
		/// <summary>
		/// System to Net take 0 to 5 from their order; DataList and ChannelMemmory are set
		/// explicitly and lie outside that run.
		/// </summary>
		System,
		Bootloader,
		Control,
		Plm,
		Prs,
		Net,
		DataList = 0x40,
		ChannelMemmory = 0x41
	}
}
