using System.Linq;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Extensions
{
    public static class FolderViewModelExtensions
    {
        /// <summary>
        /// "New Folder", numbered when a child of that name exists.
        /// </summary>
        public static string GetCreateFolderName(this FolderViewModel folder)
        {
            var names = folder.Children.Select(c => c.Item?.Name).ToList();
            var name = "New Folder";
            for (var i = 2; names.Contains(name); i++)
            {
                name = $"New Folder ({i})";
            }
            return name;
        }
    }
}
