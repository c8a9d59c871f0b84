/*
 * Reads a target's protocol element. Its name chooses which protocol-specific configuration is
 * built and loaded. The optional password and notify attributes are then read for whichever
 * supported protocol was chosen.
 */
using Brarolio.Core.Data;
using System;
using System.Xml.Linq;

namespace Brarolio.Core.DataList.Configuration
{
  public class Protocol
  {
    public SupportedProtocol Type { get; private set; }

    public Netv21Procol Netv21Procol { get; private set; }
    public ScpProcol ScpProcol { get; private set; }

    internal string Password { get; private set; }
    public bool EnableNotify { get; private set; }

    public void Load(XElement root)
    {
      XElement prot = XmlParser.GetElement(root, XmlTag.PROTOCOL, true);

      string name = string.Empty;
      XmlParser.GetAttribute(prot, XmlTag.NAME, ref name, true);

      // Type is reset first, so if a protocol loader throws, Type is left Unknown.
      Type = SupportedProtocol.Unknown;
      // Matching is case-insensitive. "scp" and "cp" both select the SCP configuration, and any
      // other name throws before password and notify are read.
      switch (name.ToLower())
      {
        case "netv21":
          Netv21Procol = new Netv21Procol();
          Netv21Procol.Load(prot);
          Type = SupportedProtocol.Netv21;
          break;

        case "scp":
        case "cp":
          ScpProcol = new ScpProcol();
          ScpProcol.Load(prot);
          Type = SupportedProtocol.Scp;
          break;

        default:
          throw new Exception($"Communication protocol {name} not supported.");
      }

      string pwd = string.Empty;
      XmlParser.GetAttribute(prot, XmlTag.PASSWORD, ref pwd, false);
      Password = pwd;

      bool notify = false;
      XmlParser.GetAttribute(prot, XmlTag.NOTIFY, ref notify, false);
      EnableNotify = notify;
    }
  }
}
