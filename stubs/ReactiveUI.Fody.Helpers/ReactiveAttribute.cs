// Stand-in for ReactiveUI.Fody.Helpers written for this project: only what WpfSelvaVio (043) uses.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks a property whose change notification the ReactiveUI.Fody weaver adds at build time.
    /// Fody weaving is not available here, so this is only a marker: properties marked with it
    /// don't raise change notifications without the weaver.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
