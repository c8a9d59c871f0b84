/*
 * Builds and parses frames of a serial protocol laid out as address byte, command byte, an
 * optional payload of up to 128 bytes, and a trailing status byte. Outgoing frames come from
 * Create, which always ends them with EOT. Incoming bytes are cut into frames elsewhere and passed
 * to CreateFromSream, which rejects frames longer than MAX_MSG_SIZE and then splits the buffer
 * into header, payload and status. The raw frame is kept in Data, and the payload is held again as
 * a separate array.
 */
using System;
using System.Collections.Generic;

namespace Norberio.Protocol
{
	public class MRKOldMsg : Msg
	{
		internal const int MAX_PAYLOAD_SIZE = 128;
		//ADDR + CMD + EOT
		public const int MIN_MSG_SIZE = 1+1+1;
		/// <summary>
		/// 3 framing bytes plus 128 payload bytes gives 131, the largest frame accepted and the
		/// size of the decoder's receive buffer.
		/// </summary>
		internal const int MAX_MSG_SIZE = MIN_MSG_SIZE + MAX_PAYLOAD_SIZE;

		/// <summary>
		/// Byte values that either close a frame or stand alone as a one-byte reply.
		/// </summary>
		public enum MsgStatus
		{
			EOT = 0x04,
			ACK = 0x06,
			NACK = 0x15
		}

		public enum Cmd
		{
			NULL = 0x00,
			PARAMETERS_RD = 0x39,
			PARAMETERS_WR = 0x3a,
			RFTRESHOLD_RD = 0x3b,
			WCH_RD = 0x3c,
			WCH_WR = 0x3e,
			READ_RD = 0x3f,
			RUN_RD = 0x40,
			PSS_RD = 0x41,
			ABIAS_RD = 0x42,
			CH_RD = 0x43,
			DISP_RD = 0x44,
			ERROR_RD = 0x45,
			FREQ_RD = 0x46,
			ID_RD = 0x49,
			AOC_RD = 0x4b,
			NAME_RD = 0x4e,
			PKHOLD_RD = 0x50,
			SQUELCH_RD = 0x51,
			RANGE_RD = 0x52,
			STATUS_RD = 0x53,
			TEMP_RD = 0x54,
			BOOT_WR = 0x55,
			NRSYS_RD = 0x58,
			RFMAX_RD = 0x5e,
			RFMIN_RD = 0x5f,
			CLOSE = 0x63,
			CONFIG_RD = 0x67,
			NCH_RD = 0x6e,
			OPEN = 0x6f,
			PASSW_WR = 0x70,
			RFBAND_RD = 0x72,
			STEP_RD = 0x73,
			TONE_RD = 0x74,
			ABIAS_WR = 0xc2,
			CH_WR = 0xc3,
			DISP_WR = 0xc4,
			FREQ_WR = 0xc6,
			AOC_WR = 0xcb,
			LOCAL_WR = 0xcc,
			NAME_WR = 0xce,
			PKHOLD_WR = 0xd0,
			SQUELCH_WR = 0xd1,
			RFBAND_WR = 0xd2,
			NRSYS_WR = 0xd8,
			RFMAX_WR = 0xde,
			RFMIN_WR = 0xdf,
			FRQTMP_WR = 0xe6,
			REMOTE_WR = 0xf2,
			TONE_WR = 0xf4,
			RUN_WR = 0xc0
		}

		public class Hdr
		{
			public const int SIZE = 2;
			internal const int CMD_CODE_MASK = 0x7F;
			internal const int CMD_DIR_FLAG = 0x80;

			public byte Ad { get; private set; }
			public Cmd Command { get; private set; }

			public Hdr(byte ad, Cmd cmd)
			{
				Ad = ad;
				Command = cmd;
			}
		}

		public Hdr Header { get; private set; }
		public byte[] Payload { get; private set; }
		public MsgStatus Status { get; private set; }
		public bool IsResponse { get; private set; }

		static List<Cmd> _rdCmd = new List<Cmd>();
		static MRKOldMsg()
		{

		}

		/// <summary>
		/// Size is 3 plus the payload length, so a 5-byte payload gives an 8-byte frame: address at
		/// 0, command at 1, payload at 2 to 6, EOT at 7. A null payload gives the 3-byte frame and
		/// leaves Payload null.
		/// </summary>
		public MRKOldMsg(Hdr header, byte[] payload, MsgStatus status)
		{
			int size = MIN_MSG_SIZE;
			//length of payload to send
			if (payload != null)
			{
				if (payload.Length <= MAX_PAYLOAD_SIZE)
				{
					size += payload.Length;
				}
				else
				{
					throw new Exception("Payload excedes max length.");
				}
			}

			Data = new byte[size];

			Header = header;

			Data[0] = (byte)(header.Ad);
			Data[1] = (byte)(header.Command);

			//copy payload to carrer
			if(payload != null)
			{
				int payLength = payload.Length;
				Payload = new byte[payLength];

				for (int i = 0; i < payLength; i++)
				{
					Payload[i] = Data[2 + i] = payload[i];
				}
			}

			Data[size-1] = (byte)MsgStatus.EOT;
		}

		/// <summary>
		/// Copies the bytes but sets no Header, Payload or Status.
		/// </summary>
		public MRKOldMsg(byte[] data)
		{
			//full lenght
			int length = data.Length;

			Data = new byte[length];
			//copy received data
			for (int i = 0; i < length; i++)
			{
				Data[i] = data[i];
			}
		}

		/// <summary>
		/// Reads only the first length bytes of data, so the buffer may be larger than the frame.
		/// Frames of 3 or more bytes take their header from bytes 0 and 1; shorter ones, such as a
		/// lone ACK, get address 0 and Cmd.NULL. The payload is whatever lies between the command
		/// byte and the last byte, so a 6-byte frame yields 3 payload bytes from indexes 2 to 4.
		/// </summary>
		public MRKOldMsg(byte[] data, int length)
		{
			//full lenght
			Data = new byte[length];
			//copy received data
			for (int i = 0; i < length; i++)
			{
				Data[i] = data[i];
			}

			//if has header
			if (length > MIN_MSG_SIZE - 1)
			{            
				Header = new Hdr(data[0], (Cmd)data[1]);

				//if has payload
				if (length > MIN_MSG_SIZE)
				{
					int payLength = length - MIN_MSG_SIZE;
					Payload = new byte[payLength];

					for (int i = 0; i < payLength; i++)
					{
						Payload[i] = Data[2 + i];
					}
				}
			}
			else
			{
				Header = new Hdr(0, Cmd.NULL);
			}

			// The last byte is read as the status, so a one-byte frame holding 0x06 gives ACK.
			Status = (MsgStatus)Data[length - 1];

			if (Status == MsgStatus.NACK)
			{
				Status = MsgStatus.NACK;
			}

		}

		public static MRKOldMsg Create(byte ad, Cmd cmd, byte[] payload = null)
		{
			return new MRKOldMsg(new Hdr(ad, cmd), payload, MsgStatus.EOT);
		}

		public static MRKOldMsg CreateFromSream(byte[] stream, int length, bool isResponse)
		{
			//drop too long msg
			if (length > MAX_MSG_SIZE)
				return null;

			MRKOldMsg newMsg = new MRKOldMsg(stream, length);
			newMsg.IsResponse = isResponse;

			return newMsg;
		}

		public int PayloadSize
		{
			get
			{
				if (Payload != null)
					return Payload.Length;
				else
					return 0;
			}
		}

		public static string GetResponseDescr(byte code)
		{
			switch ((MsgStatus)code)
			{
				case MsgStatus.ACK:
					return "Command acknowledged.";

				case MsgStatus.NACK:
					return "Command not acknowledged.";

				case MsgStatus.EOT:
					return "End of transmission.";

				default:
					return "Unknown.";
			}
		}
	}
}
