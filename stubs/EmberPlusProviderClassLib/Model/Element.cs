// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library (see EmberPlusProvider.cs).

namespace EmberPlusProviderClassLib.Model
{
    /// <summary>
    /// An entry of the provider's tree; it joins its parent node when created.
    /// </summary>
    public abstract class Element
    {
        #region Properties
        public int Number { get; }
        public string Identifier { get; }
        public string Description { get; set; }
        public Node Parent { get; internal set; }
        #endregion

        #region Constructor
        protected Element(int number, Node parent, string identifier)
        {
            Number = number;
            Identifier = identifier;
            parent?.AddChild(this);
        }
        #endregion
    }
}
