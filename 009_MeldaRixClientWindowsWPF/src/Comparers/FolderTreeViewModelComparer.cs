/*
 * Orders folder tree nodes by handing each node's folder to a name-sorting ItemComparer in the
 * requested direction.
 */
using System.Collections.Generic;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Enums;
using MeldaRix.Client.Windows.WPF.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Comparers
{
    /// <summary>
    /// Sorts tree nodes by their folders' names, as the client's ItemComparer does.
    /// </summary>
    public class FolderTreeViewModelComparer : IComparer<FolderTreeViewModel>
    {
        private readonly ItemComparer itemComparer;

        /// <summary>
        /// The constructor is private, so Create is the only way to get an instance.
        /// </summary>
        private FolderTreeViewModelComparer(bool ascending)
        {
            itemComparer = ItemComparer.Create(ascending, CollectionSort.Name);
        }

        public static FolderTreeViewModelComparer Create(bool ascending) => new FolderTreeViewModelComparer(ascending);

        /// <summary>
        /// A null node, or a node without data, passes a null folder through, and ItemComparer
        /// decides where it sorts.
        /// </summary>
        public int Compare(FolderTreeViewModel x, FolderTreeViewModel y) => itemComparer.Compare(x?.Data?.Folder, y?.Data?.Folder);
    }
}
