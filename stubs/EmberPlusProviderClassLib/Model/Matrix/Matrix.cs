// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library (see EmberPlusProvider.cs).
// Callers only name this namespace in a using; its matrix elements are otherwise left out.

namespace EmberPlusProviderClassLib.Model.Matrix
{
    /// <summary>
    /// Base of the tree's matrix elements.
    /// </summary>
    public abstract class Matrix : Element
    {
        #region Constructor
        protected Matrix(int number, Node parent, string identifier)
            : base(number, parent, identifier)
        {
        }
        #endregion
    }
}
