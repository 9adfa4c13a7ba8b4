/*
 * Registers the built-in view models in a container, mapping some base types to their Local
 * implementations, so that resolving FolderViewModel, for example, gives a LocalFolderViewModel.
 */
using MeldaRix.Client.Services;
using GalaSoft.MvvmLight.Ioc;

namespace MeldaRix.Client.ViewModels
{
    public class ViewModelProvider : IViewModelProvider
    {
        /// <summary>
        /// ViewModelLocator.Reset calls this after the container has been cleared and services
        /// registered, so every reset re-registers this same set. Types not listed here, such as
        /// DefaultViewModel, are registered on demand by the locator's getters.
        /// </summary>
        public void RegisterViewModels(SimpleIoc ioc)
        {
            ioc.Register<ContactViewModel>();
            ioc.Register<CreateFolderViewModel>();
            ioc.Register<FolderViewModel, LocalFolderViewModel>();
            ioc.Register<ItemViewModel, LocalItemViewModel>();
            ioc.Register<SearchResultViewModel, LocalSearchResultViewModel>();
            ioc.Register<SearchResultsViewModel>();
            ioc.Register<SendItemsViewModel>();
            ioc.Register<AccessControlViewModel>();
            ioc.Register<RequestItemsViewModel>();
            ioc.Register<CheckInViewModel>();
            ioc.Register<UploadViewModel>();
            ioc.Register<UploadMediaViewModel>();
            ioc.Register<SelectFolderViewModel>();
            ioc.Register<AddressBookViewModel>();
            ioc.Register<AddToFolderViewModel>();
            ioc.Register<SendMessageOptionsViewModel, LocalSendMessageOptionsViewModel>();
            ioc.Register<AppLoadingViewModel>();
            ioc.Register<TransferViewModel>();
            ioc.Register<TransfersViewModel>();
            ioc.Register<SettingsViewModel>();
            ioc.Register<AboutViewModel>();
            ioc.Register<MenuViewModel>();
            ioc.Register<OfflineModeViewModel>();
            ioc.Register<UserAuthenticationViewModel>();
            ioc.Register<AccountsViewModel>();
            ioc.Register<WorkflowViewModel>();
        }
    }
}
