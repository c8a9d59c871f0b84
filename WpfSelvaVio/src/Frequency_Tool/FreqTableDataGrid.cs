using System.Collections.Generic;
using SeldeVo;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// The frequency table with the channel expanders (companders) a device offers, which the
    /// edit window lists by code and name.
    /// </summary>
    public class FreqTableDataGrid : FreqSelectionTableDataGrid
    {
        public enum ChMemOpStatus
        {
            WaitRdOperation
        }

        public Dictionary<byte, string> ExpList { get; set; } = new Dictionary<byte, string>();

        /// <summary>
        /// The one device a device's own table shows (DeviceFreqTableCtrl).
        /// </summary>
        public WDevice Device { get; set; }

        /// <summary>
        /// The receiver whose channel memory the table shows, for a device that keeps one per
        /// receiver (MRK920); null shows the device's own.
        /// </summary>
        public IChMemMgr RfRx { get; set; }

        protected override IChMemMgr GetChMemMgr(WDevice device)
        {
            return RfRx ?? base.GetChMemMgr(device);
        }

        /// <summary>
        /// Shows Device's channel memory and reads it from the device.
        /// </summary>
        public void StartReadingChMem(ChMemOpStatus status)
        {
            ReloadDevices(new List<WDevice.Device> { Device.DeviceModel }, new List<WDevice> { Device });
            ChMemReadFromDevice();
        }

        public void DetachEvents()
        {
            ResetAll();
        }
    }
}
