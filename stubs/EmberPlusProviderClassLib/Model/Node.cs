// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library (see EmberPlusProvider.cs).
using System.Collections.Generic;

namespace EmberPlusProviderClassLib.Model
{
    /// <summary>
    /// A node of the provider's tree holding child nodes and parameters.
    /// </summary>
    public class Node : Element
    {
        #region Variables
        readonly List<Element> _children = new List<Element>();
        #endregion

        #region Properties
        /// <summary>
        /// A copy of the children, safe to walk while the tree changes.
        /// </summary>
        public IReadOnlyList<Element> Children { get { lock (_children) { return _children.ToArray(); } } }
        #endregion

        #region Constructor
        public Node(int number, Node parent, string identifier)
            : base(number, parent, identifier)
        {
        }
        #endregion

        #region Methods
        internal void AddChild(Element child)
        {
            lock (_children)
            {
                _children.Add(child);
                child.Parent = this;
            }
        }

        public void RemoveChild(Element child)
        {
            lock (_children)
            {
                if (_children.Remove(child))
                    child.Parent = null;
            }
        }
        #endregion
    }
}
