namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// One receiver module of an MRK950/MRK960 rack. It has no connection of its own: it talks
    /// through its rack, whose system interface is its secondary processor.
    /// </summary>
    public class MRK9x0 : WDevice, IRackDevice
    {
        private readonly Rack _rack;

        public MRK9x0(Rack rack, byte ad)
        {
            _rack = rack;
            _mainProc = new FSProc(this, ad);
            InitMainProcessor();
            ListChMemProc.Add(_mainProc);
            _mainProc.BrowseCompleted += (sender, e) => OnBrowseCompleted();
        }

        public WRack Rack => _rack;

        public Processor SecondaryProcessor => _rack.MainProcessor;

        public Rx GetReceiver(FSProc.RX rx)
        {
            return ((FSProc)_mainProc).Receivers[(int)rx];
        }
    }
}
