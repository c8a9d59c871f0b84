using System;

namespace Norberio.Protocol
{
    /// <summary> 
    /// Funciones de aplicacion exclusivas del formato UPKmini.
    /// La herencia UPK300Pkt genera problemas al parsear los mensajes en TCP.
    /// </summary>    
    public class UPKminiPkt
    {
        /// <summary>
        /// The first byte of the outer payload is skipped and the rest is parsed as an inner
        /// message. PayloadSize must be at least 1, or the array size is negative.
        /// </summary>
        public static NETv1Msg ExtractNetV1Msg(NETv2Msg rxMsg)
        {
            //UC paquet
            int size = rxMsg.PayloadSize - 1;            
            byte[] payload = new byte[size];
            for (int i = 0; i < size; i++)
            {
                payload[i] = rxMsg.Payload[1 + i];
            }
            return NETv1Msg.CreateFromStream(payload, size);
        }

        public static NETv2Msg ExtractNetV2Msg(NETv2Msg rxMsg)
        {
            //UC paquet
            int size = rxMsg.PayloadSize - 1;
            byte[] payload = new byte[size];
            for (int i = 0; i < size; i++)
            {
                payload[i] = rxMsg.Payload[1 + i];
            }
            return NETv2Msg.CreateFromStream(payload, size);
        }

        /// <summary>
        /// Check if packet exceds the tx buffer count.
        /// </summary>
        /// <param name="data">Stream data to compute</param>
        /// <param name="rxBufferSize">Buffer size of device.</param>
        /// <returns>Exceding buffer</returns>
        public static int ExcedsDeviceRxBuffer(byte[] data, int rxBufferSize)
        {
            return 0;
        }
    }
}
