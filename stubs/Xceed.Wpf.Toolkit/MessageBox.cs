// Stand-in for Xceed.Wpf.Toolkit, written for this project: WpfSelvaVio only names this type in
// using aliases (MessageBox = Xceed.Wpf.Toolkit.MessageBox) and calls none of its members.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class MessageBox : Control
    {
    }
}
