/*
 * Provides a folder view model for locally synced content that adds sync and unsync commands to
 * the shared folder behaviour. A PropertyChanged handler and the selection's CollectionChanged
 * event recompute both commands' availability as busy state, selection, folder or services change.
 * Sync reuses the base download path. Unsync cancels queued downloads or pending folder transfers,
 * otherwise removes each item through the sync service, then broadcasts the removed items.
 * Loading, renaming and connection changes also feed the sync service, which is fetched from the
 * service locator each time.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.Messages;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.ViewModels
{
    public class LocalFolderViewModel : FolderViewModel
    {
        [PreferredConstructor]
        public LocalFolderViewModel([ServiceKey][NotNull] string key, IAppService appService) : base(key, appService)
        {
            // The null checks matter because this handler is attached before the commands are
            // created; a property change raised in between would otherwise dereference null.
            // AppService and Folder changes refresh only SyncCommand, since unsync availability
            // depends only on busy state and selection.
            this.PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "IsBusy":
                    case "SyncActions":
                        if (this.SyncCommand != null) this.SyncCommand.RaiseCanExecuteChanged();
                        if (this.UnsyncCommand != null) this.UnsyncCommand.RaiseCanExecuteChanged();
                        break;
                    case "AppService":
                        if (this.SyncCommand != null) this.SyncCommand.RaiseCanExecuteChanged();
                        break;          
                    case "Folder":
                        if (this.SyncCommand != null) this.SyncCommand.RaiseCanExecuteChanged();
                        break;
                    case "SelectedItems":
                        if (this.SyncCommand != null) this.SyncCommand.RaiseCanExecuteChanged();
                        if (this.UnsyncCommand != null) this.UnsyncCommand.RaiseCanExecuteChanged();
                        break;                    
                }
              
            };         

            SyncCommand = new RelayCommand(this.ExecuteSyncCommand, this.CanExecuteSyncCommand);
            UnsyncCommand = new RelayCommand(this.ExecuteUnsyncCommand, this.CanExecuteUnsyncCommand);            
            // In-place additions or removals on the selection raise no PropertyChanged, so this
            // subscription is what refreshes both commands when the user changes the selection.
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        }


        /// <summary>
        /// Relies on both commands existing, which holds because the subscription is made after
        /// they are assigned in the constructor.
        /// </summary>
        void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncCommand.RaiseCanExecuteChanged();
            UnsyncCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Resolved on every access, so each availability check uses whatever instance the locator
        /// currently holds.
        /// </summary>
        protected ISyncActions SyncActions
        {
            get { return ServiceLocator.Current.GetInstance<ISyncActions>(); }
        }


        /// <summary>
        /// Widens the base rule: an item, or otherwise the whole selection, qualifies when it has
        /// local data. With two selected items where one lacks local data this returns false; with
        /// a null item and an empty selection All returns true.
        /// </summary>
        protected override bool CanExecuteDownloadCommand(ItemViewModel item)
        {
            if (base.CanExecuteDownloadCommand(item))
                return true;

            // Check to see if we have a selected item in local folder to download
            if (item != null)
                return item.Item is Sync.AppModel.ILocalItem && ((Sync.AppModel.ILocalItem) item.Item).HasLocalData;

            return SelectedItems.All(i => i.Item is Sync.AppModel.ILocalItem && ((Sync.AppModel.ILocalItem) i.Item).HasLocalData);            
        }

        

        #region ExecuteSyncCommand

        private RelayCommand _syncCommand;

        public RelayCommand SyncCommand
        {
            get { return _syncCommand; }
            private set
            {
                if (_syncCommand == value) return;
                _syncCommand = value;
                OnPropertyChanged("SyncCommand");
            }
        }
      
        public virtual void ExecuteSyncCommand()
        {
            // Passes a null item, matching the selection-based branch of
            // CanExecuteDownloadCommand.
            this.ExecuteDownloadCommand(null);
        }

        [Interceptor]
        public virtual bool CanExecuteSyncCommand()
        {
            // The explicit cast throws InvalidCastException if the current user is not an
            // ILocalUser.
            return !IsBusy && this.SyncActions.CanSyncItems((ILocalUser)AppService.CurrentUser, Folder, SelectedItems.Select(i => i.Item)); 
        }
        #endregion

        #region ExecuteUnsyncCommand

        private RelayCommand _unsyncCommand;

        public RelayCommand UnsyncCommand
        {
            get { return _unsyncCommand; }
            private set
            {
                if (_unsyncCommand == value) return;
                _unsyncCommand = value;
                OnPropertyChanged("UnsyncCommand");
            }
        }

        [Interceptor]
        public async void ExecuteUnsyncCommand()
        {
            // A snapshot, so the loop and the final message see the same items even if the
            // selection changes during the awaits.
            var selectedItem = this.SelectedItems.ToList();
            var sync = ServiceLocator.Current.GetInstance<BaseSyncService>();
            foreach (var child in selectedItem.Select(x=>x.Item))
            {
                DownloadSyncQueueItem download;
                if (sync.TryGetDownload(child, out download))
                {
                    // Not awaited, and the item still falls through to removal below.
                    sync.Cancel(download).Forget();
                }

                // For a folder with a pending transfer, cancelling that transfer replaces removal;
                // continue skips RemoveAsync.
                if (child is Folder)
                {
                    var transfer =
                        ViewModelLocator.Current.Transfers.PendingTransfers.FirstOrDefault(
                            i => i.Item.Id == child.Id);
                    if (transfer != null)
                    {
                        transfer.CancelTransfer();
                        continue;
                    }
                }

                // Removals run one after another in selection order; the cast requires every
                // remaining item to be an ILocalItem.
                await sync.RemoveAsync((ILocalItem) child).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
              
            }

            // Built from the full snapshot, so folders whose transfer was cancelled are included
            // too.
            this.MessengerInstance.Send(new RemoveSyncedItemsMessage(selectedItem.Select(i => i.Item)));
        }


        public bool CanExecuteUnsyncCommand()
        {
            return !IsBusy && this.SyncActions.CanUnsyncItems(this.SelectedItems.Select(x => x.Item)); 
        }

      

        #endregion
        
        protected override void ConnectionChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            //update the local offline client with appropriate connection info
            ServiceLocator.Current.GetInstance<IMeldaRixDataClient>().IsOnline = connectionChangedEventArgs.IsConnected;
            // The data client's online flag is updated before the base handler runs.
            base.ConnectionChanged(sender, connectionChangedEventArgs);
        }
        public override async Task LoadAsync(bool useCurrentSort = true, bool onlyLoadChildFolders = false, bool forceReload = false)
        {
            await base.LoadAsync(useCurrentSort, onlyLoadChildFolders, forceReload).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Queues folder contents only after a successful load, when a sync service is
            // registered and no pending transfer already targets this folder, so a folder being
            // transferred is not queued again. Item?.Id tolerates transfers without an item.
            if (this.IsLoaded && ServiceLocator.Current.IsRegistered<BaseSyncService>() && ViewModelLocator.Current.Transfers.PendingTransfers.FirstOrDefault(i => i.Item?.Id ==this.Folder.Id) == null)
            {
                // Fire-and-forget, so LoadAsync completes without waiting for queueing.
                ServiceLocator.Current.GetInstance<BaseSyncService>().TryAddFolderContentsToQueue(this.Folder).Forget();
            }
        }

        /// <summary>
        /// Unlike LoadAsync, this queues without checking registration or pending transfers, and
        /// the result is not awaited.
        /// </summary>
        public override void HandleRenameCompleteMessage(RenameCompleteMessage msg)
        {
            base.HandleRenameCompleteMessage(msg);
            //try to add the renamed folder contents to the sync queue
            ServiceLocator.Current.GetInstance<BaseSyncService>().TryAddFolderContentsToQueue(Folder);
        }
        /// <summary>
        /// Offline loading is allowed only for a local folder that already holds local data.
        /// </summary>
        protected override bool LoadWhenOffline()
        {
            return Folder is Sync.AppModel.ILocalItem && ((Sync.AppModel.ILocalItem) Folder).HasLocalData;
        }
    }
}
