/*
 * Element and attribute names used when reading the data-list XML configuration, grouped by the
 * section of the file they belong to. Loaders look names up exactly as written here, so changing a
 * value changes which XML name is read.
 */
namespace Brarolio.Core.DataList
{
  class XmlTag
  {
    #region Global
    internal const string ROOT = "data_list";
    internal const string XML_VER = "xml_ver";
    internal const string ID = "id";
    internal const string BASE_ID = "base_id";

    internal const string REQ_PASSWORD = "require_password";
    /// <summary>
    /// Optional attributes on the protocol element, read after its name has selected a protocol.
    /// </summary>
    internal const string PASSWORD = "password";
    internal const string NOTIFY = "notify";

    #endregion

    /// <summary>
    /// Element under the protocol element that holds the node address. The Netv21 and SCP loaders
    /// both read ADDRESS from it, and Netv21 also reads SRC_ADDRESS.
    /// </summary>
    internal const string CONFIG = "configuration";

    /// <summary>
    /// Used both as an attribute of the configuration element and as the name of the element that
    /// ParameterAddress reads its bit widths from.
    /// </summary>
    internal const string ADDRESS = "address";
    internal const string SRC_ADDRESS = "src_ad";

    /// <summary>
    /// Bit-width attributes of the address element; ParameterAddress requires their sum to be 32.
    /// </summary>
    internal const string INDEX_BITS = "index_bits";
    internal const string PARAM_ID_BITS = "param_id_bits";
    internal const string DOMAIN_ID_BITS = "domain_id_bits";

    /// <summary>
    /// The target element carries the customer and device attributes and contains the communication
    /// and protocol elements.
    /// </summary>
    internal const string TARGET = "target";
    internal const string CUSTOMER = "customer";
    internal const string DEVICE = "device";
    internal const string COMMUNICATION = "communication";
    internal const string COMM_SERIAL = "serial";
    internal const string BAUD_RATE = "baud_rate";
    internal const string PROTOCOL = "protocol";

    #region enums and bit masks

    internal const string ENUMS = "enums";
    internal const string ENUM = "enum";

    internal const string BIT_MASKS = "bit_masks";
    internal const string BIT_MASK = "bit_mask";

    #endregion

    #region domains, groups and parameters

    internal const string DOMAINS = "domains";
    internal const string DOMAIN = "domain";

    internal const string GROUP = "group";

    internal const string PARAMETERS = "parameters";
    /// <summary>
    /// Children with this name are read through XElement.Elements, which matches names
    /// case-sensitively. Each child supplies the domain_id and id attributes for the read-on-change
    /// list.
    /// </summary>
    internal const string PARAMETER = "parameter";

    /// <summary>
    /// On the protocol element, name selects netv21, scp or cp, compared in lower case.
    /// </summary>
    internal const string NAME = "name";
    internal const string DESCR = "descr";
    internal const string TYPE = "type";
    internal const string INDEX = "index";

    internal const string DEFAULT = "default";
    internal const string SUPPORTED_VER = "supported_ver";

    internal const string ACCESS = "access";

    #endregion

    #region bit masks

    internal const string ITEM = "item";
    internal const string VALUE = "value";
    internal const string LENGTH = "length";
    internal const string IS_NULL_TERMINATED = "is_null_terminated";

    #endregion

    #region number limits

    internal const string RD_RANGE = "rd_range";

    internal const string RESOLUTION = "resolution";
    internal const string UNIT = "unit";

    internal const string MIN = "min";
    internal const string MAX = "max";
    internal const string STEP = "step";

    internal const string BASE = "base";

    internal const string ENUM_ID = "enum_id";
    internal const string ENUM_NAME = "enum_name";
    internal const string ENUM_SIZE = "enum_size";

    internal const string DATA_SIZE = "data_size";

    internal const string BIT_MASK_ID = "bit_mask_id";
    #endregion

    internal const string READ_ON_PARAM_CHANGE = "read_on_param_change";
    internal const string DOMAIN_ID = "domain_id";

    internal const string BIT = "bit";
    internal const string POS = "pos";
    internal const string SIZE = "size";

    #region Command Messages

    internal const string DISPLAY = "display";

    #endregion
  }
}
