using System.Windows;

namespace Wpf_SelvaVio.MFL
{
    /// <summary>
    /// Parameter panel of a transmitting optical link of an MFL: the same settings as a receiving
    /// link's, which NewAdvParameterWnd lays out before the receiving ones.
    /// </summary>
    public class NewAdvTxChannelParam : NewAdvRxChannelParam
    {
        public NewAdvTxChannelParam(SeldeVo.MFL.MFL Device, int IndexCh, Window Wnd)
            : base(Device, IndexCh, Wnd)
        {
        }
    }
}
