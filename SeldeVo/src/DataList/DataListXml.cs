using System.Collections.Generic;
using System.IO;

namespace SeldeVo.DataList
{
    /// <summary>
    /// A dictionary representing collection of xml streams each of one containing definition of single device protocol.
    /// </summary>
    /// <seealso cref="Dictionary{int, Stream}" />
    public class DataListXml : Dictionary<int, Stream>
    {
    }
}
