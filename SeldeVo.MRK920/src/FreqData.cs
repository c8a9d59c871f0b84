/*
 * Reads a seven-character decimal frequency from a message payload, divides it by 1000 and rounds
 * to three decimals to fill FreqMHz, throwing a payload size exception for a null array or fewer
 * than seven remaining bytes.
 */
using System;
using System.Text;
using Common = Norberio.Common;

namespace SeldeVo.MRK920
{
    public class FreqData : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 7;

        public double FreqMHz { get; set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new Common.Exceptions.MsgPayloadSizeException("FreqData: null payload data.");
            }
            else if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new Common.Exceptions.MsgPayloadSizeException("FreqData: invalid payload data length.");
            }

            string strData = Encoding.Default.GetString(data, index, 7);
            FreqMHz = Convert.ToDouble(strData);
            // For example "0512125" parses to 512125, becomes 512.125 after the division, and
            // rounding keeps it at 512.125.
            FreqMHz = Math.Round(FreqMHz / 1000, 3);
        }
    }
}
