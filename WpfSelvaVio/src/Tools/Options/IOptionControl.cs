namespace Wpf_SelvaVio.Tools.Options
{
    /// <summary>
    /// A page of the options window: its menu entry and header, and how it loads, checks and
    /// stores the user settings.
    /// </summary>
    public interface IOptionControl
    {
        string MenuText { get; }
        string Title { get; }
        void InitializeSettings();
        bool Validate();
        void ApplyChanges();
    }
}
