using System;

namespace SeldeVo.MPR52Eng
{
    /// <summary>
    /// MPR52 engineering receiver device: its connection and its main processor, which holds the
    /// two receivers.
    /// </summary>
    public class MPR52Eng : ConnectionDevice
    {
        public MPR52Eng()
        {
            _mainProc = new TIProc(this);
            _mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
            InitMainProcessor();
            _family = Family.NET;
        }
    }
}
