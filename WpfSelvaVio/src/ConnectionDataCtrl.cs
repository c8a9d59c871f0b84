using System.Windows.Controls;
using SeldeVo;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The link of a grid row: the connection text shown for it and the device found on it.
    /// </summary>
    public class ConnectionDataCtrl : TextBlock
    {
        public ConnectionDataCtrl(string textConnection)
        {
            TextConnection = textConnection;
        }

        public WDevice DiscoveredDevice { get; set; }

        public string TextConnection
        {
            get => Text;
            set => Text = value;
        }
    }
}
