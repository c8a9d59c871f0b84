// Stand-in for Aga.Controls (Aga.Controls.TreeModel), written for this project: the model a
// TreeList takes its items from.
using System.Collections;

namespace Aga.Controls.TreeModel
{
    public interface ITreeModel
    {
        /// <summary>
        /// Children of parent; a null parent asks for the root items.
        /// </summary>
        IEnumerable GetChildren(object parent);
    }
}
