// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. This file holds what the stand-in asks of each model it plays.
using Norberio.Protocol;

namespace DeviceStandIn
{
    /// <summary>
    /// A model the stand-in plays: it answers the requests it understands and hears when a link closes.
    /// </summary>
    internal interface IDeviceModel
    {
        /// <summary>
        /// The answer to a request, or null for one the model doesn't understand.
        /// </summary>
        NETv2Msg Answer(NETv2Msg request);

        void LinkClosed();
    }
}
