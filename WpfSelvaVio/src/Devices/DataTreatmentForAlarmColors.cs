namespace Wpf_SelvaVio.Devices.ModuleCtrl.MRK9x0.Colors
{
    /// <summary>
    /// The TypeWarning values a list control reports for a channel: INIT clears the alarm, ORANGE
    /// and RED colour the grid row (in the order of ViewStatus Normal, Warning, Alarm).
    /// </summary>
    public enum DataTreatmentForAlarmColors
    {
        INIT,
        ORANGE,
        RED
    }
}
