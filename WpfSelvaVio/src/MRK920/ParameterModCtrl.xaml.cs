/*
 * A user control that shows a parameter tree under a title label, with a button that expands every
 * node. SetTitle fills the label, and GetTreeParam hands out the tree so other code can fill it.
 * Button_Click walks the top-level items and passes each one to the recursive ExpandNode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls.Dialogs;
using static SeldeVo.WDevice;
using Wpf_SelvaVio;
using Wpf_SelvaVio.MRK920;
using SeldeVo.MRK920;
using SeldeVo;

namespace Wpf_SelvaVio.MRK920
{    
    /// <summary>
    /// Logica di interazione per ParameterModCtrl.xaml
    /// </summary>
    public partial class ParameterModCtrl : UserControl
    {
        public ParameterModCtrl()
        {
            InitializeComponent();
        }
        public TreeView GetTreeParam()
        {
            return this.m_TreeParam;            
        }

        public void SetTitle(string sTitle)
        {
            this.m_TxtName.Content = sTitle;
        }

        /// <summary>
        /// Children are expanded before the item itself, so expansion runs depth first. A child
        /// that is not a TreeViewItem makes the cast throw. The exception is logged and the loop
        /// moves on to the next sibling.
        /// </summary>
        private void ExpandNode(TreeViewItem Item)
        {
            for (int i = 0; i < Item.Items.Count; i++)
            {
                TreeViewItem Node;
                try
                {
                    Node = (TreeViewItem)Item.Items[i];
                    ExpandNode(Node);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "ExpandNode");
                }
            }
            Item.IsExpanded = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < m_TreeParam.Items.Count; i++)
            {
                TreeViewItem Node;
                try
                {
                    Node = (TreeViewItem)m_TreeParam.Items[i];
                    ExpandNode(Node);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "Button_Click");
                }
            }
        }
    }
}
