using System;

namespace Norberio.Protocol
{
    /// <summary>
    /// Msg protocol UPK300
    /// </summary>
    public class UPK300Pkt : Msg
    {
        /// <summary>
        /// Msg commands
        /// </summary>
        public enum CMD : byte
        {
            /// <summary>
            /// Get UPK ID
            /// </summary>
            ID = (byte)'I',

            /// <summary>
            /// Ir broadcast.
            /// </summary>
            IR = (byte)'=',
        }

        //Empaquetado IR
        private const byte START_PACKET = (byte)0x55;

        public const byte TIMEOUT = (byte)0x15;
        private const byte EOP = (byte)0x04;
        public const byte ACK = (byte)0x06;

        //Empaquetado RS485
        private const byte IR_BOF = (byte)0xC0;
        private const byte IR_XBOF = (byte)0xFF;
        private const byte IR_EOF = (byte)0xC1;
        private const byte IR_ESC = (byte)0x7D;
        private const byte IR_XOR = (byte)0x20;


        /// <summary>
        /// Creates empty message
        /// </summary>
        private UPK300Pkt(int size)
        {
            // Allocates a zero-filled buffer that callers then fill in.
            Data = new byte[size];
        }

        /// <summary>
        /// Create from data stream
        /// </summary>
        /// <param name="stream">Stream data</param>
        /// <param name="size">Data size</param>
        public UPK300Pkt(byte[] stream, int size)
        {
            // Copies the first size bytes. stream must hold at least size bytes.
            Data = new byte[size];
            for (int i = 0; i < size; i++)
            {
                Data[i] = stream[i];
            }
        }

        /// <summary>
        /// Create new paquet with payload
        /// </summary>
        /// <param name="size">Paquet size</param>
        /// <param name="cmd">Msg command</param>
        /// <param name="payload">Payload optional.</param>
        public UPK300Pkt(byte size, byte cmd, byte[] payload) : this((int)size)
        {
            Data[0] = START_PACKET;
            Data[1] = cmd;
            //Payload
            if(payload != null)
            {
                for(int i=0; i<payload.Length; i++)
                {
                    Data[2+i] = payload[i];
                }
            }
            //EOP. Last position
            Data[size-1] = EOP;
        }

        /// <summary>
        /// Encode NETv2 msg. Adds header and packet format.
        /// </summary>
        /// <param name="msg">Msg to encode</param>
        /// <returns>Encoded message.</returns>
        public static UPK300Pkt Encode(Msg msg)
        {
            // The byte cast wraps when msg.Size is over 255, so Data[2] and the copy length would
            // both be wrong.
            byte msgSize = (byte)msg.Size;

            //Allocates encoded packet mem.
            UPK300Pkt encoded = new UPK300Pkt(msgSize + 4);

            //Adds packet header
            encoded.Data[0] = START_PACKET;
            encoded.Data[1] = (byte)CMD.IR;

            //Adds packet size ir msg
            encoded.Data[2] = msgSize;

            //Copies msg datagram.
            for (int i = 0; i < msgSize; i++)
            {
                encoded.Data[3 + i] = msg.Data[i];
            }

            //Adds packet EOP
            encoded.Data[3 + msgSize] = EOP;

            return encoded;
        }

        /// <summary>
        /// Decode NETv2 msg. Remove last packet header and packet format.
        /// </summary>
        /// <param name="data">Data received.</param>
        /// <param name="size">Data size received.</param>
        /// <param name="start">Start possition to decode in data array</param>
        /// <returns>Decoded message or null if packet doesn't content a complete msg.</returns>
        public static NETv2Msg DecodeNetv2(byte[] data, int size, ref int start)
        {
            NETv2Msg rxMsg = null;
            int decodedSize = size;
            //Decoded at least size min - 0xFF, count, size, 2 check to EOP buffer
            if ((size - start) > 4)
            {
                if ((data[start] == START_PACKET) &&
                    (data[start + 1] == (byte)CMD.IR))
                {
                    int msgSize = data[start + 2];
                    // The byte after the payload may be ACK or EOP. Both terminate a complete
                    // frame.
                    if ((start + 3 + msgSize < size) &&
                        ((data[start + 3 + msgSize] == ACK) ||
                        (data[start + 3 + msgSize] == EOP)))
                    {
                        byte[] stream = new byte[msgSize];
                        for (int i = 0; i < msgSize; i++)
                        {
                            stream[i] = data[start + 3 + i];
                        }
                        rxMsg = NETv2Msg.CreateFromStream(stream, msgSize);

                        // After a successful decode, start moves past this one frame. Otherwise
                        // decodedSize stays equal to size, which pushes start beyond size so the
                        // rest of the buffer is dropped.
                        decodedSize = msgSize + 4;
                    }
                }
            }
            start = start + decodedSize;

            return rxMsg;
        }

        /// <summary>
        /// Decode NETv1 msg. Remove last packet header and packet format.
        /// </summary>
        /// <param name="data">Data received.</param>
        /// <param name="size">Data size received.</param>
        /// <param name="start">Start possition to decode in data array</param>
        /// <returns>Decoded message or null if packet doesn't content a complete msg.</returns>
        public static NETv1Msg DecodeNetv1(byte[] data, int size, ref int start)
        {
            NETv1Msg rxMsg = null;
            int decodedSize = size;

            //Decoded at least size min - 0xFF, count, size, 2 check to EOP buffer
            if ((size - start) > 4)
            {
                if ((data[start] == START_PACKET) &&
                    (data[start + 1] == (byte)CMD.IR))
                {
                    int msgSize = data[start + 2];
                    if ((start + 3 + msgSize < size) &&
                        ((data[start + 3 + msgSize] == ACK) ||
                        (data[start + 3 + msgSize] == EOP)))
                    {
                        byte[] stream = new byte[msgSize];
                        for (int i = 0; i < msgSize; i++)
                        {
                            stream[i] = data[start + 3 + i];
                        }
                        rxMsg = NETv1Msg.CreateFromStream(stream, msgSize);

                        decodedSize = msgSize + 4;
                    }
                }
            }
            start = start + decodedSize;

            return rxMsg;
        }

        /// <summary>
        /// The caller's payload must keep size within a byte. A total length over 255 wraps.
        /// </summary>
        public static UPK300Pkt Create(byte cmd, byte[] payload)
        {
            //UPK packet, cmd,size, etx    
            byte size = 3;          

            if(payload != null)
            {
                size += (byte)payload.Length;
            }

            return new UPK300Pkt(size, cmd, payload);
        }

        /// <summary>
        /// Check if packet exceds the tx buffer count.
        /// </summary>
        /// <param name="data">Stream data to compute</param>
        /// <param name="rxBufferSize">Buffer size of device.</param>
        /// <returns>Exceding buffer</returns>
        public static int ExcedsDeviceRxBuffer(byte[] data, int rxBufferSize)
        {
            int result = 0;
        
            //Netv2 Msg
            //Tx
            //UC paquet quitaba 5 pero ahora que el firmware de la UPK está corregido hay que Dev_8904
            result = 7; 
        
            //Packet out - Header
            result += 6;
        
            //Escaped payload      
            for(int i=0; i<data.Length; i++)
            {
                byte value = data[i];                
                // These four byte values need one extra escape byte each. For example, data {0x7D,
                // 0x01} counts as 13 + 3 = 16.
                if ((value == IR_ESC) || (value == IR_BOF) || (value == IR_EOF) || (value == IR_XBOF))
                {
                    result++;
                }
                result++;
            }
        
            // A positive result is the number of bytes over the device buffer. Zero or a negative
            // result means the packet fits.
            return result - rxBufferSize;
        }
    }
}
