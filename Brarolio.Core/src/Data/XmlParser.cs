/*
 * Extension methods on XElement read a named child element or attribute, convert its text to int,
 * bool, double or string, and write it into the caller's ref variable. A missing item that is
 * marked mandatory ends in a MissingFieldException carrying the owning element's name and line
 * position. Element getters are mandatory by default and attribute getters are optional by
 * default. The class keeps no state, so calls can come in any order.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Brarolio.Core.Data
{
    public static class XmlParser 
    {
        /// <summary>
        /// Always throws, naming the missing element with the parent's line and column, which are
        /// zero when line info was not loaded.
        /// </summary>
        private static void RaiseMissingElementException(XElement node, string name)
        {
            IXmlLineInfo xmlLineInfo = node;
            // The XElement cast always succeeds because every XElement implements IXmlLineInfo.
            throw new MissingFieldException(string.Format("XML missing element '{0}' in node '{1}' - Position: {2},{3}.", name, node.Name, xmlLineInfo.LineNumber, xmlLineInfo.LinePosition));
        }

        /// <summary>
        /// Get and XML element.
        /// </summary>
        public static XElement GetElement(this XElement parent, string name, bool mandatory = true)
        {
            // A plain string converts to an XName with no namespace, so a child in a namespace is
            // not matched. If several children share the name, the first one is used.
            XElement element = parent.Element(name);
            if( element != null )
            {
                return element;
            }

            if (mandatory)
            {
                // The call always throws, so the null return below is reached only when the
                // element is optional.
                RaiseMissingElementException(parent, name);
            }

            return null;

        }

        /// <summary>
        /// The return value is always false, including when the element was found; callers should
        /// not use it to detect presence.
        /// </summary>
        public static bool GetElementValue(this XElement parent, string name, ref int value, bool mandatory = true)
        {
            var result = false;
            XElement element = parent.Element(name);
            if (element != null)
            {
                // The text is parsed in the current culture. An empty element gives a
                // FormatException, and a number outside the Int32 range gives an
                // OverflowException.
                value = Convert.ToInt32(element.Value);
                return result;
            }

            if (mandatory)
            {
                RaiseMissingElementException(parent, name);
            }

            return result;
        }

        public static bool GetElementValue(this XElement parent, string name, ref bool value, bool mandatory = true)
        {
            var result = false;
            XElement element = parent.Element(name);
            if (element != null)
            {
                // This accepts "true" or "false" in any letter case, with surrounding whitespace.
                // Text such as "1" or "yes" throws a FormatException.
                value = Convert.ToBoolean(element.Value);
                return result;
            }

            if (mandatory)
            {
                RaiseMissingElementException(parent, name);
            }

            return result;
        }

        public static bool GetElementValue(this XElement parent, string name, ref string value,  bool mandatory = true)
        {
            var result = false;
            XElement element = parent.Element(name);
            if (element != null)
            {
                // Value joins the text of all descendant nodes, so nested markup is flattened into
                // one string.
                value = element.Value;
                return result;
            }

            if (mandatory)
            {
                RaiseMissingElementException(parent, name);
            }

            return result;
        }

        private static void RaiseMissingAttributeException(XElement node, string attribute)
        {
            IXmlLineInfo xmlLineInfo = node;
            // The reported position is that of the owning element, because the attribute's own
            // line info is not used.
            throw new MissingFieldException(string.Format("XML missing attribute '{0}' in node '{1}' - Position: {2},{3}.", attribute, node.Name, xmlLineInfo.LineNumber, xmlLineInfo.LinePosition));
        }

        /// <summary>
        /// Attribute getters return true only when found and leave value unchanged otherwise; they
        /// are optional by default, unlike the element getters.
        /// </summary>
        public static bool GetAttribute(this XElement node, string name, ref string value, bool mandatory = false)
        {
            var getResult = false;
            XAttribute attribute = node.Attribute(name);
            if (attribute != null)
            {
                // When the attribute is absent and optional, the caller's value keeps its prior
                // content, so callers can preload a default.
                value = attribute.Value;
                getResult = true;
            }
            else if (mandatory)
            {
                RaiseMissingAttributeException(node, name);
            }

            return getResult;
        }

        public static bool GetAttribute(this XElement node, string name, ref int value, bool mandatory = false)
        {
            var getResult = false;
            XAttribute attribute = node.Attribute(name);
            if (attribute != null)
            {
                // The conversion uses the current culture. Like the element getter, it throws on
                // empty or out-of-range text.
                value = Convert.ToInt32(attribute.Value);
                getResult = true;
            }
            else if (mandatory)
            {
                RaiseMissingAttributeException(node, name);
            }

            return getResult;
        }

        public static bool GetAttribute(this XElement node, string name, ref double value, bool mandatory = false)
        {
            var getResult = false;
            XAttribute attribute = node.Attribute(name);
            if (attribute != null)
            {
                // A "0x" prefix is read as hex, so "0x1F" gives 31; other text is parsed with the
                // invariant culture, using '.' as the decimal point.
                if (attribute.Value.Trim().StartsWith("0x"))
                {
                    // Up to 16 hex digits fit. When the top bit is set, the long is negative, so
                    // "0xFFFFFFFFFFFFFFFF" gives -1.0. A sign or more digits makes long.Parse
                    // throw.
                    string hexValue = attribute.Value.Trim().Remove(0,2);
                    value = Convert.ToDouble(long.Parse(hexValue, NumberStyles.HexNumber));
                }
                else
                {
                    // For example, "2.5" gives 2.5 whatever the machine culture is.
                    value = Convert.ToDouble(attribute.Value, CultureInfo.InvariantCulture);
                }
                
                getResult = true;
            }
            else if (mandatory)
            {
                RaiseMissingAttributeException(node, name);
            }

            return getResult;
        }

        public static bool GetAttribute(this XElement node, string name, ref bool value, bool mandatory = false)
        {
            var getResult = false;
            XAttribute attribute = node.Attribute(name);
            if (attribute != null)
            {
                // This follows the same true/false rules as the element getter.
                value = Convert.ToBoolean(attribute.Value);
                getResult = true;
            }
            else if (mandatory)
            {
                RaiseMissingAttributeException(node, name);
            }

            return getResult;
        }

    }
}
