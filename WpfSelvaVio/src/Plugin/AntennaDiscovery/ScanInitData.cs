/*
 * Two small data holders for antenna scanning: one carries a channel number, the other a name,
 * index and scan mode.
 */
using static SeldeVo.AntennaScanMode;

namespace Wpf_SelvaVio.Plugin.AntennaDiscovery
{
	public class ScanInitData
    {
        public int Channel { get; set; }
    }

    public class ScanInput
    {
        /// <summary>
        /// Name, index and mode are set only here; their setters are private.
        /// </summary>
        public ScanInput(string name, int index, Mode mode)
        {
            Name = name;
            Index = index;
            ScanMode = mode;
        }
        
        public string Name { get; private set; }
        public int Index { get; private set; }
        public Mode ScanMode { get; private set; }
    }
}
