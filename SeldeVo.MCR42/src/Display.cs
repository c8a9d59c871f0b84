using Norberio;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Transport;
using Norberio.Physical.Net;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    /// <summary>
    /// Module Display.
    /// </summary>
    public class Display : ISetFromPayload
    {
        // Internal constants ----------------------------------------
        internal const int PAYLOAD_SIZE = 1 + 1;

        // Public fields -----------------------------------------------------
        public int LowTimeout { get; private set; }
        public int Contrast { get; private set; }

        // ISetFromPayload Implementation
        //    Populate struct with the protocol source payload.
        //        data        The protocol payload buffer
        //        index        The index where is located the structure data
        //   @exception MsgPayloadSizeException
        public void SetFromPayload(byte[] data, int index)
        {
            // Check payload data length
            if (data == null)
            {
                throw new MsgPayloadSizeException("Display: null payload data.");
            }

            // Unlike the other parsers, this needs exactly two bytes from index onward, so any
            // extra trailing byte is rejected.
            if ((data.Length - index) != PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Display: invalid payload data length.");
            }

            // Set fields
            Contrast = data[index];
            LowTimeout = data[index + 1];
        }
    }
}
