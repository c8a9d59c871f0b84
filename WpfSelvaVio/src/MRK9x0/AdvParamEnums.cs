namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Tabs of NewAdvParameterWnd, in the order of its XAML.
    /// </summary>
    public enum MainAdvParamTab
    {
        Parameters = 0,
        ChannleFrequencyTable = 1,
    }

    /// <summary>
    /// Number of receivers of a module.
    /// </summary>
    public enum ChannelNumber
    {
        Two = 2,
    }
}
