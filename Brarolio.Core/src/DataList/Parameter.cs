/*
 * Base model for one data-list entry. It holds addressing (protocol address, domain, ID, index,
 * destination node), metadata, access flags, and the current, text and default values. Subclasses
 * set the payload size and decode payloads by overriding SetFromPayload. Static tables turn XML
 * type and access strings into DataType and Access values. A static counter gives each instance
 * its own UniqueId. Value, TextValue, DefaultValue and IsSelected write through ModelBase.Set.
 */
using Brarolio.Core.Data;
using Brarolio.Core.DataList.Configuration;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Brarolio.Core.DataList
{
  public class Parameter : ModelBase
  {
    //-----------------------------------------------------------------------

    protected int UniqueId = 0;

    //-----------------------------------------------------------------------

    private static Dictionary<string, Access> _access = new Dictionary<string, Access>()
    {
      { "ro", Access.R },
      { "r", Access.R },
      { "w", Access.W },
      { "wo", Access.W },
      { "rw", Access.RW },
      { "wr", Access.RW }
    };

    /// <summary>
    /// Keys are lowercase, and GetType lowers its input before the lookup. Several spellings share
    /// one DataType: "Float32" maps to Float32 and "double" maps to Float64.
    /// </summary>
    private static Dictionary<string, DataType> _types = new Dictionary<string, DataType>()
    {
      { "bool", DataType.Bool },
      { "boolean", DataType.Bool },
      { "enum", DataType.Enum },
      { "uint8", DataType.UInt8 },
      { "int8", DataType.Int8 },
      { "uint16", DataType.UInt16 },
      { "int16", DataType.Int16 },
      { "uint32", DataType.UInt32 },
      { "int32", DataType.Int32 },
      { "uint64", DataType.UInt64 },
      { "int64", DataType.Int64 },
      { "float", DataType.Float32 },
      { "float32", DataType.Float32 },
      { "float64", DataType.Float64 },
      { "double", DataType.Float64 },
      { "string", DataType.String },
      { "binary", DataType.Binary },
      { "array", DataType.Array },
      { "bit_mask", DataType.BitMask }
    };

    /// <summary>
    /// Shared by all Parameter subclasses. Each construction increments it before assigning, so the
    /// first UniqueId is 1.
    /// </summary>
    protected static int _uniqueId = 0;

    //=======================================================================

    protected DataType _dataType;
    private string _textValue;
    private object _value;
    private object _default;

    /// <summary>
    /// Stays 0 unless a subclass sets it. DataListCommandSender sizes write buffers as 4 +
    /// PayloadDataSize.
    /// </summary>
    protected int _payloadDataSize = 0;

    private bool _selected;

    public bool IsSupportedByTarget { get; internal set; } = true;

    /// <summary>
    /// Filled by LoadParametersToReadOnChangeList with (domain ID, parameter ID) pairs.
    /// </summary>
    internal ReadOnParameterChange ReadOnChangeList;

    //-----------------------------------------------------------------------

    protected Parameter()
    {
      UniqueId = ++_uniqueId;
    }

    /// <summary>
    /// The base version only sets RangeDescription to "-"; subclasses may override it.
    /// </summary>
    internal virtual void Initialize()
    {
      RangeDescription = "-";
    }

    //-----------------------------------------------------------------------

    #region Public properties

    public uint Address { get; internal set; }

    /// <summary>
    /// Destination node for the data-list read and write frames that DataListCommandSender builds.
    /// </summary>
    public byte ProtocolDestionationAddress { get; internal set; }

    public int ID { get; internal set; }

    public string Name { get; internal set; }

    public string Description { get; internal set; }

    public string DomainName { get; internal set; }

    public string GroupName { get; internal set; }

    public int Index { get; internal set; }

    public Access Access { get; internal set; }

    public string Unit { get; internal set; }

    public virtual DataType DataType
    {
      get => _dataType;
      internal set
      {
        _dataType = value;
      }
    }

    public string TextValue
    {
      get => _textValue;
      protected set => Set(ref _textValue, value);
    }

    public object Value
    {
      get => _value;
      protected set => Set(ref _value, value);
    }

    public object DefaultValue
    {
      get => _default;
      internal set => Set(ref _default, value);
    }

    public string RangeDescription { get; protected set; }

    public int PayloadDataSize => _payloadDataSize;

    /// <summary>
    /// Tests the R bit of Access with a bitwise AND, so any Access value that includes that bit
    /// counts as readable.
    /// </summary>
    public bool IsReadable => (Access & Access.R) != 0;

    public bool IsWritable => (Access & Access.W) != 0;

    public bool IsSelected
    {
      get => _selected;
      set => Set(ref _selected, value);
    }

    public Object Control { get; set; }

    #endregion Public properties

    //-----------------------------------------------------------------------

    public virtual void SetFromPayload(byte[] data, int index) { }

    //-----------------------------------------------------------------------

    internal void LoadParametersToReadOnChangeList(XElement root)
    {
      // Creates a new list on each call, so loading replaces earlier entries rather than
      // appending. Each parameter child element adds one (domain_id, id) tuple.
      ReadOnChangeList = new ReadOnParameterChange();
      foreach (var e in root.Elements(XmlTag.PARAMETER))
      {
        int domainId = 0;
        XmlParser.GetAttribute(e, XmlTag.DOMAIN_ID, ref domainId, true);

        int paramId = 0;
        XmlParser.GetAttribute(e, XmlTag.ID, ref paramId, true);

        ReadOnChangeList.Add(new Tuple<int, int>(domainId, paramId));
      }
    }

    //-----------------------------------------------------------------------

    public static DataType GetType(string type)
    {
      // A null type throws here; unknown strings return DataType.Unknown.
      type = type.ToLower();
      if (_types.ContainsKey(type))
      {
        return _types[type];
      }
      return DataType.Unknown;
    }

    public static Access GetAccess(string access)
    {
      access = access.ToLower();
      if (_access.ContainsKey(access))
      {
        return _access[access];
      }
      // Unrecognised access strings fall back to R instead of failing; a null string throws at
      // ToLower.
      return Access.R;
    }

    //-----------------------------------------------------------------------

    public virtual void ForceDefaultValue() { }
    public int DomainId { get; internal set; }
    public string MinimumSupportedVersion { get; internal set; }
  }
}
