using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TT
{
    /// <summary>
    /// Searches a WPF tree by data item through each level's ItemContainerGenerator.
    /// </summary>
    public class TreeViewHelper
    {

        /// <summary>
        /// Depth-first search that selects the first container found for item. ContainerFromItem
        /// returns null for items whose containers have not been generated, so items under
        /// never-expanded or virtualized nodes are not found and the result is false.
        /// </summary>
        public static bool SetSelectedItem(ItemsControl control, object item)
        {
            try
            {
                if (control == null || item == null) return false;

                var tvi = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi == null)
                {
                    // item not found at this level, try children
                    foreach (object childItem in control.Items)
                    {
                        // The child container may be null. The recursive call then returns false
                        // and the loop moves on.
                        tvi = control.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                        if (SetSelectedItem(tvi, item)) return true;
                    } // next
                    return false;   // not found
                }
                else
                {
                    if (!tvi.IsSelected)
                    {
                        tvi.IsSelected = true;
                        // Asks WPF to re-evaluate command CanExecute states after the selection
                        // change.
                        CommandManager.InvalidateRequerySuggested();
                    }
                    return true;
                }
            }
            catch
            {
                // if this were to blow for some reason, we don't care...this is just trying to select the item that was last used
            }
            return false;
        }
        /// <summary>
        /// Same search as SetSelectedItem, but it only scrolls the found container into view and
        /// never expands or selects anything.
        /// </summary>
        public static bool BringItemIntoView(ItemsControl control, object item)
        {
            try
            {
                if (control == null || item == null) return false;

                var tvi = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi == null)
                {
                    // item not found at this level, try children
                    foreach (object childItem in control.Items)
                    {
                        tvi = control.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                        if (BringItemIntoView(tvi, item)) return true;
                    } // next
                    return false;   // not found
                }
                else
                {
                    tvi.BringIntoView();
                    return true;
                }
            }
            catch
            {
                // if this were to blow for some reason, we don't care...this is just trying to select the item that was last used
            }
            return false;
        }

        /// <summary>
        /// Pre-order depth-first walk: each child is tested, then its whole subtree, before the
        /// next sibling. Returns the first match or null.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
        where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem) return (childItem)child;

                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null) return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// Same search, returning the container itself. The result is null when nothing is found or
        /// when an exception is swallowed.
        /// </summary>
        public static TreeViewItem ReturnItem(ItemsControl control, object item)
        {
            try
            {
                if (control == null || item == null) return null;

                var tvi = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi == null)
                {
                    // item not found at this level, try children
                    foreach (object childItem in control.Items)
                    {
                        tvi = control.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                        TreeViewItem ttv= ReturnItem(tvi, item);
                        if (ttv!=null) return ttv;
                    } // next
                    return null;   // not found
                }
                else
                {
                    return tvi;
                }
            }
            catch
            {
                // if this were to blow for some reason, we don't care...this is just trying to select the item that was last used
            }
            return null;
        }

    }
}
