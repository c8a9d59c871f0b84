using System.Collections.Generic;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// The frequency table with the channel expanders (companders) a device offers, which the
    /// edit window lists by code and name.
    /// </summary>
    public class FreqTableDataGrid : FreqSelectionTableDataGrid
    {
        public Dictionary<byte, string> ExpList { get; set; } = new Dictionary<byte, string>();
    }
}
