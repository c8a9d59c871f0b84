/*
 * Turns a main status payload into four boolean flags read from a single byte at the given index.
 */
using System;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MRK980
{
    public class MainStatus : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = sizeof(byte)
                                        + sizeof(byte);


        public bool BootFailed { get; internal set; }

        public bool Locked { get; internal set; }

        public bool EventsPending { get; internal set; }

        public bool ErrorsPending { get; internal set; }

        public int Booster { get; internal set; }


        
        public MainStatus(WDevice.Endianness endianness)
            : base(endianness)
        {
        }


        public void SetFromPayload(Byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "MainStatus: null payload data.");
            DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "MainStatus: invalid payload data length.");
            
            // Bits 0 to 3 map to BootFailed, Locked, EventsPending and ErrorsPending, and higher
            // bits are ignored. For example, 0x0A sets Locked and ErrorsPending and clears the
            // other two.
            Byte value = data[index++];

			BootFailed = (value & 0x01) != 0;
			Locked = (value & 0x02) != 0;
			EventsPending = (value & 0x04) != 0;
			ErrorsPending = (value & 0x08) != 0;
        }
    }
}
