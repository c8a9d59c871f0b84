/*
 * Models the ASCII command packets sent to a device and the replies that come back, both carried
 * as UDP messages. An outgoing packet is built by CreateMsg as one command letter followed by an
 * ASCII parameter string, such as a SettingsID code. A received packet is wrapped by passing a
 * UdpMsg to a constructor, which reuses its IP, data and size. On both sides the first byte is
 * read as the command or response code and the remaining bytes as the parameter text. Both getters
 * throw when the data is null or empty.
 */
using System;
using System.Text;
using Norberio.Protocol;
using Norberio.Tibbo.Properties;


namespace Norberio.Tibbo
{
    public class TibboTxMsg : UdpMsg
    {
        /// <summary>
        /// Two-letter setting codes placed in the parameter text to name a device setting.
        /// </summary>
        public class SettingsID
        {
            //OWNER NAME  
            public const string OWNER = "ON";

            //DEVICE NAME
            public const string DEVICE = "DN";

            //MAC ADDRESS
            public const string MAC = "FE";

            //UseDHCP
            public const string DHCP = "DH";

            //IP ADDRESS
            public const string IP = "IP";
            
            //SOCKET PORT
            public const string PORT = "PN";

            //GATEWAY ADDRESS
            public const string GATEWAY = "GI";

            //SUBNET_MASK
            public const string NETMASK = "NM";
        }

        /// <summary>
        /// Each value is the ASCII code of the single letter that starts an outgoing packet.
        /// </summary>
        public enum Cmd
        {
            LOGIN                       = 0x4c,     //L
            LOGOUT                      = 0x4f,     //O
            REBOOT                      = 0x45,     //E
            INIT                        = 0x49,     //I
            SET_SETTINGS                = 0x53,     //S
            GET_SETTINGS                = 0x47,     //G
            PARAMETER                   = 0x50,     //P
            ECHO                        = 0x58,     //X
            STATUS                      = 0x55,     //U
            BUZZ                        = 0x42,     //B
            RESET_OVERFLOW_FLAGS        = 0x52,     //R
            ASSIGN_IP_AD                = 0x41,     //A
            SELECT_IN_BROADCAST_MODE    = 0x57,     //W
            GET_FW_VER                  = 0x56,     //V
            /// <summary>
            /// Shares byte 0x4E with SET_PROGRAMMING_REQ_FLAG, so a received 0x4E cannot tell the
            /// two apart.
            /// </summary>
            JUMP_TO_NET_LOADER          = 0x4e,     //N
            SET_PROGRAMMING_REQ_FLAG    = 0x4E,     //N
            RESET_UPLOAD_PROCESS        = 0x51,     //Q
            UPLOAD_DATA_BLOCK           = 0x44,     //D
            CABLE_STATUS                = 0x43,     //C
            GET_MY_IP                   = 0x54,     //T
            NOTIFICATION_MSG            = 0x4a,     //J
        }

        

        public Cmd CmdCode
        {
            get
            {
                if (Data != null && Data.Length >= 1)
                {
                    // Any byte is cast without a check, so an unknown letter gives a value outside
                    // the named members.
                    return (Cmd)Data[0];
                }
                else
                    throw new Exception(Resources.IDS_NULL_CMD_DATA);
            }
        }

        public string Parameters
        {
            get
            {
                if (Data != null && Data.Length >= 1)
                {
                    // ASCII decoding maps each byte to one character, so dropping the first
                    // character removes exactly the command byte; a one-byte packet yields an
                    // empty string.
                    return Encoding.ASCII.GetString(Data).Substring(1);
                }
                else
                    throw new Exception(Resources.IDS_NULL_PARAM_DATA);
            }
        }

        private TibboTxMsg()
            : base()
        {

        }

        internal TibboTxMsg(UdpMsg msg)
            : base(msg.IP, msg.Data, msg.Size)
        {
            
        }

        /// <summary>
        /// Builds the payload as the command letter plus the parameter, so GET_SETTINGS with "IP"
        /// gives the bytes of "GIP".
        /// </summary>
        internal static TibboTxMsg CreateMsg(Cmd cmd, string param)
        {
            TibboTxMsg tibMsg = new TibboTxMsg();
            string strCmd = "";
            strCmd += ((char)cmd);
            strCmd += param;
            // ASCIIEncoding replaces each character outside ASCII with one '?' byte.
            tibMsg.Data = new ASCIIEncoding().GetBytes(strCmd);
            return tibMsg;
        }

        internal static TibboTxMsg CreateMsg(byte[] data)
        {
            TibboTxMsg tibMsg = new TibboTxMsg();
            tibMsg.Data = data;
            return tibMsg;
        }

        internal static TibboTxMsg CreateMsg(Cmd cmd)
        {
            return CreateMsg(cmd, "");
        }
    }

    public class TibboRxMsg : UdpMsg
    {
        /// <summary>
        /// Single-letter status codes that start a reply, read by ResponseCode.
        /// </summary>
        public enum RespCode
        {
            OK      =0x41,
            Error   =0x43,
            Rejected=0x52,
            Denied  =0x44,
            Failed  =0x46,
            BadSequence =0x42,
            OutOfRange =0x4f,
            InvalidCrC = 0x49//invalid or corrupt crc
        }

        

        private TibboRxMsg()
            : base()
        {

        }

        public TibboRxMsg(UdpMsg msg)
            : base(msg.IP, msg.Data, msg.Size)
        {
        }

        public RespCode ResponseCode
        {
            get 
            {
                if (Data != null && Data.Length >= 1) 
                {
                    // Same unchecked cast as CmdCode, so an unlisted byte still converts.
                    return (RespCode) Data[0];
                }
                else
                    throw new Exception(Resources.IDS_NULL_CMD_DATA);
            }
        }

        public string Parameters
        {
            get
            {
                if (Data != null && Data.Length >= 1)
                {
                    return Encoding.ASCII.GetString(Data).Substring(1);
                }
                else
                    throw new Exception(Resources.IDS_NULL_PARAM_DATA);
            }
        }

    }
}
