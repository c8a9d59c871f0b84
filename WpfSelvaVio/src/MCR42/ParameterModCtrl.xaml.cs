/*
 * A user control that exposes its parameter tree view and lets callers set its title label. Its
 * button handler expands every node in the tree. Button_Click passes each root item to ExpandNode,
 * which works recursively through all descendants. An item that is not a TreeViewItem fails the
 * cast and is logged, and the remaining items are still processed.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Wpf_SelvaVio;

namespace Wpf_SelvaVio.MCR42
{
    /// <summary>
    /// Interaction logic for ParameterModCtrl.xaml
    /// </summary>
    public partial class ParameterModCtrl : UserControl 
    {

        public ParameterModCtrl()
        {
            this.InitializeComponent();
        }

        public TreeView GetTreeParam()
        {
            return m_TreeParam;
        }

        public void SetTitle(string sTitle)
        {
            m_TxtName.Content = sTitle;
        }

        /// <summary>
        /// Depth-first: all children are expanded before the node itself, and a child that fails
        /// the cast is logged without stopping its siblings.
        /// </summary>
        private void ExpandNode(TreeViewItem Item)
        {
            for (int i = 0; i < Item.Items.Count; i++)
            {
                try
                {
                    TreeViewItem SubItem = (TreeViewItem)Item.Items[i];
                    ExpandNode(SubItem);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            Item.IsExpanded = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < m_TreeParam.Items.Count; i++)
            {
                try
                {
                    TreeViewItem Item = (TreeViewItem)m_TreeParam.Items[i];
                    ExpandNode(Item);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
        }
    }

}
