namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// How a device row and its live controls show the device's errors. The values keep the order
    /// of Devices.DataTreatmentForAlarmColors (INIT, ORANGE, RED), as the grid reads ChN_TypeWarning
    /// with those values.
    /// </summary>
    public enum ViewStatus
    {
        Normal,
        Warning,
        Alarm
    }
}
