using System.Linq;
using Norberio.Protocol;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Data list traffic of a device that answers version and data replies under one command,
    /// the first payload byte telling which one it is.
    /// </summary>
    public partial class DataList
    {
        /// <summary>
        /// Reply of the device's data list command: subcommand byte, then the version or data
        /// reply; other subcommands are ignored.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            switch ((PLMsg.SubCmd)data[index])
            {
                case PLMsg.SubCmd.DATA_LIST__VER:
                    Ver_SetFromPayload(data, index + 1);
                    break;
                case PLMsg.SubCmd.DATA_LIST__DATA:
                    Data_SetFromPayload(data, index + 1);
                    break;
            }
        }

        /// <summary>
        /// Reads the data list version, then every readable parameter that the firmware version
        /// productVer has, through Sender.
        /// </summary>
        public void Browse(Version productVer)
        {
            Sender.SendCmd_DataListReadVer();
            foreach (Parameter p in _parameters.Values.Where(p => (p.Access & Access.R) != 0 && p.IsSupportedByTarget(productVer)))
                Sender.SendCmd_DataListReadData(p);
        }
    }
}
