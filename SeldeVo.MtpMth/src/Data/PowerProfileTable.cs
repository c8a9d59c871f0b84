using System;
using System.Collections.Generic;

using Norberio.Common.Exceptions;

namespace SeldeVo.MtpMth.Data
{
    /// <summary>
    /// Holds the transmitter's RF power table as frequency bands, each with a power limit.
    /// SetSizeFromPayload has to be called first, then one SetFromPayload call per band, in
    /// ascending frequency order.
    /// </summary>
    public class PowerProfileTable : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 5;                                    // <MaxFreq MHz (2 Bytes) + MaxFreq kHz (2 Bytes) + Power (1 Byte)>.

        private int _maxPower;
        private int _rdIndex;                

        internal Range Range { get; set; }
        /// <summary>
        /// Setting this with Size 0 writes into the single generic item that SetSizeFromPayload
        /// added. If Size was never set, Items is empty and the write throws.
        /// </summary>
        internal int MaxPower                                    // This property must be set after power table size is set.
        {
            get              
            {
                return _maxPower;
            }
            set
            {
                _maxPower = value;
                if (Size == 0)
                {
                    Items[0].Power = _maxPower;                   // if size = 0, the only one value that xmtr returns (0x00) is the device max power.       
                }
            }
            
        }          
        internal double FrequencyStep { get; set; }          // This property must be set after power table size is set.              
        internal int Size { get; private set; }

        public List<RfPowerProfileItem> Items { get; private set; }

        public PowerProfileTable(WDevice.Endianness endianness) : base(endianness)
        {            
            Items = new List<RfPowerProfileItem>();
        }
        /// <summary>
        /// Range must be assigned before this runs when the size is zero, because the generic item
        /// is built from it.
        /// </summary>
        public void SetSizeFromPayload(byte[] data, int index)       // This property must be set before Items or MaxPower properties!!
        {
            if (data == null)
                throw new MsgPayloadSizeException("PowerProfileTable Size: null payload data.");

            if (data.Length - index < 1)
                throw new MsgPayloadSizeException("PowerProfileTable Size: invalid payload data length.");

            Size = ExtractUInt8(data, ref index);
            _rdIndex = 0;

            // A new size starts a fresh read. Old bands are dropped and the read index goes back
            // to zero.
            Items.Clear();                                            // Clearing the item list on size set.
            if(Size == 0)                                             // if size = 0, the only one value that xmtr returns (0x00) is the device max power.
                Items.Add(new RfPowerProfileItem(0, Range.FreqMinMHz, Range.FreqMaxMHz, 10));   // generic tab when xtmr sets power table size to 0            
        }

        public void SetFromPayload(byte[] data, int index)            // Power table items are EXTRACTED only if size is >= 1
        {
            if (data == null)
                throw new MsgPayloadSizeException("PowerProfileTable: null payload data.");

            if (data.Length - index < PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("PowerProfileTable: invalid payload data length.");

            ushort maxFreqIntHz = ExtractUInt16(data, ref index);
            ushort maxFreqDecHz = ExtractUInt16(data, ref index);

            // The frequency is sent as an integer MHz part plus thousandths. For example, 518 and
            // 250 give 518.25 MHz.
            double maxFreqMHz = maxFreqIntHz + Math.Round(maxFreqDecHz / 1000.0, 3);
            byte power = data[index];

            // Each band begins one FrequencyStep above the previous band's maximum, so bands do
            // not overlap. The first band begins at the range minimum.
            double minFreqMHz = (_rdIndex == 0) ? Range.FreqMinMHz : Math.Round(Items[_rdIndex - 1].MaximumFrequency + FrequencyStep, 3);

            // Entries received after Size bands are ignored. With Size 0 nothing is ever added
            // here.
            if (_rdIndex < Size)
            {
                // A repeated packet for the last band is dropped without advancing the read index.
                if ((Items.Count > 0) && (Items[Items.Count - 1].MaximumFrequency == maxFreqMHz))
                    return;

                Items.Add(new RfPowerProfileItem(_rdIndex, minFreqMHz, maxFreqMHz, power));
                _rdIndex++;
            }
        }

        /// <summary>
        /// Returns the first band whose inclusive bounds contain the frequency. A frequency outside
        /// every band, or in a gap smaller than FrequencyStep, gives 0.
        /// </summary>
        public int GetMaxPowerOnFreq(double freqMHz)
        {
            foreach (var item in Items)
            {
                if ((freqMHz >= item.MinimumFrequency) && (freqMHz <= item.MaximumFrequency))
                    return item.Power;
            }
            return 0;
        }
    }
}
