/*
 * Named values that the data classes use for device settings, each backed by an int starting at
 * zero.
 */
namespace SeldeVo.MtpMth.Data
{    
    public enum BatteryDataMode : int
    {
        Normal = 0,
        Extended = 1,
    }
    /// <summary>
    /// DebugData casts a raw byte to this enum, so a byte above 2 produces an unnamed value.
    /// </summary>
    public enum BatteryTxMode : int
    {
        Normal = 0,
        Always1 = 1,
        Always0 = 2,
    }
    public enum BatteryType : int
    {
        Alkaline = 0,
        NiMh = 1,
        Lithium = 2
    }
    public enum LedMode : int
    {
        None = 0,
        ModPeak = 1,
        Ptt = 2
    }
    public enum LowPassFilter : int
    {
        LP_12K = 0,
        LP_15K = 1,
        LP_20K = 2
    }
    public enum MicMode : int
    {
        Wires2 = 0,
        Wires2_Bias = 1,
        Wires3 = 2,
        Wires2_Phase = 3,
        Wires2_Phase_Bias = 4
    }
    public enum ModulationBandwidth : int
    {
        Wide = 0,
        Narrow = 1,
    }
    public enum PttMode : int
    {
        Disabled = 0,
        Normal = 1,
        Muting = 2,
        NoData = 3
    }   
}
