/*
 * Decodes a two-byte battery payload, type then level, and derives Percentage from Level. The
 * lookup table is chosen by BatteryDataMode: the eight-step table for Normal and the eleven-step
 * table for Extended. The percentage is recomputed both when a payload arrives and when the mode
 * changes, so either may come first. Under any other mode Percentage keeps its last value.
 */
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    /// <summary>
    /// Battery class. Percentge computation based on Level & BatteryDataMode.
    /// </summary>
    public class Battery : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 2;
        // ---------------------------

        private static List<int> _percentage8 = new List<int>() { 12, 25, 37, 50, 62, 75, 87, 100 };
        /// <summary>
        /// Levels 0 to 10 map to 0 to 100 in steps of ten.
        /// </summary>
        private static List<int> _percentage16 = new List<int>() { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

        private BatteryDataMode _batteryDataMode;

        public BatteryType Type { get; private set; }

        public int Level { get; private set; }

        public int Percentage { get; private set; }

        /// <summary>
        /// NOTE: internal as its for internal use only. 
        /// </summary>
        internal BatteryDataMode BatteryDataMode
        {
            get { return _batteryDataMode; }
            set
            {
                // Recomputes only on a real change; setting the same mode again does nothing.
                if (_batteryDataMode != value)
                {
                    _batteryDataMode = value;
                    UpdatePercetage();
                }
            }
        }

        public Battery(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Battery: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Battery: invalid payload data length.");
            }

            Type = (BatteryType)ExtractUInt8(data, ref index);
            Level = ExtractUInt8(data, ref index);
            // Percentage will be updated further on battery data mode update.
            UpdatePercetage();
        }

        private void UpdatePercetage()
        {
            List<int> listPercentage = null;

            switch (BatteryDataMode)
            {
                case BatteryDataMode.Normal: listPercentage = _percentage8; break;
                case BatteryDataMode.Extended: listPercentage = _percentage16; break;
                default: return;
            }

            // Use a LUT.
            if (Level < listPercentage.Count)
            {
                // For example, Level 3 gives 37 in Normal mode and 30 in Extended mode.
                Percentage = listPercentage[Level];
            }
            else
            {
                // A level past the end of the table clamps to its last entry, so Normal mode with
                // Level 9 gives 100.
                Percentage = (Level >= listPercentage.Count ? listPercentage[listPercentage.Count - 1] : 0);
            }
        }
    }
}
