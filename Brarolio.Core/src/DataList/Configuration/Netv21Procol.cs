/*
 * Reads a protocol's configuration element for a node address and an optional source address.
 */
using Brarolio.Core.Data;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class Netv21Procol
  {
    public int Address { get; private set; }

    public int SourceAddress { get; private set; } = 254;

    //-----------------------------------------------------------------------

    public void Load(XElement root)
    {
      XElement config = XmlParser.GetElement(root, XmlTag.CONFIG, true);

      int address = -1;
      XmlParser.GetAttribute(config, XmlTag.ADDRESS, ref address, true);
      Address = address;

      // 254 is both the property initializer and the value passed by ref, so it stands unless
      // GetAttribute assigns srcAddr.
      int srcAddr = 254;
      XmlParser.GetAttribute(config, XmlTag.SRC_ADDRESS, ref srcAddr, false);
      SourceAddress = srcAddr;
    }
  }
}
