/*
 * Reads enumeration definitions from XML. Enums.Load builds one Enum from each "enum" child.
 * Enum.Load reads the id, the name and an optional data_size, which defaults to Int8 and must lie
 * between UInt8 and Int64. Each "item" is then stored in Values under its integer value. A missing
 * display falls back to the name, and a duplicate value is rethrown together with the enum id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Brarolio.Core.Data;

namespace Brarolio.Core.DataList
{
    public class EnumValue
    {
        public string Name { get; private set; }
        public string Display { get; private set; }

        public EnumValue(string name, string display)
        {
            Name = name;
            // A null, empty or whitespace display falls back to the name.
            Display = string.IsNullOrWhiteSpace(display) ? name : display;
        }
    }
    public class EnumValues : Dictionary<int, EnumValue> { }

    public class Enum
    {
        public string Name { get; private set; }
        public int ID { get; private set; }
        public DataType DataSize { get; private set; }
        public EnumValues Values;

        public Enum()
        {
            Values = new EnumValues();
        }

        public void Load(XElement root)
        {
            // A missing id or name attribute makes XElement.Attribute return null, so reading
            // Value throws.
            ID = int.Parse(root.Attribute("id").Value);
            Name = root.Attribute("name").Value;

            string type = string.Empty;
            XmlParser.GetAttribute(root, "data_size", ref type, false);
            // The range check relies on the declaration order of DataType, where the integer types
            // sit between UInt8 and Int64.
            this.DataSize = string.IsNullOrEmpty(type) ? DataType.Int8: Parameter.GetType(type);
            if (this.DataSize < DataType.UInt8 ||
                this.DataSize > DataType.Int64)
                throw new Exception(string.Format("Invalid bit mask parameter data size: {0}.", this.DataSize));
            foreach (XElement item in root.Elements("item"))
            {
                int value = int.Parse(item.Attribute("value").Value);
                string name = item.Attribute("name").Value;
                string display = "";
                XmlParser.GetAttribute(item, "display", ref display, false);
                try
                {
                    // Dictionary.Add throws on a duplicate value; the wrapper adds the enum id,
                    // the item value and its name.
                    Values.Add(value, new EnumValue(name, display));
                }
                catch (Exception exc)
                {
                    throw new Exception(string.Format(@"Error loading enum ID = {0}: item ID = {1}; Name = {2}.",
                        ID, value, name), exc);
                }
            }
        }
    }
    public class Enums : List<Enum>
    {
        public void Load(XElement root)
        {
            foreach (XElement enumElem in root.Elements("enum"))
            {
                Enum enumz = new Enum();
                enumz.Load(enumElem);
                Add(enumz);
            }
        }
    }
}
