/*
 * Builds and parses the datagrams exchanged with the devices. Every message starts with an 8-byte
 * header: four magic bytes, a 2-byte command and a 2-byte payload length, with both numbers
 * written high byte first on a little-endian host. DigiTxMsg's static creators fill in the header
 * through SetHeader, then append payloads in a fixed order: address bytes, MAC bytes and a
 * length-prefixed password. DigiRxMsg validates the magic and length of an incoming UdpMsg on
 * construction and reads its reply code. GetParamters then walks the payload as opcode, length and
 * value records and returns them as text keyed by opcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Norberio.Protocol;

namespace Norberio.Digi
{
   #region Abstract base class
    public abstract class DigiMsg: UdpMsg
    {
        #region Constants
        /// <summary>
        /// Validate compares this with the first four received bytes; DigiTxMsg writes the same
        /// four characters from its own byte array.
        /// </summary>
        protected const String MAGIC = "DIGI";
        protected const int PREAMBLE_SIZE = 4;
        protected const int CMD_SIZE = 2;
        protected const int LENGTH_SIZE = 2;

        /// <summary>
        /// Header size of 8 bytes; a message's length field counts only the payload bytes after the
        /// header.
        /// </summary>
        protected const int MSG_MIN_SIZE = PREAMBLE_SIZE + CMD_SIZE + LENGTH_SIZE;
        #endregion

        #region Constructors
        protected DigiMsg()
        {
        }

        /// <summary>
        /// Passes the received message's IP, Data and Size to the UdpMsg base.
        /// </summary>
        internal DigiMsg(UdpMsg msg):
            base(msg.IP, msg.Data, msg.Size)
        {
        }
        #endregion
    }
    #endregion

    #region Tx Msg
    /// <summary>
    /// Outgoing requests, made either by the static Create methods or by wrapping a UdpMsg that was
    /// already sent.
    /// </summary>
    public class DigiTxMsg: DigiMsg
    {
        #region Constants and static members
        // Tx magic bytes
        private static byte[] _preamble = new byte [] {(byte)'D', (byte)'I', (byte)'G', (byte)'I'};

        /// <summary>
        /// Request codes are odd; each DigiRxMsg.Code reply value is the matching request value
        /// plus one.
        /// </summary>
        public enum Code : int
        {
            CONF_REQ = 0x0001,
            SET_ADDR = 0x0003,
            REBOOT = 0x0005,
            DHCP = 0x0007,
            SET_WL = 0x0009,
            COUNTRY_LIST_REQ = 0x000b
        }

        #endregion

        #region Constructors
        private DigiTxMsg():base()
        {
        }

        internal DigiTxMsg(UdpMsg msg):
            base(msg)
        {
        }
        #endregion

        #region MSG creation methods

        /// <summary>
        /// Writes the 8-byte header into the front of data, which must therefore be at least 8
        /// bytes long. BitConverter returns bytes in host order, so swapping the indices puts the
        /// high byte first on a little-endian host. For example, REBOOT 0x0005 becomes 0x00,0x05 at
        /// offsets 4 and 5, and a length of 10 becomes 0x00,0x0A at offsets 6 and 7.
        /// </summary>
        static internal void SetHeader(byte[] data, Code cmd, UInt16 length)
        {
            // Write preamble
            for (int i = 0; i < PREAMBLE_SIZE; i++)
            {
                data[i] = _preamble[i];
            }

            // Write cmd
            byte[] arrBin   = BitConverter.GetBytes((UInt16)cmd);
            data[4] = arrBin[1];
            data[5] = arrBin[0];

            // Write length
            arrBin = BitConverter.GetBytes(length);
            data[6] = arrBin[1];
            data[7] = arrBin[0];
        }

        internal static DigiTxMsg CreateConfReq(String macAd)
        {
            DigiTxMsg ret = new DigiTxMsg();
            // The header plus 6 payload bytes makes 14 bytes in all; the length field says 6.
            int size = MSG_MIN_SIZE + 2 + 4;
            byte[] data = new byte[size];
                        
            SetHeader(data, Code.CONF_REQ, 6);
            
            // Each dot-separated field becomes one byte, starting at offset 8. More than six
            // fields run past the array, and fewer leave trailing zeros. A field above 255, or one
            // that is not a number, makes Convert.ToByte throw.
            String[] splits = macAd.Split(new char[] {'.'});
            for (int i = 0; i < splits.Length; i++)
            {
                data[8 + i] = Convert.ToByte(splits[i]);
            }

            ret.Data = data;
            return ret;
        }

        internal static DigiTxMsg CreateChangeIpAddr(String newIpAddr, String newSubMask, String newDefGateway,  String macAd, String Password)
        {
            DigiTxMsg ret = new DigiTxMsg();

            // The payload is three 4-byte IPv4 addresses (12 bytes), a 6-byte MAC, one
            // password-length byte and the password. For the password abc that is 6+12+1+3 = 22
            // bytes, so the array is 30 bytes.
            Int16 dataLen = (Int16)(6 + 12 + Password.Length + 1);
            int size = MSG_MIN_SIZE + dataLen;
            byte[] data = new byte[size];

            // offset counts the payload bytes written, and 8 is added to every index to skip the
            // header. The fields go in this order: IP, subnet mask, gateway, MAC, password length,
            // password.
            Int16 offset = 0;
            SetHeader(data, Code.SET_ADDR, (UInt16)dataLen);

            // An IPv6 address string has no dots and fails in Convert.ToByte, so these addresses
            // must be IPv4.
            String[] splits = newIpAddr.Split(new char[] { '.' });
            for (int i = 0; i < splits.Length; i++)
            {
                data[8 + offset++] = Convert.ToByte(splits[i]);
            }

            splits = newSubMask.Split(new char[] { '.' });
            for (int i = 0; i < splits.Length; i++)
            {
                data[8 + offset++] = Convert.ToByte(splits[i]);
            }

            splits = newDefGateway.Split(new char[] { '.' });
            for (int i = 0; i < splits.Length; i++)
            {
                data[8 + offset++] = Convert.ToByte(splits[i]);
            }

            splits = macAd.Split(new char[] { '.' });
            for (int i = 0; i < splits.Length; i++)
            {
                data[8 + offset++] = Convert.ToByte(splits[i]);
            }

            // One length byte comes before the password, and each password character is stored as
            // the low 8 bits of its code.
            data[8 + offset++] = (byte)Password.Length;

            for (int i = 0; i < Password.Length; i++)
            {
                data[8 + offset++] = (byte)Password[i];
            }

            ret.Data = data;
            return ret;
        }

        internal static DigiTxMsg CreateReboot(String macAd, String Password)
        {
            DigiTxMsg ret = new DigiTxMsg();
            
            // The payload is the 6-byte MAC, a length byte and the password; the password abc
            // gives 6+1+3 = 10 bytes and an 18-byte array.
            Int16 dataLen = (Int16)(6 + Password.Length + 1);
            int size = MSG_MIN_SIZE + dataLen;
            byte[] data = new byte[size];

            Int16 offset = 0;
            SetHeader(data, Code.REBOOT, (UInt16)dataLen);

            // Same MAC and length-prefixed password layout as CreateChangeIpAddr, without the
            // three addresses.
            String[] splits = macAd.Split(new char[] { '.' });
            for (int i = 0; i < splits.Length; i++)
            {
                data[8 + offset++] = Convert.ToByte(splits[i]);
            }

            data[8 + offset++] = (byte)Password.Length;

            for (int i = 0; i < Password.Length; i++)
            {
                data[8 + offset++] = (byte)Password[i];
            }

            ret.Data = data;
            return ret;
        }

        #endregion
    }
    #endregion

    #region Rx Message
    public class DigiRxMsg: DigiMsg
    {
        #region Types and Enumerations
        /// <summary>
        /// Reply codes, as read from bytes 4 and 5 of a received message.
        /// </summary>
        public enum Code : int
        {
            CONF_REQ = 0x0002,
            SET_ADDR = 0x0004,
            REBOOT = 0x0006,
            DHCP = 0x0008,
            SET_WL = 0x000a,
            COUNTRY_LIST_REQ = 0x000c
        }

        /// <summary>
        /// Parameter tags found in the payload; GetParamters reads each tag from a single byte.
        /// </summary>
        public enum OpCode : int
        {
            PAD = 0x0000,        /* Padding */
            MAC = 0x0001,        /* MAC address */
            IPADDR = 0x0002,     /* IP Address */
            SUBMASK = 0x0003,    /* Subnet mask */
            NAME = 0x0004,       /* device name */
            DOMAIN = 0x0005,     /* Domain name */
            HWTYPE = 0x0006,     /* Hardware type */
            HWREV = 0x0007,      /* Hardware revision */
            FEPREV = 0x0008,     /* bootloader revision */
            MSG = 0x0009,        /* Result Message */
            RESULT = 0x000a,     /* Result code */
            GATEWAY = 0x000b,    /* Default gateway */
            ADVIOSRY = 0x000c,   /* Advisory code */
            HWNAME = 0x000d,     /* Hardware name */
            REALPORT = 0x000e,   /* Realport TCP port */
            DNS = 0x000f,        /* DNS servers */
            DHCP = 0x0010,        /* DHCP configuration flags */
            ERRCODE = 0x0011,     /* error code */
            PORT_CNT = 0x0012,    /* number of RealPort ports */
            SECURE_RP = 0x0013,   /* secure option flags for RealPorts */
            VERSION = 0x0014,     /* DIGI_DEVICE protocol version number */
            VENDOR_GUID = 0x0015, /* Device vendor's GUID */
            IF_TYPE = 0x0016,     /* Device net traffic inface type */
            CHALLENGE = 0x0017,   /* DIGI_SAL challenge */
            CAP_PORT = 0x0018, /* Remote key injection port */        
            EDP_DEVID = 0x001a, /* EDP Device ID */
            EDP_ENABLED = 0x001b, /* EDP Feature Enable */
            EDP_URL = 0x001c, /* EDP Host Name */
            WL_SSID = 0x00e0, /* Wireless 802.11 */
            WL_AUTO_SSID = 0x00e1, /* Wireless 802.11 */
            WL_TX_ENH_POWR = 0x00e2, /* Wireless 802.11 */
            WL_AUTH_MODE = 0x00e3, /* Wireless 802.11 */
            WL_ENC_MODE = 0x00e4, /* Wireless 802.11 */
            WL_ENC_KEY = 0x00e5, /* Wireless 802.11 */
            WL_CUR_COUNTRY = 0x00e6, /* Wireless 802.11 */
            WL_COUNTRY_LIST = 0x00e7  /* Wireless 802.11 Country list */            
        }
        #endregion

        #region static data
        /// <summary>
        /// Byte count per opcode; -1 appears for PAD and for text entries such as NAME, DOMAIN,
        /// HWNAME and EDP_URL.
        /// </summary>
        static Dictionary<OpCode, int> _opCodes;

        static DigiRxMsg()
        {
            _opCodes = new Dictionary<OpCode, int>();
            _opCodes.Add(OpCode.PAD, -1);
            _opCodes.Add(OpCode.MAC, 6);
            _opCodes.Add(OpCode.IPADDR, 4);
            _opCodes.Add(OpCode.SUBMASK, 4);
            _opCodes.Add(OpCode.NAME, -1);
            _opCodes.Add(OpCode.DOMAIN, -1);
            _opCodes.Add(OpCode.HWTYPE, 1);
            _opCodes.Add(OpCode.HWREV, 1);
            _opCodes.Add(OpCode.FEPREV, -1);
            _opCodes.Add(OpCode.MSG, -1);
            _opCodes.Add(OpCode.RESULT, 1);
            _opCodes.Add(OpCode.GATEWAY, 4);
            _opCodes.Add(OpCode.ADVIOSRY, 2);
            _opCodes.Add(OpCode.HWNAME, -1);
            _opCodes.Add(OpCode.REALPORT, 2);
            _opCodes.Add(OpCode.DNS, 4);
            _opCodes.Add(OpCode.DHCP, 1);
            _opCodes.Add(OpCode.ERRCODE, 1);
            _opCodes.Add(OpCode.PORT_CNT, 1);
            _opCodes.Add(OpCode.SECURE_RP, 1);
            _opCodes.Add(OpCode.VERSION, 2);
            _opCodes.Add(OpCode.VENDOR_GUID, 2);
            _opCodes.Add(OpCode.IF_TYPE, 1);
            _opCodes.Add(OpCode.CHALLENGE, 14);
            _opCodes.Add(OpCode.CAP_PORT, 2);
            _opCodes.Add(OpCode.EDP_DEVID, 16);
            _opCodes.Add(OpCode.EDP_ENABLED, 1);
            _opCodes.Add(OpCode.EDP_URL, -1);
            _opCodes.Add(OpCode.WL_SSID, -1);
            _opCodes.Add(OpCode.WL_AUTO_SSID, 2);
            _opCodes.Add(OpCode.WL_TX_ENH_POWR, 2);
            _opCodes.Add(OpCode.WL_AUTH_MODE, 2);
            _opCodes.Add(OpCode.WL_ENC_MODE, 2);
            _opCodes.Add(OpCode.WL_ENC_KEY, 1);
            _opCodes.Add(OpCode.WL_CUR_COUNTRY, 2);
            _opCodes.Add(OpCode.WL_COUNTRY_LIST, 1);
        }
        #endregion

        #region Properties
        public Code Command
        {
            get;
            private set;
        }
        #endregion

        #region Constructors

        //private constructor, prevent usage of empty constructor
        private DigiRxMsg()
        {
        }

        /// <summary>
        /// Validate runs first, so Command is read only from a message with the right magic and
        /// length; otherwise the constructor throws and no object results.
        /// </summary>
        public DigiRxMsg(UdpMsg msg) :
            base(msg)
        {
            Validate();
            // Bytes 4 and 5 are read high byte first: 0x00,0x02 gives 2, the CONF_REQ reply.
            Command = (Code)this.GetBinValue(msg.Data, 4, 2);
        }
        #endregion

        #region Helper
        /// <summary>
        /// Reads a 1-, 2- or 4-byte value that starts at start and is stored high byte first; any
        /// other length throws. Multi-byte values are reversed before BitConverter reads them,
        /// which matches a little-endian host. The 2-byte case goes through ToInt16, so 0x80,0x00
        /// yields -32768, and callers that cast to UInt16 get 32768 back.
        /// </summary>
        private int GetBinValue(byte[] data, int start, int length)
        {
            int ret;
            byte[] lb = new byte[length];
            switch (length)
            {
                case 1:
                    lb[0] = data[start];
                    ret = lb[0];
                    break;
                case 2:
                    for (int i = 0; i < length; i++)
                    {
                        lb[i] = data[start + i];
                    }
                    Array.Reverse(lb, 0, length);
                    ret = BitConverter.ToInt16(lb, 0);
                    break;
                case 4:
                    for (int i = 0; i < length; i++)
                    {
                        lb[i] = data[start + i];
                    }
                    Array.Reverse(lb, 0, length);
                    ret = BitConverter.ToInt32(lb, 0);
                    break;
                default:
                    throw new Exception("Invalid length size.");
            }
            return ret;
        }
        #endregion

        #region Message-Data handling
        
        /// Validate if message is valid (from dtx receiver point of view)
        private void Validate()
        {
            // message should contain "DIGI" preamble        
            if (Encoding.Default.GetString(Data, 0, DigiMsg.PREAMBLE_SIZE) != DigiMsg.MAGIC)
            {
                // Reached when the first four bytes do not decode to the magic text; the exception
                // escapes DigiRxMsg's constructor to its caller.
                throw new Exception("Invalid preamble text.");
            }

            // each message contain length in Data[6]
            UInt16 dataLength = (UInt16)this.GetBinValue(Data, 0x06, 2);
            // The declared payload length plus the 8-byte header must equal the datagram size
            // exactly: a length field of 0x0006 needs a 14-byte message, and any extra or missing
            // byte throws.
            if (Data.Length != dataLength + DigiMsg.MSG_MIN_SIZE)
            {
                throw new Exception("Invalid message length.");
            }
        }

        internal Dictionary<OpCode, String> GetParamters()
        {
            // Records start right after the 8-byte header and end at the header size plus the
            // declared length, which Validate has already matched to Data.Length.
            UInt16 offset = DigiMsg.MSG_MIN_SIZE;
            Dictionary<OpCode, String> ret = new Dictionary<OpCode, String>();
                                 
            OpCode oc;
            byte length;
            String val;

            UInt16  end = (UInt16)this.GetBinValue(Data, 0x06, 2);
            end += offset;

            while (offset < end)
            {
                // Each record is one opcode byte, one length byte, then that many value bytes; a
                // record whose value runs past the end of Data throws when it is read.
                oc = (OpCode)Data[offset++];
                length = Data[offset++];

                switch (oc)
                {
                    case OpCode.MAC:
                    case OpCode.IPADDR:
                    case OpCode.SUBMASK:
                    case OpCode.GATEWAY:
                    case OpCode.DNS:
                        val = "";
                        for (int i = 0; i < length; i++)
                        {
                            val += Data[offset+i];
                            if (i < length - 1)
                                val += ".";
                        }
                        break;
                    // RESULT, ERRCODE and every other opcode not listed above are decoded as text
                    // with Encoding.Default.
                    case OpCode.RESULT:
                        val = Encoding.Default.GetString(Data, offset, length);
                        break;
                    case OpCode.ERRCODE:
                        val = Encoding.Default.GetString(Data, offset, length);
                        break;
                    default:
                        val = Encoding.Default.GetString(Data, offset, length);
                        break;
                }

                // offset moves past the value whatever the opcode, so unknown tags are skipped by
                // their own length; a zero length yields an empty value.
                offset += length;

                // A repeated opcode keeps its first value.
                if (!ret.ContainsKey(oc))
                    ret.Add(oc, val);
            }
            return ret;
        }

        #endregion
    }

    #endregion
}
