/*
 * Declares what a channel view exposes: its render element, default size, flags, bitmap and status
 * refresh, size proposals, and the device, channel, controller and index it belongs to.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace Wpf_SelvaVio
{
  public interface IChannelInterface
  {
    event System.EventHandler ResizeEvent;
    
    UIElement RenderLayer { get; set; }
    double DefaultWidth { get; set; }
    double DefaultHeight { get; set; }
    bool Monitored { get; set; }
    int StepSize { get; set; }
    bool Clicked { get; set; }
    void Refresh(WriteableBitmap SrcBmp);
    void StatusRefresh();
    bool SizeProposed(double newwidth, double newheight);
    /// <summary>
    /// Write-only: callers can set it but cannot read it back through this interface.
    /// </summary>
    bool ShowBatteryPercentage { set; }
    SeldeVo.WDevice Device { get; }
    SeldeVo.Channel Channel { get; }
    Devices.IDeviceControl DeviceController { get; }
    int Index { get; }
  }

}
