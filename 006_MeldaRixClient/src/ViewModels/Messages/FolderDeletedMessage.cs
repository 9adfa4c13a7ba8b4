/*
 * Carries the view model of a deleted folder, set once at construction.
 */
namespace MeldaRix.Client.ViewModels.Messages
{
    public class FolderDeletedMessage
    {
        public FolderDeletedMessage(FolderViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public FolderViewModel ViewModel { get; }
    }
}
