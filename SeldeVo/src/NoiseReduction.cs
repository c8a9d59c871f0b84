/*
 * Describes the noise-reduction (NR) modes a device offers. EnabledNR turns a 32-byte bitmap into
 * the list of enabled NR identifiers. NrConfigExt decodes one mode's extended configuration into
 * the NRConfig fields plus its own. NoiseReduction pairs an NR identifier with an index and a
 * display name from WDevice.GetNrName.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class NoiseReduction
    {
        public NR NR { get; private set; }
        public int Index { get; private set; }
        public string Name { get; private set; }

        public NoiseReduction(NR nr, int index)
        {
            NR = nr;
            Index = index;
            Name = WDevice.GetNrName(NR);
        }
    }

    public class EnabledNR : ISetFromPayload
    {
        public List<NR> NoiseReduction { get; private set; }

        private int PAYLOAD_SIZE = 32;

        public EnabledNR()
        {
            NoiseReduction = new List<NR>();
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("EnabledNR: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("EnabledNR: invalid payload data length.");
            }

            int b;
            int j = 0;
            // The list is cleared first, so each call replaces the previous list rather than
            // appending to it.
            NoiseReduction.Clear();
            for (int i = 0; i < PAYLOAD_SIZE; i++)
            {
                for (int k = 0; k < 8; k++)
                {
                    b = 1 << k;
                    // Bit k of byte i enables NR id i*8+k, covering ids 0 to 255. A first byte of
                    // 0x05 adds ids 0 and 2, and bit 0 of the second byte adds id 8.
                    if ((data[index + i] & b) == b)
                    {
                        NoiseReduction.Add((NR)j);
                    }

                    j++;
                }
            }
        }
    }

    // NR configuration from PAYLOAD_GET_NR
    public class NRConfig
    {
        public const int NAME_SIZE = 8;

        [Flags]
        public enum Band : int
        {
            /// <summary>
            /// These are flag values, so a mode supporting both bands is Narrow | Wide, value 3.
            /// </summary>
            Narrow = 1,
            Wide = 2
        }

        public string Name { get; internal set; }   // 8 bytes
        public NR ID { get; internal set; }         // 1 byte
        public bool IsDigital { get; internal set; }
        public bool BatterySupported { get; internal set; }
        public bool TsqOnSupported { get; internal set; } // TSQ/ON SCH Support
        public bool TsqAdvSupported { get; internal set; } // TSQ/ON SCH Advanced Support
        public Band AudioBand { get; internal set; } // Supported bands
    }

    // NR configuration from PAYLOAD_GET_NR_EXT
    public class NrConfigExt : NRConfig, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 12;
        public bool TsqPolStd { get; private set; }
        public bool PttCarrierOff { get; private set; }
        public int BatteryLevels { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("NrConfigExt: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("NrConfigExt: invalid payload data length.");
            }

            // Layout from index is NR id, 8-byte name, a flags byte, then a battery byte; at least
            // 12 bytes must be present.
            ID = (NR)data[index];
            var nrName = new Name(NrConfigExt.NAME_SIZE);
            nrName.SetFromPayload(data, index + 1);
            Name = nrName.Value;

            // A flags byte of 0x13 sets IsDigital, TsqOnSupported and PttCarrierOff, and leaves
            // TsqPolStd and TsqAdvSupported false.
            byte flags = data[index + 1 + NAME_SIZE];
            IsDigital = ((flags & 0x01) != 0);
            TsqOnSupported = ((flags & 0x02) != 0);
            TsqPolStd = ((flags & 0x04) != 0);
            TsqAdvSupported = ((flags & 0x8) != 0);
            PttCarrierOff = ((flags & 0x10) != 0);

            flags = data[index + 1 + NAME_SIZE + 1];
            // Only the low nibble counts battery levels, 0 to 15; zero marks battery reporting as
            // unsupported.
            BatteryLevels = flags & 0x0F;
            BatterySupported = BatteryLevels > 0;
        }
    }
}
