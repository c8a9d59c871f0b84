using System;
using System.Collections.Generic;
using System.Text;

namespace SeldeVo.MTP60
{
    /// <summary>
    /// One recorded AA battery discharge profile, read from a binary data list parameter and saved
    /// to or loaded from a file. Fields come in the order of the text export: a 12-byte name, a
    /// flag byte (bit 0 valid, bit 1 recording), battery type, table size, average temperature,
    /// RF power, mic mode, average power and the three thresholds, then the table rows of voltage
    /// [mV], charge [mWh] and time [s], all little endian.
    /// </summary>
    public class BatteryProfile
    {
        private const int NAME_SIZE = 12;

        public class Item
        {
            public int Voltage { get; set; }
            public int Charge { get; set; }
            public int Time { get; set; }
        }

        public int Index { get; set; }
        public string Name { get; set; } = "";
        public bool IsValid { get; set; }
        public bool IsRecording { get; set; }
        public BatteryType BatteryType { get; set; }
        public int ItemsNum { get; set; }
        public int AverageTemp { get; set; }
        public int RfPower { get; set; }
        public int MicMode { get; set; }
        public int AveragePower { get; set; }
        public int ShutdownThreshold { get; set; }
        public int RfOffThreshold { get; set; }
        public int RfOnThreshold { get; set; }
        public List<Item> Items { get; set; } = new List<Item>();

        /// <summary>
        /// Raised with the profile index after each decode.
        /// </summary>
        public event EventHandler<int> DataChanged;

        public void SetFromPayload(byte[] data, int index)
        {
            Name = Encoding.ASCII.GetString(data, index, NAME_SIZE).TrimEnd('\0', ' ');
            index += NAME_SIZE;
            IsValid = (data[index] & 0x1) != 0;
            IsRecording = (data[index++] & 0x2) != 0;
            BatteryType = (BatteryType)data[index++];
            ItemsNum = data[index++];
            AverageTemp = BitConverter.ToInt16(data, index);
            index += 2;
            RfPower = data[index++];
            MicMode = data[index++];
            AveragePower = BitConverter.ToUInt16(data, index);
            ShutdownThreshold = BitConverter.ToUInt16(data, index + 2);
            RfOffThreshold = BitConverter.ToUInt16(data, index + 4);
            RfOnThreshold = BitConverter.ToUInt16(data, index + 6);
            index += 8;

            Items.Clear();
            // Rows that do not fit in the payload are not read, so ItemsNum may exceed Items.Count.
            for (int i = 0; i < ItemsNum && data.Length - index >= 8; i++, index += 8)
            {
                Items.Add(new Item
                {
                    Voltage = BitConverter.ToUInt16(data, index),
                    Charge = BitConverter.ToUInt16(data, index + 2),
                    Time = BitConverter.ToInt32(data, index + 4)
                });
            }
            DataChanged?.Invoke(this, Index);
        }
    }
}
