using System.Windows.Controls;

namespace NorriZo.Framework.Basis.Extensions
{
    public static class TreeViewExtension
    {
        public static bool SetSelectedItem(this TreeView treeView, object item)
        {
            return SetSelectedItem(treeView, item, treeView);
        }

        /// <summary>
        /// Searches only containers that are already generated. ContainerFromItem returns null for
        /// items in collapsed or virtualized branches, so those subtrees are not searched.
        /// </summary>
        private static bool SetSelectedItem(ItemsControl itemsControl, object item, TreeView treeView)
        {
            if (itemsControl == null || item == null)
            {
                return false;
            }

            // Get the TreeViewItem associated with the item
            TreeViewItem treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

            // If this node was found, set the return value to true and focus on the node in question
            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                // The node is focused and then selected. The assignment evaluates to true.
                return treeViewItem.IsSelected = true;
            }
            else
            {
                // Recursively drill down the hierarchy
                if (itemsControl.Items.Count > 0)
                {
                    foreach (var childItem in itemsControl.Items)
                    {
                        var childControl = itemsControl.ItemContainerGenerator.ContainerFromItem(childItem) as ItemsControl;

                        // Stops at the first match, found depth-first.
                        if (SetSelectedItem(childControl, item, treeView))
                            return true;
                    }
                }
                return false;
            }
        }
    }
}
