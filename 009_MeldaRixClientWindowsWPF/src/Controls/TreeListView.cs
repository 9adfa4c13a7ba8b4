/*
 * Tree view that makes TreeListViewItem the item container at every nesting level, and exposes one
 * column collection for its rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace MeldaRix.Client.Windows.WPF.Controls
{
    /// <summary>
    /// A tree whose rows share a set of columns.
    /// </summary>
    public class TreeListView : TreeView
    {
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        protected override DependencyObject GetContainerForItemOverride() => new TreeListViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListViewItem;
    }

    /// <summary>
    /// Nested items also get TreeListViewItem containers, so the container type carries down the
    /// whole tree.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride() => new TreeListViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListViewItem;
    }
}
