using System.Collections.Generic;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// One page of the device settings window: its node in the tree (Header, Level, ParentHeader)
    /// and the DeviceSetting class (TypeName) created once per channel (ChannelsNum).
    /// </summary>
    public class DeviceSettingsDescr
    {
        public string Header { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Full name of the page class, a DeviceSetting of this program with a parameterless
        /// constructor.
        /// </summary>
        public string TypeName { get; set; }
        public int Level { get; set; }
        public int ParentLevel { get; set; }
        public string ParentHeader { get; set; }
        public int ChannelsNum { get; set; }
        /// <summary>
        /// Each channel's page gets a header (the window's HeaderTypeName) above it.
        /// </summary>
        public bool HasChHeader { get; set; }
        public bool EnableApply { get; set; } = true;
        public bool EnableRevert { get; set; } = true;
        /// <summary>
        /// The page stays editable when the device is only monitored (slave control).
        /// </summary>
        public bool IsAlwaysEnabled { get; set; }
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// The node's header is asked again from the window's UpdateTreeNodeNameRequired handler.
        /// </summary>
        public bool NameCanChange { get; set; }
        /// <summary>
        /// Handed to each page as its InitParameter when it is created.
        /// </summary>
        public object InitParameter { get; set; }
        /// <summary>
        /// Handed to each page as its LoadParameter when it is shown.
        /// </summary>
        public object LoadParameter { get; set; }
        /// <summary>
        /// A page shown above the channels' pages, shared by them.
        /// </summary>
        public DeviceSetting CommonHeader { get; set; }
        public List<DeviceSetting> Settings { get; set; }
    }

    public class DeviceSettingsList : List<DeviceSettingsDescr>
    {
    }

    public delegate string UpdateTreeNodeNameEventHandler(object sender, object loadParameter);
    public delegate void UpdateTreeNodeEnableEventHandler(object sender, UpdateTreeNodeEnableEventArgs e);

    /// <summary>
    /// What a page asks the window to show of the device's channel memory: in which of the two
    /// views, from which manager and processor.
    /// </summary>
    public class ChMemViewData : System.EventArgs
    {
        public int ViewIndex { get; set; }
        public SeldeVo.IChMemMgr ChMemMgr { get; set; }
        public SeldeVo.IChMemProcessor ChMemProcessor { get; set; }
    }
}
