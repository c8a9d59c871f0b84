/*
 * Declares small shared enums and constants: RF type and mode, antenna inputs, LED colours,
 * optical power states and min/max index pairs. Const holds the chunk command bytes that SetStatus
 * compares against. In the shown channels, only CHUNK_DATA_LINK_CH leads to a status update.
 */
namespace SeldeVo.BFLx2
{
    public enum RfType
    {
        Unknown,
        TX,
        RX
    }

    public enum RfMode
    {
        Ifb,
        Ant
    }

	public enum AntennaInput
    {
        AntennaIn_1 = 0,
        AntennaIn_2,
        /// <summary>
        /// Num follows the inputs, so its value is their count, 2.
        /// </summary>
        Num
    }

    public enum Led 
    {
        Off,
        Red,
        Green,
        Blue,
    }

    internal static class Const
    {
        internal const int CHUNK_DATA_COMMON = 1;
        internal const int CHUNK_DATA_LINK_CH = 2;
    }

    public enum OptPower
    {
        Min,
        Max,
        NUM
    }

    public enum OpticalPowerState
    {
        NotInitialized,
        PowerLost,              // Optical Loss
        PowerLow,               // Optical Input Power Low
        OK,
        PowerHigh,              // Optical Input Power High
        PowerOverload,          // Optical Input Power Overdriven
    }

    public enum Limit
    {
        Min,
        Max,
        NUM
    }

    public enum ExtIfbAmpl
    {
        None,
        Custom,
        Mpa4,
        Paw,
    }

}
