using System;

namespace SeldeVo.MCR42
{
    /// <summary>
    /// MCR42 two-receiver device: its connection and its main processor, which holds the receivers
    /// and the channel memory.
    /// </summary>
    public class MCR42 : ConnectionDevice
    {
        public MCR42()
        {
            _mainProc = new TIProc(this);
            _mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
            InitMainProcessor();
            ListChMemProc.Add(_mainProc);
            _family = Family.NetV2;
        }

        public RfRx GetReceiver(TIProc.RX rx)
        {
            return ((TIProc)_mainProc).Receivers[(int)rx];
        }
    }
}
