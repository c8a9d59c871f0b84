/*
 * Internal contract for sending open, close and identification read commands.
 */
namespace SeldeVo
{
	interface IBaseCmdSender
	{
		void SendCmd_Open(string psw);
		void SendCmd_Close();
		
		void SendCmd_ReadID();
		void SendCmd_ReadSerial();
		void SendCmd_ReadWho();
	}
}
