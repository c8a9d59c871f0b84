/*
 * Decodes the LBC61 status payload into temperature, per-slot states and two pending flags. The
 * constructor creates one SlotStatus per slot, and SetFromPayload then updates those same objects
 * in place each time a status response arrives.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo.LBC61
{
    public class Status: DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Matches the layout read below: a 4-byte float, 4 slot-flag bytes, 4 slot blocks of 1+1+2
        /// bytes and 1 flag byte, so 4+4+16+1 = 25.
        /// </summary>
        internal const int PAYLOAD_SIZE = 25;

        public List<SlotStatus> SlotStatuses { get; private set; } = new List<SlotStatus>();
        public double Temperature { get; private set; }
        public bool EventsPending { get; internal set; }
        public bool ErrorsPending { get; internal set; }

        public Status(WDevice.Endianness endianness): base(endianness)
        {
            for (int i = 0; i < LBC61.SLOT_NUM; i++)
            {
                this.SlotStatuses.Add(new SlotStatus());
            }
        }

        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "MainStatus: null payload data.");
            DebugAssert.Assert((data.Length - index) >= PAYLOAD_SIZE , "MainStatus: invalid payload data length.");

            // Each Extract call advances index, so the reads must stay in this order. The
            // temperature is rounded to one decimal, turning 23.46 into 23.5.
            Temperature = Math.Round(ExtractFloat(data, ref index), 1);

            byte slots_stm;
            for (int i = 0; i < LBC61.SLOT_NUM; i++)
            {
                slots_stm = ExtractUInt8(data, ref index);
                // Bit 0 marks the slot as enumerated and bit 1 as faulted, so a byte of 0x03 sets
                // both flags.
                SlotStatuses[i].Enumerated = (slots_stm & 0x01) != 0;
                SlotStatuses[i].Fault = (slots_stm & 0x02) != 0;
            }

            for (int i = 0; i < LBC61.SLOT_NUM; i++)
            {
                // Each slot block holds the charger state byte, the LED byte and a 16-bit battery
                // voltage; the bytes are cast without range checks.
                SlotStatuses[i].ChargerState = (ChargerState)ExtractUInt8(data, ref index);
                SlotStatuses[i].Led = (LedColor)ExtractUInt8(data, ref index);
                SlotStatuses[i].BatteryVoltage = ExtractUInt16(data, ref index);

                if(SlotStatus.ChargerStateDescriptors.ContainsKey(SlotStatuses[i].ChargerState))
                {
                    SlotStatuses[i].ChargerStateDescription = SlotStatus.ChargerStateDescriptors[SlotStatuses[i].ChargerState];
                }
                else
                {
                    SlotStatuses[i].ChargerStateDescription = "";
                }
            }
            // The last byte carries the pending flags: bit 0 for events and bit 1 for errors, so
            // 0x02 sets only ErrorsPending, and Proc then requests the error list.
            byte _byte = ExtractUInt8(data, ref index);
            EventsPending = ((_byte & 0x01) != 0);
            ErrorsPending = ((_byte & 0x02) != 0);
        }
    }
}
