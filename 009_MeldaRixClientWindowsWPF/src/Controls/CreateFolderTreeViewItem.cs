using MeldaRix.Client.Windows.WPF.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Controls
{
    /// <summary>
    /// The tree row of a folder being created.
    /// </summary>
    public class CreateFolderTreeViewItem : FolderTreeViewItem
    {
        public CreateFolderTreeViewItem(CreateFolderTreeViewModel viewModel) : base(viewModel) { }
    }
}
