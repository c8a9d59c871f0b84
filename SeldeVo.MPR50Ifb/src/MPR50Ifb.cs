using System;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// MPR50 IFB receiver device: its connection and its main processor, which holds the receiver.
/// </summary>
public class MPR50Ifb : ConnectionDevice
{
    public MPR50Ifb()
    {
        _mainProc = new TIProc(this);
        _mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
        InitMainProcessor();
        ListChMemProc.Add(_mainProc);
        _family = Family.NetV2;
    }
}
