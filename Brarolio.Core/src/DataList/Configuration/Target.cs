/*
 * Describes the device a data list belongs to. Load reads the customer and device names from the
 * target element, then passes that same element to the communication and protocol loaders.
 */
using Brarolio.Core.Data;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class Target : ModelBase
  {
    private string _customer;
    private string _device;

    /// <summary>
    /// Customer and Device write through ModelBase.Set, unlike the other properties in this class.
    /// </summary>
    public string Customer
    {
      get => _customer;
      internal set => Set(ref _customer, value);
    }

    public string Device
    {
      get => _device;
      internal set => Set(ref _device, value);
    }

    public Communication Communication { get; private set; }
    public Protocol Protocol { get; private set; }

    //-----------------------------------------------------------------------

    public Target()
    {
      // Both sub-objects are created once here and reloaded in place by Load, so references that
      // callers hold keep pointing at current data.
      Communication = new Communication();
      Protocol = new Protocol();
    }

    //-----------------------------------------------------------------------

    public void Load(XElement root)
    {
      XElement target = XmlParser.GetElement(root, XmlTag.TARGET, true);

      string customer = "";
      XmlParser.GetAttribute(target, XmlTag.CUSTOMER, ref customer, true);
      Customer = customer;

      string device = "";
      XmlParser.GetAttribute(target, XmlTag.DEVICE, ref device, true);
      Device = device;

      // Communication loads before Protocol, so a protocol error throws after customer, device and
      // communication have already been updated.
      Communication.Load(target);
      Protocol.Load(target);
    }
  }
}
