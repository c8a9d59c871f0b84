/*
 * Decodes the device's auto-status reply into an on/off flag and a reporting period, reading the
 * 16-bit period in the byte order held by DeviceData.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    // Autostatus: payload is (uint8 enabled, uint16 period)
	public class AutoStatus : DeviceData, ISetFromPayload
    {
        public const int PAYLOAD_SIZE = 3;

        public bool Enabled { get; private set; }
        public int Period { get; private set; }

        public AutoStatus(WDevice.Endianness endianness)
            : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Autostatus: null payload data.");
            }

            // At least 3 bytes must follow index; any extra trailing bytes are accepted and
            // ignored.
            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Autostatus: invalid payload data length.");
            }

            Enabled = data[index] != 0;

            // Mind the gentle endianness, please !?
            if (WDevice.NeedArrayReverse(_endianness))
            {
                // Swaps the two period bytes in place inside the caller's array, so that buffer no
                // longer holds wire order afterwards.
                Array.Reverse(data, index + 1, 2);
            }

            Period = BitConverter.ToUInt16(data, index + 1);
        }
    }
}
