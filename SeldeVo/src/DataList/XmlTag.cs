/*
 * Holds the element and attribute names of the data list XML as internal string constants. The
 * class has no state or methods, and the regions only group the names.
 */
namespace SeldeVo.DataList
{
    /// <summary>
    /// Since these are const fields, each value is compiled straight into every place that
    /// references it, so editing a string here changes the literal XML name that code compares
    /// against.
    /// </summary>
    internal class XmlTag
    {
        #region parameters

        /// <summary>
        /// XML names are case-sensitive, so these lowercase snake_case values must match the
        /// document text exactly, including underscores.
        /// </summary>
        internal const string TYPE = "type";
        internal const string INDEX = "index";
        internal const string LENGTH = "length";
        internal const string IS_NULL_TERMINATED = "is_null_terminated";
        internal const string DISPLAY_NAME = "display_name";
        internal const string SUPPORTED_VER = "supported_ver";
        internal const string READ_ON_PARAM_CHANGE = "read_on_param_change";
        internal const string ENUM_ID = "enum_id";
        internal const string RESOLUTION = "resolution";
        internal const string DOMAIN_ID = "domain_id";
        internal const string MIN = "min";
        internal const string MAX = "max";
        internal const string STEP = "step";
        #endregion

        #region domain
        internal const string VALUE = "value";
        #endregion

        #region enums
        internal const string ROOT = "data_list";
        internal const string XML_VER = "xml_ver";
        internal const string DEVICE = "device";
        internal const string KEY = "key";
        internal const string ID = "id";
        internal const string REQ_ADVANCED = "require_advanced";
        internal const string ENUMS = "enums";
        internal const string ENUM = "enum";
        internal const string PARAMETERS = "parameters";
        internal const string PARAMETER = "parameter";
        internal const string DOMAIN = "domain";
        internal const string NAME = "name";
        internal const string ACCESS = "access";
        internal const string UNIT = "unit";
        internal const string ITEM = "item";
        internal const string RD_RANGE = "rd_range";
        #endregion

    }
}
