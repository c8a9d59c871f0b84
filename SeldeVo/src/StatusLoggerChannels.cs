using System.Collections.Generic;

namespace SeldeVo
{
    /// <summary>
    /// Channels of a device whose status the device logger records.
    /// </summary>
    public class StatusLoggerChannels : List<IStatusLoggerChannel>
    {
    }
}
