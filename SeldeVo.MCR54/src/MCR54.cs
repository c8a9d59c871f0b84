using System;

namespace SeldeVo.MCR54
{
    /// <summary>
    /// MCR54 four-receiver device: its connection and its main processor, which holds the receivers.
    /// </summary>
    public class MCR54 : ConnectionDevice, IStatusLoggerDevice
    {
        public MCR54()
        {
            _mainProc = new Proc(this);
            _mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
            InitMainProcessor();
            _family = Family.Intelligent;
        }

        public StatusLoggerChannels StatusLoggerChannels
        {
            get
            {
                var channels = new StatusLoggerChannels();
                channels.AddRange(((Proc)_mainProc).Receivers);
                return channels;
            }
        }
    }
}
