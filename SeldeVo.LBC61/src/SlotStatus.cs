/*
 * Describes the state of one charger slot. Status fills these objects from each status payload,
 * casting raw bytes to ChargerState and LedColor, and looks up a display text for the charger
 * state in ChargerStateDescriptors.
 */
using System.Collections.Generic;

namespace SeldeVo.LBC61
{
    public enum ChargerState
    {
        Unknown,
        BatNotDetected,
        NormalCharging,
        TimerCharging,
        Charged,
        BadBatFault,
        NtcFault,
    }

    public enum LedColor
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Magenta = 4,
    }

    public class SlotStatus
    {
        public bool Enumerated { get; internal set; }
        public bool Fault { get; internal set; }
        public ChargerState ChargerState { get; internal set; }
        public string ChargerStateDescription { get; internal set; }
        public LedColor Led { get; internal set; }
        public int BatteryVoltage { get; internal set; }

        /// <summary>
        /// Display text per charger state. Unknown maps to an empty string, and Status also uses an
        /// empty string for any byte that casts to a state missing from this table.
        /// </summary>
        internal static Dictionary<ChargerState, string> ChargerStateDescriptors = new Dictionary<ChargerState, string>
        {
            { ChargerState.Unknown, "" },
            { ChargerState.BatNotDetected, "No Battery" },
            { ChargerState.NormalCharging, "Charging" },
            { ChargerState.TimerCharging, "Timer Charging" },
            { ChargerState.Charged, "Charged" },
            { ChargerState.BadBatFault, "Charge Failed" },
            { ChargerState.NtcFault, "NTC Failure" },
        };
    }
}
