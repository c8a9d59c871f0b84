/*
 * Loads a device model's parameter definitions from an XML data list into enums, domains and an
 * address-keyed lookup, then decodes data list replies against that lookup. LoadFromXml must run
 * before any reply is decoded, because GetParameterFromPayload and Data_SetFromPayload find
 * parameters only through the _parameters dictionary that LoadParameter fills. Each parameter is
 * reachable both from its Domain and by its packed address, and both views hold the same Parameter
 * objects. A data reply updates its parameter and, when the value bytes changed since the previous
 * reply, asks Sender to read the linked parameters again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Parameters of one device model read from its XML data list:
    /// data_list > enums > enum (id, name) > item (value, name), and
    /// data_list > parameters > domain (id, name) > parameter (id, name, display_name, type, access,
    /// index, supported_ver, enum_id, resolution, length, is_null_terminated) with an optional
    /// read_on_param_change > parameter (domain_id, id) list of parameters to read again when its
    /// value changes. An address holds the domain in bits 28-31, the ID in bits 16-27 and the index
    /// in bits 0-15.
    /// </summary>
    public partial class DataList
    {
        /// <summary>
        /// Shift amounts used by GetAddress; the element index takes the low 16 bits.
        /// </summary>
        private const int DOMAIN_BIT_POS = 28;
        private const int ID_BIT_POS = 16;

        /// <summary>
        /// Every loaded parameter by packed address, with one entry per element of an indexed
        /// parameter; keys must be unique, since Add throws on a repeat.
        /// </summary>
        private readonly Dictionary<uint, Parameter> _parameters = new Dictionary<uint, Parameter>();

        public WDevice.Device Model { get; private set; }
        public AppMsgSender Sender { get; set; }
        public string AdvancedPassword { get; set; }
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public Enums Enums { get; } = new Enums();
        public Domains Domains { get; } = new Domains();

        public DataList(WDevice.Device model)
        {
            Model = model;
        }

        /// <summary>
        /// Replaces the loaded definitions; binaryHandler, when given, decodes every binary parameter.
        /// </summary>
        public void LoadFromXml(Stream stream, EventHandler<SetFromPayloadEventEventArgs> binaryHandler)
        {
            // Clearing first makes a second load replace the definitions rather than merge; a load
            // that throws midway keeps only what was read before the failure.
            Enums.Clear();
            Domains.Clear();
            _parameters.Clear();

            XElement root;
            // The stream is disposed here, so callers cannot reuse it after the load.
            using (stream)
                root = XDocument.Load(stream).Element(XmlTag.ROOT);
            if (root == null)
                throw new InvalidDataException("XML root node data_list missing.");

            foreach (XElement e in root.Elements(XmlTag.ENUMS).Elements(XmlTag.ENUM))
            {
                // The int cast throws when the id attribute is missing, and a repeated enum ID
                // makes Enums.Add throw.
                var en = new EnumDefinition { ID = (int)e.Attribute(XmlTag.ID), Name = (string)e.Attribute(XmlTag.NAME) };
                foreach (XElement item in e.Elements(XmlTag.ITEM))
                    en.Values.Add((int)item.Attribute(XmlTag.VALUE), (string)item.Attribute(XmlTag.NAME));
                Enums.Add(en.ID, en);
            }

            XElement parameters = root.Element(XmlTag.PARAMETERS);
            if (parameters == null)
                throw new InvalidDataException("XML node parameters missing.");

            foreach (XElement d in parameters.Elements(XmlTag.DOMAIN))
            {
                var domain = new Domain { ID = (int)d.Attribute(XmlTag.ID), Name = (string)d.Attribute(XmlTag.NAME) };
                Domains.Add(domain.ID, domain);
                foreach (XElement p in d.Elements(XmlTag.PARAMETER))
                    LoadParameter(domain, p, binaryHandler);
            }
        }

        private void LoadParameter(Domain domain, XElement x, EventHandler<SetFromPayloadEventEventArgs> binaryHandler)
        {
            int id = (int)x.Attribute(XmlTag.ID);
            // A missing index attribute gives 0; both 0 and 1 yield a single parameter with Index
            // -1, while 3 yields three instances with Index 0, 1 and 2.
            int count = (int?)x.Attribute(XmlTag.INDEX) ?? 0;
            string typeName = (string)x.Attribute(XmlTag.TYPE);
            // Parsing ignores case; a missing or unknown type becomes Unknown, which the switch
            // below rejects.
            if (!Enum.TryParse(typeName, true, out DataType type))
                type = DataType.Unknown;

            for (int i = 0; i < Math.Max(count, 1); i++)
            {
                Parameter p;
                switch (type)
                {
                    case DataType.String:
                        // A missing is_null_terminated counts as true, so MaxLength is one less
                        // than the length.
                        p = new StringParameter((int)x.Attribute(XmlTag.LENGTH), (bool?)x.Attribute(XmlTag.IS_NULL_TERMINATED) ?? true);
                        break;
                    case DataType.Binary:
                        p = new BinaryParameter((int)x.Attribute(XmlTag.LENGTH));
                        if (binaryHandler != null)
                            ((BinaryParameter)p).SetFromPayloadEvent += binaryHandler;
                        break;
                    case DataType.Float32:
                        p = new FloatParameter { ProtcolDataSize = 4 };
                        break;
                    case DataType.Int8:
                    case DataType.UInt8:
                    case DataType.Int16:
                    case DataType.UInt16:
                    case DataType.Int32:
                    case DataType.UInt32:
                    case DataType.Int64:
                    case DataType.UInt64:
                        // DataType lists the signed sizes, then the unsigned ones: Int8/UInt8 take 1 byte,
                        // Int16/UInt16 2, Int32/UInt32 4 and Int64/UInt64 8.
                        p = new IntParameter { ProtcolDataSize = 1 << ((int)type % 4), EnumId = (int?)x.Attribute(XmlTag.ENUM_ID) ?? -1 };
                        break;
                    default:
                        // Float64 and Unknown also land here, which aborts the whole load.
                        throw new InvalidDataException(string.Format("Data list parameter {0}.0x{1:X}: type '{2}' not supported.", domain.ID, id, typeName));
                }

                if (p is NumericParameter n)
                {
                    // Without attributes the resolution is 1.0, so values are sent unscaled, and
                    // there is no upper limit.
                    n.Resolution = (double?)x.Attribute(XmlTag.RESOLUTION) ?? 1.0;
                    n.Maximum = (double?)x.Attribute(XmlTag.MAX) ?? double.MaxValue;
                }
                p.ID = id;
                p.DomainId = domain.ID;
                p.Index = (count > 1) ? i : -1;
                p.Type = type;
                p.Name = (string)x.Attribute(XmlTag.NAME);
                p.DisplayName = (string)x.Attribute(XmlTag.DISPLAY_NAME) ?? p.Name;
                // A missing or unparsable access attribute makes the parameter read-only.
                p.Access = Enum.TryParse((string)x.Attribute(XmlTag.ACCESS), true, out Access access) ? access : Access.R;
                p.SupportedVersion = (string)x.Attribute(XmlTag.SUPPORTED_VER);
                // A single parameter is addressed with index 0, the same address that element 0 of
                // an indexed one would get.
                p.Address = GetAddress(domain.ID, id, Math.Max(p.Index, 0));
                foreach (XElement r in x.Elements(XmlTag.READ_ON_PARAM_CHANGE).Elements(XmlTag.PARAMETER))
                    p.ReadOnChange.Add(new Tuple<int, int>((int?)r.Attribute(XmlTag.DOMAIN_ID) ?? domain.ID, (int)r.Attribute(XmlTag.ID)));

                // Indexed parameters are grouped by element index, so ChParameters[2] holds
                // element 2 of every indexed parameter in the domain.
                if (count > 1)
                {
                    if (!domain.ChParameters.ContainsKey(i))
                        domain.ChParameters.Add(i, new Parameters());
                    domain.ChParameters[i].Add(id, p);
                }
                else
                {
                    domain.Parameters.Add(id, p);
                }
                // Two parameters that pack to the same address make this Add throw.
                _parameters.Add(p.Address, p);
            }
        }

        private static uint GetAddress(int domain, int id, int index)
        {
            // Example: domain 2, ID 0x15 and index 3 give 0x20000000 | 0x00150000 | 3 =
            // 0x20150003.
            return ((uint)domain << DOMAIN_BIT_POS) | ((uint)id << ID_BIT_POS) | (uint)index;
        }

        /// <summary>
        /// Protocol version reply: major then minor byte.
        /// </summary>
        public void Ver_SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data.Length - index >= 2, "Data list version: invalid response buffer length.");
            MajorVersion = data[index];
            MinorVersion = data[index + 1];
        }

        /// <summary>
        /// The parameter whose address starts at index, or null.
        /// </summary>
        public Parameter GetParameterFromPayload(byte[] data, int index)
        {
            Parameter parameter = null;
            if (data.Length - index >= 4)
                _parameters.TryGetValue(BitConverter.ToUInt32(data, index), out parameter);
            return parameter;
        }

        /// <summary>
        /// Data reply: address, then the value. A readable parameter takes the value; when its value
        /// bytes differ from the last reply, the parameters of its read_on_param_change list are
        /// read again through Sender.
        /// </summary>
        public Parameter Data_SetFromPayload(byte[] data, int index)
        {
            Parameter parameter = GetParameterFromPayload(data, index);
            if (parameter == null)
            {
                DebugAssert.Assert(false, "Received response from not handled data list parameter.");
                return null;
            }

            if ((parameter.Access & Access.R) != 0)
            {
                // The value starts right after the 4-byte address.
                parameter.SetFromPayload(data, index + 4);

                byte[] value = data.Skip(index + 4).Take(parameter.ProtcolDataSize).ToArray();
                // The first reply only records LastPayload, so the links fire only on a later
                // reply whose bytes differ.
                bool changed = parameter.LastPayload != null && !parameter.LastPayload.SequenceEqual(value);
                parameter.LastPayload = value;
                if (changed)
                {
                    foreach (Tuple<int, int> link in parameter.ReadOnChange)
                    {
                        // The linked parameter is looked up at this parameter's index, so element
                        // 2 re-reads element 2 of the linked ID, and a single parameter uses index
                        // 0; links with no loaded parameter are skipped and nothing is sent while
                        // Sender is null.
                        if (_parameters.TryGetValue(GetAddress(link.Item1, link.Item2, Math.Max(parameter.Index, 0)), out Parameter linked))
                            Sender?.SendCmd_DataListReadData(linked);
                    }
                }
            }

            return parameter;
        }
    }
}
