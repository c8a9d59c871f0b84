using System.Collections.Generic;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Named values of one enum of the data list.
    /// </summary>
    public class EnumDefinition
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public EnumValues Values { get; } = new EnumValues();
    }

    /// <summary>
    /// Enum definitions by ID.
    /// </summary>
    public class Enums : Dictionary<int, EnumDefinition>
    {
    }
}
