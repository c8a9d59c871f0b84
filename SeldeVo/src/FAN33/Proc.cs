using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Transport;

namespace SeldeVo.FAN33
{
    /// <summary>
    /// Main processor of the FAN33 and FRK units (NETv2): identity, serial and versions are read
    /// and decoded by the base processor.
    /// </summary>
    public class Proc : Processor
    {
        // layout not in the code: one address (0), big-endian as the other NETv2 units (MPA221)
        public Proc(WDevice device, WDevice.Device model, List<WDevice.Device> supportedModels = null)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Big, model, supportedModels)
        {
        }

        public override Sender Sender
        {
            set { _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness); }
        }

        /// <summary>
        /// The base reads; WHO, read last, ends the browse.
        /// </summary>
        protected override void ExecBrowse()
        {
            base.ExecBrowse();
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }
    }
}
