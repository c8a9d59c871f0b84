namespace Brarolio.Core.Communication.Protocol.Scp
{
	/// <summary>
	/// Received command can belong to different groups. Group is in first three bits MSB of received command.
	/// </summary>
	public enum Group
	{
		/// <summary>
		/// Value 3 is skipped, so Prs is 4 and Net is 5, which differs from Netv21 in having no
		/// Plm.
		/// </summary>
		System,
		Bootloader,
		Control,
		Prs = 4,
		Net,
		/// <summary>
		/// Scp has no ChannelMemmory group.
		/// </summary>
		DataList = 0x40
	}
}
