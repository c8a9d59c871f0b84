using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using Brarolio.Core.Log;
using System;

namespace Brarolio.Core.Communication.Framing
{
	/// <summary>
	/// Byte stuffing framer. This framer is useful in serial byte streams and will not make much sense to use it 
	/// with TCP or UDP streams for the shear fact that it checks each byte one by one.
	/// </summary>
	public class ByteStuffingFramer : IFramer
	{
		/// <summary>
		/// Decode status
		/// </summary>
		private enum DecodeStatus
		{
			/// <summary>
			/// Waiting for BOF character
			/// </summary>
			Idle,
			/// <summary>
			/// Decoding message
			/// </summary>
			Decoding
		}

		/// <summary>
		/// Begin of Frame char
		/// </summary>
		private const byte BOF = 0xC0;
		/// <summary>
		/// End of Frame char
		/// </summary>
		private const byte EOF = 0xC1;
		/// <summary>
		/// Escaping char
		/// </summary>
		private const byte ESC = 0x7D;
		/// <summary>
		/// XOR char to achieve byte stuffing
		/// </summary>
		private const byte XOR = 0x20;

		/// <summary>
		/// Used only to report decode buffer overruns.
		/// </summary>
		private ILogger _logger;

		private DecodeStatus _decStatus;
		private byte[] _decodingData;
		private int _decodingIndex;
		private bool _isByteStuffingActive;
		/// <summary>
		/// Called on each EOF; a null result means "not a valid message" and decoding carries on
		/// with the next bytes.
		/// </summary>
		private readonly Func<byte[], int, Message> CreateMessage;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="maxDataSize">Maximum message size</param>
		/// <param name="messageCreator">Function for creating message from raw data</param>
		public ByteStuffingFramer(ILogger logger, int maxDataSize, Func<byte[], int, Message> messageCreator)
		{
			_logger = logger;
			// maxDataSize bounds the decoded payload; longer frames are dropped in Decode.
			DebugAssert.Assert(maxDataSize > 0, "");
			_decodingData = new byte[maxDataSize];
			DebugAssert.Assert(messageCreator != null, "");
			CreateMessage = messageCreator;
			InitDecoding(DecodeStatus.Idle);
		}

		/// <summary>
		/// Initializes the decoding state machine
		/// </summary>
		/// <param name="status">The decode status to start with</param>
		private void InitDecoding(DecodeStatus status)
		{
			_decStatus = status;
			_isByteStuffingActive = false;
			_decodingIndex = 0;
		}

		/// <summary>
		/// Encodes the raw data 
		/// </summary>
		/// <param name="message">Message to be encoded</param>
		/// <returns>Encoded message</returns>
		public Message Encode(Message message)
		{
			// Set buffer size to two times of message in bytes plus the frame chars
			var buffer = new byte[message.Size * 2 + 2];
			// Start with begin of frame char
			buffer[0] = BOF;
			// Worst case every byte is escaped: a 3-byte payload of C0 7D C1 becomes C0 7D E0 7D
			// 5D 7D E1 C1, 8 bytes = 3*2+2.
			int bufferIndex = 1;

			// Perform byte stuffing
			for (int i = 0; i < message.Size; i++)
			{
				byte value = message.Data[i];

				if ((value == ESC) || (value == BOF) || (value == EOF))
				{
					buffer[bufferIndex++] = ESC;
					// The XOR keeps the escaped byte out of the set {BOF, EOF, ESC}: C0 becomes
					// E0, 7D becomes 5D.
					value ^= XOR;
					buffer[bufferIndex++] = value;
				}
				else
				{
					buffer[bufferIndex++] = value;
				}
			}

			// End with the end of frame char
			buffer[bufferIndex++] = EOF;
	   
			// bufferIndex is the real encoded length; the rest of the buffer is unused slack.
			return Message.Create(buffer, bufferIndex, message.RxRequired, message.Timeout, message.Attempts);
		}

		/// <summary>
		/// Decodes and de-stuffs the raw stream data byte for byte and on completion returns the full decoded message or null 
		/// </summary>
		/// <param name="data">Raw stream data</param>
		/// <param name="size">Size of message</param>
		/// <param name="start">First index from where to start decoding</param>
		/// <returns>Decoded message or null</returns>
		public Message Decode(byte[] data, int size, ref int start)
		{
			byte currentByte;
			bool isNextByteAvailable = true;
			Message decodedMessage = null;
			int dataIndex;

			// Stops right after the first complete message; start then points past its EOF so the
			// caller can call again for the next one.
			for (dataIndex = start; dataIndex < size; dataIndex++)
			{
				if (isNextByteAvailable == false)
				{
					break;
				}

				currentByte = data[dataIndex];

				switch (_decStatus)
				{
					case DecodeStatus.Idle:

						if (currentByte == BOF)
						{
							// Bytes before a BOF are ignored while idle, which resynchronizes on
							// line noise.
							InitDecoding(DecodeStatus.Decoding);
						}
						break;

					case DecodeStatus.Decoding:
						switch (currentByte)
						{
							// A BOF inside a frame drops the partial frame and restarts, so a lost
							// EOF costs only one message.
							case BOF:
								// BOF - start new decode, go to decoding
								InitDecoding(DecodeStatus.Decoding);
								break;
							case EOF:
								// EOF - complete message, go to idle 
								decodedMessage = CreateMessage(_decodingData, _decodingIndex);
								// State is reset before returning, so a half-received escape never
								// leaks into the next frame.
								InitDecoding(DecodeStatus.Idle);

								if (decodedMessage != null)
								{
									// A rejected frame (null) does not stop the loop; scanning
									// goes on for the next frame.
									isNextByteAvailable = false;
								}
								break;
							default:
								// Data byte. On buffer overrun the decoding is reset to idle,
								// the message is lost but the buffer overflow is prevented.
								if (DecodeByte(ref currentByte))
								{
									if (_decodingIndex < _decodingData.Length)
									{
										_decodingData[_decodingIndex] = currentByte;
										_decodingIndex++;
									}
									else
									{
										InitDecoding(DecodeStatus.Idle);
										_logger.Log("Comm", Level.Critical, "Buffer overrun in ByteStuffingFramer Decode operation.");
									}
								}
								break;
						}
						break;
				}
			}
			// Store the index where decoding stopped
			start = dataIndex; 
			// State persists between calls, so a frame split across two reads is completed on the
			// later call.
			return decodedMessage;
		}

		/// <summary>
		/// Decodes the data received byte for byte
		/// </summary>
		/// <param name="data">Encoded data</param>
		/// <returns>True if byte was added, false if this is escape character</returns>
		private bool DecodeByte(ref byte data)
		{
			bool addByte = true;

			if (_isByteStuffingActive)
			{
				// The byte after an ESC is restored by the same XOR the encoder applied.
				data ^= XOR;
				_isByteStuffingActive = false;
				addByte = true;
			}
			else
			{
				if (data == ESC)
				{
					_isByteStuffingActive = true;
					addByte = false;
				}
			}
			return addByte;
		}
	}
}
