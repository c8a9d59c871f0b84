namespace Wpf_SelvaVio
{
    /// <summary>
    /// The column (reading or setting) a ConfigParam of the walk test or the device log stands for.
    /// </summary>
    public enum ConfigParamType
    {
        DeviceModel,
        DeviceBattery,
        ChName,
        GrCh,
        Freq,
        Detector,
        RssiA,
        RssiB,
        ChannelNoiseA,
        ChannelNoiseB,
        ChannelMargin,
        RssiSq,
        NoiseSq,
        ModRms,
        ModPeak,
        Ptt,
        Battery,
        Status
    }

    /// <summary>
    /// What changed in a ConfigParam: Solo/RevertSolo/Hide act on the whole device, Selection and
    /// Color on one channel's curve, Value on its setting (e.g. the detector).
    /// </summary>
    public enum ParamChangedType
    {
        Selection,
        Color,
        Value,
        Solo,
        RevertSolo,
        Hide
    }
}
