// Stand-in for ReactiveUI.Fody.Helpers written for this project: only what WpfSelvaVio (043) uses.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks an auto-property of a ReactiveObject whose setter the weaver of Weaver/ (run by Fody at
    /// build time, see 043's FodyWeavers.xml) turns into RaiseAndSetIfChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
