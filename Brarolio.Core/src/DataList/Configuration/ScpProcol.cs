/*
 * Reads a node address from the protocol's configuration element; the local -1 stands unless
 * GetAttribute assigns it.
 */
using Brarolio.Core.Data;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class ScpProcol
  {
    public int Address { get; private set; }

    public void Load(XElement root)
    {
      XElement config = XmlParser.GetElement(root, XmlTag.CONFIG, true);

      int address = -1;
      XmlParser.GetAttribute(config, XmlTag.ADDRESS, ref address, true);
      Address = address;
    }
  }
}
