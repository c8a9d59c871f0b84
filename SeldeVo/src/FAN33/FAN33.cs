namespace SeldeVo.FAN33
{
    /// <summary>
    /// FAN33 unit as discovery inquires it: a NETv2 connection device whose browse reads its
    /// identity and versions.
    /// </summary>
    public class FAN33 : ConnectionDevice
    {
        public FAN33()
        {
            _mainProc = new Proc(this, WDevice.Device.FAN33);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;
            InitMainProcessor();
            _family = Family.NetV2;
        }
    }
}
