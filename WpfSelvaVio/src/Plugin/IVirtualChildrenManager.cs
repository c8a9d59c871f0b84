/*
 * Declares an internal contract that resets virtual channel show data and queries it by index.
 */
using Wpf_SelvaVio.Devices;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
  interface IVirtualChildrenManager
  {
    void ResetVirtualChannelShowData();
    bool IsVirtualChannelActiveOnShow(int index);
  }
}
