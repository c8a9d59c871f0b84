using static Norberio.Physical.CommMgr;

namespace SeldeVo.xFA
{
    /// <summary>
    /// xFA PL device.
    /// </summary>
    public class xFA : PLDevice, INetSlave
    {
        /// <summary>
        /// The browse timeout is 5000, presumably milliseconds.
        /// </summary>
        public const int PLD_DEVICE_BROWSE_TIMEOUT = 5000;

        private WDevice _netParent;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">parent.</param>
        public xFA(WDevice parent)
        {
            _mainProc = new TIProc(this);
            // Browse completion on the main processor is passed on as browse completion of this
            // device.
            _mainProc.BrowseCompleted += OnMainProcBrowseCompleted;
            InitMainProcessor();

            _netParent = parent;
            _family = WDevice.Family.Disc;
        }

        private void OnMainProcBrowseCompleted(object sender, System.EventArgs e)
        {
            OnBrowseCompleted();
        }

        /// <summary>
        /// Gets Plugin's Parent network v2 device.
        /// </summary>
        public WDevice NetParent => _netParent;

        /// <summary>
        /// Check device firmware status and return if it can be updated.
        /// </summary>
        public override bool FwCanBeUpdated
        {
            get
            {
                // Without a bootloader version no update is possible; the message tells an
                // undetected device apart from a bootloader that is not valid.
                if (BootloaderVer == null)
                {
                    FwCantUpdateMessage = string.IsNullOrEmpty(DeviceID.Model)
                                              ? "Not detected."
                                              : "Bootloader not valid.";
                    return false;
                }
                return true;
            }
        }
    }
}
