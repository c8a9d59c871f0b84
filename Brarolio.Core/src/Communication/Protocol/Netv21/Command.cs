/*
 * Lists the command codes of the Netv21 protocol, grouped by name prefix, with numbering
 * restarting at 0 for each prefix so that many members share one value; a code alone therefore
 * does not tell which command it is.
 */
namespace Brarolio.Core.Communication.Protocol.Netv21
{
	/// <summary>
	/// Supported commands
	/// </summary>
	public enum Command
	{
		/// <summary>
		/// System_ codes run without gaps from 0 to 18, and System_Open equals Bootloader_Read,
		/// Control_Autostatus and every other prefix's 0, so comparing two Command values cannot
		/// tell their prefixes apart.
		/// </summary>
		System_Open                     = 0,
		System_Close                    = 1,
		System_Id                       = 2,
		System_Serial                   = 3,
		System_ProdName                 = 4,
		System_Who                      = 5,
		System_Password                 = 6,
		System_AppVer                   = 7,
		System_BootVer                  = 8,
		System_Echo                     = 9,
		System_Status                   = 10,
		System_Status_Ext               = 11,
		System_Error                    = 12,
		System_Event                    = 13,
		System_Reset                    = 14,
		System_Config                   = 15,
		System_Log                      = 16,
		System_Console                  = 17,
		System_Ping                     = 18,

		Bootloader_Read                 = 0,
		Bootloader_Erase                = 1,
		Bootloader_Write                = 2,

		Control_Autostatus              = 0,
		Control_Blink                   = 1,
		Control_Save                    = 2,
		Control_SaveAll                 = 3,
		Control_ScanStart               = 4,
		Control_ScanStop                = 5,
		Control_CalTone                 = 6,
		Control_ActCode                 = 7,
		Control_TunedCh                 = 8,
		Control_ScanGrStart				= 9,

		Plm_CommunicationTimeout        = 0,
		Plm_Communication               = 1,
		Plm_GetDevices                  = 2,
		Plm_Discovery                   = 3,
		Plm_DiscoveryMode               = 4,
		Plm_DiscoveryInfo               = 5,
		Plm_DeviceInfo                  = 6,
		Plm_ClearMemory					= 7,

		Prs_Enum                        = 0,
		Prs_GetInfo                     = 1,
		Prs_Save                        = 2,
		Prs_Load                        = 3,
		Prs_Name                        = 4,
		Prs_Clear                       = 5,
		Prs_Factory                     = 6,
		Prs_ClearAll                    = 7,

		Net_Timeout                     = 0,
		Net_Retries                     = 1,
		Net_Bridge                      = 2,

		DataList_Ver                    = 0,
		DataList_Data                   = 1,
		/// <summary>
		/// DataList codes 2 to 4 have no DataList_ member, yet a cast such as (Command)3 is still
		/// valid and equals System_Serial and Plm_Discovery.
		/// </summary>
		DataList_Notify                 = 5,

		/// <summary>
		/// ChannelMemmory_ codes 0 to 2 carry the same values as Net_Timeout to Net_Bridge.
		/// </summary>
		ChannelMemmory_Ch				= 0,
		ChannelMemmory_Gr				= 1,
		ChannelMemmory_Gr_Full			= 2,
	}
}
