/*
 * Builds a domain's parameter table from an XML element. Load reads the domain's own attributes,
 * then walks each group and its parameter elements. For each parameter it creates one typed object
 * per array element, stamps the shared fields on each, packs a protocol address from the
 * configured bit widths, and adds the object to Parameters keyed by that address. Errors from the
 * type-specific loaders are rethrown with the domain, group and id attached. Reset empties the
 * table; Load does not call it, so reloading adds to whatever is already there.
 */
using Brarolio.Core.Data;
using Brarolio.Core.DataList.Configuration;
using Brarolio.Core.Communication.Protocol.Netv21;
using System;
using System.Xml.Linq;
using static Brarolio.Core.DataList.DataListConfiguration;

namespace Brarolio.Core.DataList
{
    public class Domain
    {
        public string Name { get; private set; }
        public int ID { get; private set; }
        /// <summary>
        /// Destination address copied onto every parameter; the byte cast keeps only the low eight
        /// bits of the resolved value, so 300 becomes 44 in the default unchecked context.
        /// </summary>
        public byte Address { get; private set; }
        public bool IsPassworddRequired { get; private set; }
        /// <summary>
        /// Filled by LoadGroup and keyed by each parameter's packed protocol address.
        /// </summary>
        public Parameters Parameters { get; private set; }

        public Domain()
        {
            Reset();
        }

        /// <summary>
        /// The collection is created only on first use and then cleared, so the same instance
        /// survives reloads.
        /// </summary>
        internal void Reset()
        {
            if (Parameters == null)
                Parameters = new Parameters();

            Parameters.Clear();
        }

        public void Load(XElement root, DataListConfiguration config, Enums enums, BitMaskData bitMaskData)
        {
            // A missing id or name attribute fails on .Value, and a non-numeric id makes int.Parse
            // throw FormatException.
            ID = int.Parse(root.Attribute("id").Value);
            Name = root.Attribute("name").Value;

            bool requirePassword = false;
            XmlParser.GetAttribute(root, "require_password", ref requirePassword, false);
            IsPassworddRequired = requirePassword;

            int address;
            // The default address is the Netv21 protocol address when that protocol is configured
            // and 0 otherwise; an "address" attribute read next can replace it.
            if (config.Target.Protocol.Type == SupportedProtocol.Netv21)
                address = config.Target.Protocol.Netv21Procol.Address;
            else
                address = 0;

            XmlParser.GetAttribute(root, "address", ref address, false);
            Address = (byte)address;

            // Groups load in document order, each adding its parameters to the same table.
            foreach (XElement x in root.Elements("group"))
                LoadGroup(x, config, enums, bitMaskData);
        }

        private void LoadGroup(XElement root, DataListConfiguration config, Enums enums, BitMaskData bitMaskData)
        {
            // The id begins at the required base_id and is carried across the parameter loop. A
            // parameter with its own id restarts the sequence there. With base_id 10 and an id of
            // 20 on the second of three parameters, the ids become 10, 20 and 21.
            int id = -1;
            XmlParser.GetAttribute(root, "base_id", ref id, true);

            string groupName = string.Empty;
            XmlParser.GetAttribute(root, "name", ref groupName, true);

            string groupComment = string.Empty;
            XmlParser.GetAttribute(root, "descr", ref groupComment, false);


            foreach (XElement x in root.Elements("parameter"))
            {
                XmlParser.GetAttribute(x, "id", ref id, false);

                /* Data type */
                string strType = string.Empty;
                XmlParser.GetAttribute(x, "type", ref strType, true);
                DataType dataType = Parameter.GetType(strType);

                /* Access mode */
                string strAccess = string.Empty;
                XmlParser.GetAttribute(x, "access", ref strAccess, true);
                Access access = Parameter.GetAccess(strAccess);

                string unit = string.Empty;
                XmlParser.GetAttribute(x, "unit", ref unit, false);

                string paramName = string.Empty;
                XmlParser.GetAttribute(x, "name", ref paramName, true);

                string description = string.Empty;
                XmlParser.GetAttribute(x, "descr", ref description, false);

                string firmwareVer = string.Empty;
                XmlParser.GetAttribute(x, "supported_ver", ref firmwareVer, false);


                // Kept as raw text; numeric types left without a default get "0" inside the switch
                // below.
                string defaultValue = string.Empty;
                XmlParser.GetAttribute(x, "default", ref defaultValue, false);


                // Element count of an array parameter. Values of 0 or 1 produce one scalar, and
                // larger values produce that many elements. With index 4 you get name[0]..name[3],
                // with Index set to 0..3, while a scalar gets Index -1.
                int index = 0;
                XmlParser.GetAttribute(x, "index", ref index, false);

                Parameter[] parameters;
                if (index > 1)
                    parameters = new Parameter[index];
                else
                    parameters = new Parameter[1];

                // Each loader fills every slot of the array. Array types and unrecognised types
                // throw, and any failure is rewrapped with the domain ID, group name and id,
                // keeping the original as the inner exception.
                try
                {
                    switch (dataType)
                    {
                        case DataType.String:
                            LoadStringParameter(x, parameters);
                            break;

                        case DataType.Bool:
                            LoadBoolParameter(x, parameters);
                            break;

                        case DataType.Binary:
                            LoadBinaryParameter(x, parameters);
                            break;

                        case DataType.Array:
                            throw new Exception("Array parameter not supported.");

                        case DataType.Enum:
                            LoadEnumParameter(x, enums, parameters);
                            break;

                        case DataType.UInt8:
                        case DataType.Int8:
                        case DataType.UInt16:
                        case DataType.Int16:
                        case DataType.UInt32:
                        case DataType.Int32:
                        case DataType.Int64:
                        case DataType.UInt64:
                        case DataType.Float32:
                        case DataType.Float64:
                            LoadNumericParameter(x, dataType, parameters);

                            // Only numeric types receive this fallback; other types keep an empty
                            // default.
                            if (string.IsNullOrEmpty(defaultValue))
                                defaultValue = "0";
                            break;

                        case DataType.BitMask:
                            LoadBitMask(x, bitMaskData, parameters);
                            break;

                        default:
                            throw new Exception("Unknown parameter.");
                    }
                }
                catch (Exception e)
                {
                    throw new Exception($"Error loading parameter: Domain={ID}, Group={groupName}, ID={id}.", e);
                }


                // The array position drives three things: the Index value, the name suffix and the
                // index bits of the address.
                int offset = 0;
                foreach (Parameter p in parameters)
                {
                    // The change-triggered read list is parsed again for each element, so every
                    // element holds its own list.
                    if (x.Element("read_on_param_change") != null)
                        p.LoadParametersToReadOnChangeList(x.Element("read_on_param_change"));

                    p.DomainId = ID;
                    p.DomainName = Name;
                    p.GroupName = groupName;
                    // The length test, rather than the index attribute, decides array style. This
                    // is why index 1 and index 0 both give an unsuffixed name and Index -1.
                    p.Index = (parameters.Length > 1 ? offset : -1);
                    p.ProtocolDestionationAddress = Address;
                    p.DataType = dataType;
                    p.Access = access;
                    p.ID = id;
                    p.Name = (parameters.Length > 1 ? $"{paramName}[{offset}]" : paramName);
                    p.Description = (string.IsNullOrEmpty(description) ? "-" : description);
                    p.Unit = unit;
                    p.DefaultValue = defaultValue;
                    p.MinimumSupportedVersion = (string.IsNullOrEmpty(firmwareVer) ? null : firmwareVer);

                    // Domain ID, parameter id and offset are packed using the bit widths from the
                    // configuration. Because the offset is included, elements of one array get
                    // different addresses even though they share an id.
                    p.Address = ProtocolAddress.CreateAddress(
                        config.ParameterAddress.DomainIdBits,
                        config.ParameterAddress.ParamIdBits,
                        config.ParameterAddress.IndexBits,
                        ID,
                        id,
                        offset);

                    // parameters[offset] is the same object as p, so the entry stored is the one
                    // just filled in.
                    Parameters.Add(p.Address, parameters[offset]);

                    offset++;
                }

                // The increment runs once per parameter element, not per array element, so an
                // array of any length uses up a single id.
                id++;
            }
        }

        /// <summary>
        /// The length attribute is required. Null termination defaults to true when the attribute
        /// is absent, and each array element gets its own instance with the same settings.
        /// </summary>
        private void LoadStringParameter(XElement root, Parameter[] parameters)
        {
            int length = 0;
            XmlParser.GetAttribute(root, "length", ref length, true);

            bool isNullTerminated = true;
            XmlParser.GetAttribute(root, "is_null_terminated", ref isNullTerminated, false);

            parameters[0] = new StringParameter(length, isNullTerminated);

            if (parameters.Length > 1)
            {
                for (int i = 1; i < parameters.Length; i++)
                    parameters[i] = new StringParameter(length, isNullTerminated);
            }
        }

        /// <summary>
        /// Takes no attributes from the element; each slot just gets a fresh BoolParameter.
        /// </summary>
        private void LoadBoolParameter(XElement root, Parameter[] parameters)
        {
            parameters[0] = new BoolParameter();

            if (parameters.Length > 1)
            {
                for (int i = 1; i < parameters.Length; i++)
                    parameters[i] = new BoolParameter();
            }
        }

        /// <summary>
        /// The size starts at 0, so leaving the attribute out hits the check below, as does a zero
        /// or negative value.
        /// </summary>
        private void LoadBinaryParameter(XElement root, Parameter[] parameters)
        {
            int size = 0;
            XmlParser.GetAttribute(root, "size", ref size, false);

            if (size <= 0)
                throw new Exception("Binary parameter can't be declared of null or negative size.");

            parameters[0] = new BinaryParameter(size);

            if (parameters.Length > 1)
            {
                for (int i = 1; i < parameters.Length; i++)
                    parameters[i] = new BinaryParameter(size);
            }
        }

        /// <summary>
        /// The enum is looked up by enum_name first. If the name is absent or matches nothing, the
        /// required enum_id is read and used instead. Every array element shares the same enum
        /// definition object.
        /// </summary>
        private void LoadEnumParameter(XElement root, Enums enums, Parameter[] parameters)
        {
            Enum en = null;
            int enum_id = -1;
            string enum_name = "";

            //find enum definition, enum name has preferrence over id
            XmlParser.GetAttribute(root, "enum_name", ref enum_name, false);

            if (!string.IsNullOrEmpty(enum_name))
            {
                en = enums.Find(x => x.Name == enum_name);
                if (en != null)
                    enum_id = en.ID;
            }

            //try to find enum with id
            if (en == null)
            {
                XmlParser.GetAttribute(root, "enum_id", ref enum_id, true);
                en = enums.Find(x => x.ID == enum_id);
            }

            if (en == null)
                throw new Exception($"Enum ID {enum_id} not defined.");

            parameters[0] = new EnumParameter(en);

            if (parameters.Length > 1)
            {
                for (int i = 1; i < parameters.Length; i++)
                    parameters[i] = new EnumParameter(en);
            }
        }

        /// <summary>
        /// Min and max default to the limits of the given data type, base to 10, and resolution and
        /// step to 1.0. Unit is read again here from the same element, separately from the copy
        /// that LoadGroup stamps on every parameter.
        /// </summary>
        private void LoadNumericParameter(XElement root, DataType type, Parameter[] parameters)
        {
            string unit = string.Empty;
            XmlParser.GetAttribute(root, "unit", ref unit, false);

            double min = NumericParameter.GetMinimumTypeValue(type);
            XmlParser.GetAttribute(root, "min", ref min, false);

            double max = NumericParameter.GetMaximumTypeValue(type);
            XmlParser.GetAttribute(root, "max", ref max, false);

            int @base = 10;
            XmlParser.GetAttribute(root, "base", ref @base, false);

            double resolution = 1.0;
            XmlParser.GetAttribute(root, "resolution", ref resolution, false);
            // Zero is checked before IsResolutionValid, so it is reported as DivideByZeroException
            // rather than ArgumentException.
            if (resolution == 0)
                throw new DivideByZeroException("Resolution parameter can not be 0.");

            if (!NumericParameter.IsResolutionValid(resolution))
                throw new ArgumentException($"Resolution {resolution} not allowed.");

            double step = 1.0;
            XmlParser.GetAttribute(root, "step", ref step, false);

            parameters[0] = new NumericParameter(unit, min, max, resolution, step, @base);

            if (parameters.Length > 1)
            {
                for (int i = 1; i < parameters.Length; i++)
                    parameters[i] = new NumericParameter(unit, min, max, resolution, step, @base);
            }
        }

        /// <summary>
        /// The required bit_mask_id is first checked with Find, so an undefined id throws with a
        /// clear message. The constructor argument is then taken through the bitMasks indexer.
        /// </summary>
        private void LoadBitMask(XElement root, BitMaskData bitMasks, Parameter[] parameters)
        {
            int id = -1;
            XmlParser.GetAttribute(root, "bit_mask_id", ref id, true);

            BitMask bm = bitMasks.Find(x => x.ID == id);
            if (bm == null)
                throw new Exception($"BitMask data id {id} not defined.");

            parameters[0] = new BitMaskParameter(bitMasks[id]);

            if (parameters.Length > 1)
            {
                for (int i = 1; i < parameters.Length; i++)
                    parameters[i] = new BitMaskParameter(bitMasks[id]);
            }
        }
    }
}
