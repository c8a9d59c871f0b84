/*
 * Reads the baud rate attribute from the serial element; -1 stands unless GetAttribute assigns it.
 */
using Brarolio.Core.Data;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class SerialCommunication
  {
    public int Baudrate { get; private set; }

    public void Load(XElement root)
    {
      int baudrate = -1;
      XmlParser.GetAttribute(root, XmlTag.BAUD_RATE, ref baudrate, true);
      Baudrate = baudrate;
    }
  }
}
