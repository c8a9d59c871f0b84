namespace Wpf_SelvaVio
{
    /// <summary>
    /// A resizable frame around a monitored panel.
    /// </summary>
    public interface IMonitorInterface
    {
        double DefaultWidth { get; set; }
        double DefaultHeight { get; set; }
        int StepWidth { get; set; }
        int StepHeight { get; set; }
        object Content { get; set; }
    }
}
