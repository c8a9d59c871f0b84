/*
 * Reads the communication section of a target element. Only a serial sub-element is recognised,
 * and when it is present Type becomes Serial.
 */
using Brarolio.Core.Data;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class Communication
  {
    public SupportedCommunication Type { get; private set; }

    public SerialCommunication SerialCommunication { get; private set; }

    public void Load(XElement root)
    {
      Type = SupportedCommunication.Unknown;

      XElement communication = XmlParser.GetElement(
        XmlParser.GetElement(root, XmlTag.COMMUNICATION, true),
          XmlTag.COMM_SERIAL, false);

      // With no serial element, Type stays Unknown and SerialCommunication keeps whatever it held
      // before.
      if (communication != null)
      {
        SerialCommunication = new SerialCommunication();
        SerialCommunication.Load(communication);
        Type = SupportedCommunication.Serial;
      }
    }
  }
}
