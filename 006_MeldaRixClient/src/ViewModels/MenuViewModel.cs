/*
 * Backs the navigation menu: it exposes the option list, the children of the all-shared alias
 * folder as top-level folders, and two commands created in the constructor. Both commands leave a
 * navigation breadcrumb with the reporting service before acting. The menu-item command sends a
 * LogoutMessage for the shared Logout option and otherwise asks the navigation service to navigate
 * to the option. The TryGetTopLevelFolder overloads find which top-level folder, if any, has a
 * given id.
 */
using MeldaRix.Api.Client.Enums;
using MeldaRix.Client.Services;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Commands;

namespace MeldaRix.Client.ViewModels
{
    public class MenuViewModel : SFViewModelBase
    {
        readonly ObservableCollection<MenuOption> menuOptions = new ObservableCollection<MenuOption>();

        public MenuViewModel(MeldaRix.Client.Services.IAppService appService)
            : base(appService)
        {
            this.NavigateToFolderCommand = new RelayCommand<Api.Client.Models.Item>(this.ExecuteNavigateToFolderCommand);
            this.NavigateToMenuItemCommand = new RelayCommand<MenuOption>(this.ExecuteNavigateToMenuItemCommand);
        }

        RelayCommand<Api.Client.Models.Item> _navigateToFolderCommand;
        public RelayCommand<Api.Client.Models.Item> NavigateToFolderCommand
        {
            get { return _navigateToFolderCommand; }
            private set
            {
                if (_navigateToFolderCommand != value)
                {
                    _navigateToFolderCommand = value;
                    this.OnPropertyChanged("NavigateToFolderCommand");
                }
            }
        }

        [Interceptor]
        public virtual void ExecuteNavigateToFolderCommand(Api.Client.Models.Item folder)
        {

            AppService.ReportingService.LeaveBreadcrumb(FolderBreadcrumb.Navigate.Breadcrumb);


            NavigationService.Navigate(folder, null);
        }

        RelayCommand<MenuOption> _navigateToMenuItemCommand;
        public RelayCommand<MenuOption> NavigateToMenuItemCommand
        {
            get { return _navigateToMenuItemCommand; }
            private set
            {
                if (_navigateToMenuItemCommand != value)
                {
                    _navigateToMenuItemCommand = value;
                    this.OnPropertyChanged("NavigateToMenuItemCommand");
                }
            }
        }

        [Interceptor]
        public virtual void ExecuteNavigateToMenuItemCommand(MenuOption menuOption)
        {
            AppService.ReportingService.LeaveBreadcrumb(FolderBreadcrumb.Navigate.Breadcrumb);

            // Reference comparison with the static MenuOption.Logout instance, so only that exact
            // object logs out; another option with the same name is navigated to instead.
            if (menuOption == MenuOption.Logout)
            {
                this.MessengerInstance.Send<LogoutMessage>(new LogoutMessage());
            }
            else
            {
                NavigationService.Navigate(menuOption, null, null);
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Clears the list in place, so bindings to MenuOptions keep the same collection
            // instance.
            this.menuOptions.Clear();
        }

        public ObservableCollection<ItemViewModel> TopLevelFolders
        {
            get
            {
                // Recomputed on every get by looking up the folder view model for the all-shared
                // alias, so it reflects that folder's current children.
                return ViewModelLocator.Current.GetFolderViewModel(this.MeldaRixClient.Items.GetAlias(ItemAlias.allshared)).Children;
            }
        }

        public ObservableCollection<MenuOption> MenuOptions
        {
            get { return this.menuOptions; }
        }

        [Interceptor]
        public bool TryGetTopLevelFolder(FolderViewModel folder, out ItemViewModel topLevelViewModel)
        {
            // A null view model, or one with no folder, yields false and a null out value instead
            // of throwing.
            if (folder == null || folder.Folder == null)
            {
                topLevelViewModel = null;
                return false;
            }

            return TryGetTopLevelFolder(folder.Folder.Id, out topLevelViewModel);
        }

        [Interceptor]
        public bool TryGetTopLevelFolder(string folderId, out ItemViewModel topLevelViewModel)
        {
            // Uses string Equals on each item's id, so a null folderId matches nothing; the first
            // match wins.
            topLevelViewModel = this.TopLevelFolders.FirstOrDefault(x => x.Item.Id.Equals(folderId));

            return topLevelViewModel != null;
        }

    }
}
