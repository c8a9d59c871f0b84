namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// How a tool window is opened (IWindowService.OpenWindow).
    /// </summary>
    public class WindowOpenData
    {
    }
}
