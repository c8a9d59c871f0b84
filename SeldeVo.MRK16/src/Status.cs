/*
 * Decodes the device's status payload in a fixed order from a running index: a 32-bit flag word, a
 * 32-bit LED word unpacked by DeviceLed, and four signed RF levels. Next come one flag byte and
 * one LED byte for each of four MCRStatus entries, then an optional four-byte extended block per
 * entry. The lists are filled with defaults at construction and updated in place, so each keeps
 * four items.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Common;

/**
    @file   Status.cs
    @brief  Implmentation of ModularNetwork status class.
**/
namespace SeldeVo.MRK16
{
    // =========================================================================
    // Status class.
    // =========================================================================

    /*!
        @brief Describe the status of the device.

        This class provides and keeps updated the status value reported by the device.
    */
    public class Status : DeviceData, ISetFromPayload
    {
        public bool BootFailed { get; internal set; }               //!< True if device booting failed
        public bool Locked { get; internal set; }                   //!< True if device clock is not running. Time information not valid.
        public bool EventsPending { get; internal set; }            //!< True if there are pending events
        public bool ErrorsPending { get; internal set; }            //!< True if there are pending errors;
        public bool RF1AOverload { get; internal set; }
        public bool RF1BOverload { get; internal set; }
        public bool RF2AOverload { get; internal set; }
        public bool RF2BOverload { get; internal set; }

        public DeviceLed Leds { get; private set; }
        public List<int> RfLevels { get; private set; }
        public List<MCRStatus> Mcr54Status { get; private set; }


        public Status (WDevice.Endianness endianness) : base(endianness)
        {
            Leds = new DeviceLed();
            RfLevels = new List<int>();
            // -128 is the lowest signed 8-bit value and is kept until the first payload overwrites
            // it.
            for (var i = 0; i < 4; i++)
            {
                RfLevels.Add(-128);
            }
            Mcr54Status = new List<MCRStatus>();
            for (var i = 0; i < 4; i++)
            {
                Mcr54Status.Add(new MCRStatus());
            }
        }

        //
        // Methods to Initialize the object fields from device payload.
        //
        public void SetFromPayload (byte[] data, int index)
        {
            DebugAssert.Assert (data != null, "MainStatus: null payload data.");

            // Only bits 0 to 7 are decoded and higher bits are ignored; e.g. flags 0x30 sets
            // RF1AOverload and RF1BOverload.
            var flags = ExtractUInt32 (data, ref index);
            BootFailed = (flags & 0x00000001) != 0;
            Locked = (flags & 0x00000002) != 0;
            EventsPending = (flags & 0x00000004) != 0;
            ErrorsPending = (flags & 0x00000008) != 0;
            RF1AOverload = (flags & 0x00000010) != 0;
            RF1BOverload = (flags & 0x00000020) != 0;
            RF2AOverload = (flags & 0x00000040) != 0;
            RF2BOverload = (flags & 0x00000080) != 0;

            Leds.SetFromPayload(ExtractUInt32(data, ref index));

            // The fixed part read before the extended loop spans 4 + 4 + 4 + 4 × 2 = 20 bytes from
            // the starting index.
            for (var i  = 0; i < 4; i++) 
            { 
                // Each level is read as a signed byte, so 0xF6 reads as -10.
                RfLevels[i] = ExtractInt8(data, ref index);
            }

            for (var i = 0; i < 4; i++)
            {
                // C# evaluates arguments left to right, so for each entry the first byte is the
                // flag byte and the second the LED byte.
                Mcr54Status[i].SetFromPayload(ExtractUInt8(data, ref index), ExtractUInt8(data, ref index));
            }

            for (var i = 0; i < 4; i++)
            {
                // Runs after all four base pairs, so the extended blocks for entries 0 to 3 follow
                // in that order; each entry reads its block only if 4 bytes remain.
                Mcr54Status[i].SetFromPayloadExtended(data, ref index);
            }
        }

        /// <summary>
        /// Holds 13 two-bit LED colors unpacked from one 32-bit word.
        /// </summary>
        public class DeviceLed
        {
            public LedColor LedOn { get; private set; }
            public LedColor LedDc1 { get; private set; }
            public LedColor LedDc2 { get; private set; }
            public LedColor LedPoe1 { get; private set; }
            public LedColor LedPoe2 { get; private set; }
            public List<LedColor> Boosters { get; private set; }
            public List<LedColor> Matrix { get; private set; }
          
            public DeviceLed()
            {
                Boosters = new List<LedColor>();
                for (int i = 0; i < 4; i++)
                {
                    Boosters.Add(LedColor.Off);
                }

                Matrix = new List<LedColor>();
                for(int i = 0; i < 4; i++)
                {
                    Matrix.Add(LedColor.Off);
                }
            }

            internal void SetFromPayload(uint value)
            {
                // Each LED takes the lowest two bits and the word is then shifted by 2. This gives
                // LedOn bits 0-1, LedDc1 2-3, LedDc2 4-5, LedPoe1 6-7, LedPoe2 8-9, boosters 10-17
                // and matrix 18-25, leaving bits 26-31 unused. E.g. 0x9 gives LedOn 1 and LedDc1
                // 2.
                LedOn = (LedColor)(value & 0x03);
                value >>= 2;
                LedDc1 = (LedColor)(value & 0x03);
                value >>= 2;
                LedDc2 = (LedColor)(value & 0x03);
                value >>= 2;
                LedPoe1 = (LedColor)(value & 0x03);
                value >>= 2;
                LedPoe2 = (LedColor)(value & 0x03);
                value >>= 2;
                for (int i = 0; i < 4; i++)
                {
                    Boosters[i] = (LedColor)(value & 0x03);
                    value >>= 2;
                }

                for (int i = 0; i < 4; i++)
                {
                    Matrix[i] = (LedColor)(value & 0x03);
                    value >>= 2;
                }
            }
        }

        /// <summary>
        /// Status of one MCR entry with RX_NUM receivers; every per-receiver list is created with
        /// RX_NUM items so the setters can index 0 to RX_NUM - 1.
        /// </summary>
        public class MCRStatus
        {
            public const int RX_NUM = 4;

            public ushort State { get; private set; }
            public List<bool> TsqActive { get; private set; }
            public List<bool> MainIsOn { get; private set; }
            public List<bool> AnalogOutActive { get; private set; }
            public List<bool> DigitalOutActive { get; private set; }
            public List<bool> DanteOutActive { get; private set; }
            public List<int> SubCarrier { get; private set; }
            public List<LedColor> RxLeds { get; private set; }

            public MCRStatus()
            {
                RxLeds = new List<LedColor>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    RxLeds.Add(LedColor.Off);
                }

                TsqActive = new List<bool>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    TsqActive.Add(false);
                }

                MainIsOn = new List<bool>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    MainIsOn.Add(false);
                }

                AnalogOutActive = new List<bool>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    AnalogOutActive.Add(false);
                }

                DigitalOutActive = new List<bool>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    DigitalOutActive.Add(false);
                }

                DanteOutActive = new List<bool>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    DanteOutActive.Add(false);
                }

                SubCarrier = new List<int>();
                for (int i = 0; i < RX_NUM; i++)
                {
                    SubCarrier.Add(0);
                }
            }

            internal void SetFromPayload(ushort flags, byte leds)
            {
                // State keeps the unshifted value before the loop consumes flags. From Status the
                // flags come from one byte, two bits per receiver: bit 2i is TSQ and bit 2i+1 main
                // for receiver i, with LED colors packed the same way. E.g. flags 0x09 gives
                // receiver 0 TSQ on and main off, and receiver 1 TSQ off and main on.
                State = flags;
                for (int i = 0; i < RX_NUM; i ++)
                {
                    TsqActive[i] = (flags & 0x0001) != 0 ? true : false;
                    MainIsOn[i] = (flags & 0x0002) != 0 ? true : false;
                    flags = (ushort)(flags >> 2);
                    RxLeds[i] = (LedColor)(leds & 0x03);
                    leds = (byte)(leds >> 2);
                }
            }

            internal void SetFromPayloadExtended(byte[] data, ref int index)
            {

                // If data is big enough we can also interpret extended information
                if (data.Length - index >= 4)
                {
                    // In each of the RX_NUM bytes, bit 0 is analog, bit 1 digital and bit 2
                    // DanteOutActive, and bits 3-7 are the sub-carrier. E.g. 0x1D gives analog and
                    // DanteOutActive on, digital off and SubCarrier 3. With fewer than 4 bytes
                    // left nothing is read, and the previous values and index stay as they were.
                    for (int i = 0; i < RX_NUM; i++)
                    {
                        byte flags = data[index++];
                        AnalogOutActive[i] = (flags & 0x01) != 0 ? true : false;
                        DigitalOutActive[i] = (flags & 0x02) != 0 ? true : false;
                        DanteOutActive[i] = (flags & 0x04) != 0 ? true : false;
                        SubCarrier[i] = flags >> 3;
                    }
                }
            }
        }
    }
}
