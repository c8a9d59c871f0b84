/*
 * Reads, from an address element, the bit widths of the index, parameter-ID and domain-ID fields
 * of a 32-bit parameter address.
 */
using Brarolio.Core.Data;
using System;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class ParameterAddress
  {
    public int IndexBits { get; private set; }

    public int ParamIdBits { get; private set; }

    public int DomainIdBits { get; private set; }

    public void Load(XElement root)
    {
      XElement addr = XmlParser.GetElement(root, XmlTag.ADDRESS, true);

      int indexBits = -1;
      XmlParser.GetAttribute(addr, XmlTag.INDEX_BITS, ref indexBits, true);

      int paramIdBits = -1;
      XmlParser.GetAttribute(addr, XmlTag.PARAM_ID_BITS, ref paramIdBits, true);

      int domainIdBits = -1;
      XmlParser.GetAttribute(addr, XmlTag.DOMAIN_ID_BITS, ref domainIdBits, true);

      // The widths must fill exactly 32 bits, for example 16 + 12 + 4. Otherwise it throws before
      // any property changes, so earlier values survive a failed load.
      if ((indexBits + paramIdBits + domainIdBits) != 32)
      {
        throw new Exception("Datalist configuration address fields must be sum to 32.");
      }

      IndexBits = indexBits;
      ParamIdBits = paramIdBits;
      DomainIdBits = domainIdBits;
    }
  }
}
