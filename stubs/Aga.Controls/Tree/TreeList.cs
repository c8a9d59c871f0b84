// Stand-in for Aga.Controls (Aga.Controls.Tree), written for this project: a list view showing the
// root children of its tree model, sortable with a comparer.
using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;
using Aga.Controls.TreeModel;

namespace Aga.Controls.Tree
{
    public enum ListSort
    {
        None,
        Ascending,
        Descending,
        Asc = Ascending,
        Desc = Descending,
        Empty = None
    }

    public class TreeList : ListView
    {
        private ITreeModel _model;

        /// <summary>
        /// Setting the model lists its root children (GetChildren(null)).
        /// </summary>
        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                ItemsSource = value?.GetChildren(null);
            }
        }

        /// <summary>
        /// Orders the listed items with the comparer; ListSort.None restores the source order.
        /// Does nothing while no ItemsSource is set.
        /// </summary>
        public void Sort(ListSort sort, IComparer comparer)
        {
            if (ItemsSource == null)
                return;
            if (CollectionViewSource.GetDefaultView(ItemsSource) is ListCollectionView view)
                view.CustomSort = sort == ListSort.None ? null : comparer;
        }
    }
}
