/*
 * Adds offline-sync behaviour to an item view model for items that can have a local copy. It
 * learns whether the item is downloading from messenger messages keyed by the item's id. Those
 * registrations are made in LoadAsync and moved to the new id in ItemChanged, and the handlers
 * update IsDownloading and the queued sync entry together under one lock. Sync and unsync relay
 * commands sit behind the IsAvailableOffline toggle, and property-change handlers refresh their
 * CanExecute state when the values they read change. Streaming and downloading use the local copy
 * when the item has local data and fall back to the base class otherwise.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using PCLStorage;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Messages;
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.ViewModels
{
    public class LocalItemViewModel : ItemViewModel
    {
        /// <summary>
        /// Queue entry of the download in progress, recorded from transfer-status messages and
        /// cleared on completion or cancel; ExecuteUnsyncCommand hands it to the sync service to
        /// cancel. Read and written only under syncQueueLock.
        /// </summary>
        private SyncQueueItem downloadQueueItem;
        private readonly object syncQueueLock = new object();

        public LocalItemViewModel([ServiceKey, NotNull]string key, IAppService appService)
            : base(key, appService)
        {
            // Maps each changed property to the commands whose CanExecute reads it. The null
            // checks cover notifications that arrive before the constructor has assigned both
            // commands below.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    // Both CanExecute methods read IsDownloading, and CanExecuteUnsyncCommand
                    // returns true while it is set, so both commands are refreshed.
                    case "IsDownloading":
                    case "SyncActions":
                        if (SyncCommand != null)
                            SyncCommand.RaiseCanExecuteChanged();
                        if (UnsyncCommand != null)
                            UnsyncCommand.RaiseCanExecuteChanged();
                        break;
                    // Item, IsBusy and AppService are read only by CanExecuteSyncCommand, so only
                    // SyncCommand is refreshed for them.
                    case "Item":
                        if (SyncCommand != null)
                            SyncCommand.RaiseCanExecuteChanged();
                        break;
                    case "IsBusy":
                        if (SyncCommand != null)
                            SyncCommand.RaiseCanExecuteChanged();
                        break;
                    case "AppService":
                        if (SyncCommand != null)
                            SyncCommand.RaiseCanExecuteChanged();
                        break;
                    case "ItemAsArray":
                        if (SyncCommand != null)
                            SyncCommand.RaiseCanExecuteChanged();
                        if (UnsyncCommand != null)
                            UnsyncCommand.RaiseCanExecuteChanged();
                        break;
                    default:
                        break;
                }
            };

            SyncCommand = new RelayCommand(ExecuteSyncCommand, CanExecuteSyncCommand);
            UnsyncCommand = new RelayCommand(ExecuteUnsyncCommand, CanExecuteUnsyncCommand);

            // IsAvailableOffline is computed from IsDownloading, so a change to IsDownloading must
            // re-announce it for bindings to update.
            this.PropertyChanged += LocalItemViewModel_PropertyChanged;
        }

        void LocalItemViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDownloading":
                    OnPropertyChanged(()=>IsAvailableOffline);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolved from the service locator on every access, not cached.
        /// </summary>
        protected ISyncActions SyncActions { get { return ServiceLocator.Current.GetInstance<ISyncActions>(); } }

        /// <summary>
        /// True for a local item that either has local data or is being downloaded. For example, a
        /// local item with HasLocalData false and IsDownloading true reads as true, so the toggle
        /// stays on while the sync runs.
        /// </summary>
        public bool IsAvailableOffline
        {
            get
            {
                var localItem = Item as ILocalItem;
                return localItem != null && (localItem.HasLocalData || IsDownloading);
            }
            // Stores nothing: turning it on starts a sync and turning it off starts an unsync. If
            // the requested command is not allowed, it re-raises the change so a bound toggle
            // snaps back to the getter's value.
            set
            {
                if (value && CanExecuteSyncCommand())
                    ExecuteSyncCommand();
                else if (!value && CanExecuteUnsyncCommand())
                    ExecuteUnsyncCommand();
                else
                    RaisePropertyChanged("IsAvailableOffline");
            }
        }
        
        public bool CanChangeSyncState
        {
            get
            {
                return CanExecuteSyncCommand() || CanExecuteUnsyncCommand();
            }
        }

        protected override void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Item_PropertyChanged(sender, e);
            // HasLocalData feeds both the IsAvailableOffline and the CanChangeSyncState getters.
            if (e.PropertyName == "HasLocalData")
            {
                RaisePropertyChanged(() => IsAvailableOffline);
                RaisePropertyChanged(() => CanChangeSyncState);
            }
        }

        public bool ShouldShowSyncButton
        {
            get
            {
                // Hidden whenever sync is not supported for this item in its parent folder.
                if (!SyncActions.IsSyncSupportedForSelection(Item.Parent as Folder, ItemAsArray))
                    return false;

                // Shown when the connection has the Offline capability flag (the mask test equals
                // the flag only when that bit is set), or when the item is already offline so it
                // can still be unsynced.
                return ((AppService.ConnectionService.ConnectionCapabilities & ConnectionCapability.Offline) == ConnectionCapability.Offline || IsAvailableOffline);
            }
        }

        public override async Task LoadAsync()
        {
            await base.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            
            // Each Unregister before Register keeps repeated loads from adding duplicate handlers.
            // The Item.Id token limits delivery to messages sent for this item.
            MessengerInstance.Unregister<TransferStatusMessage>(this, Item.Id);
            MessengerInstance.Register<TransferStatusMessage>(this, Item.Id, HandleTransferStatusMessage);
            MessengerInstance.Unregister<TransferCancelledMessage>(this, Item.Id);
            MessengerInstance.Register<TransferCancelledMessage>(this, Item.Id, HandleTransferCancelledMessage);
            MessengerInstance.Unregister<DownloadItemCompleteMessage>(this, Item.Id);
            MessengerInstance.Register<DownloadItemCompleteMessage>(this, Item.Id, HandleDownloadItemCompleteMessage);

            // Seeds IsDownloading from the sync service, because messages sent before registration
            // were not received.
            var syncService = ServiceLocator.Current.GetInstance<BaseSyncService>();
            IsDownloading = syncService.IsDownloading(Item);
        }

        public override ActionCheck CanStreamFile()
        {
            var item = Item as LocalFile;
            // A local file with local data can be streamed from disk, so the check depends only on
            // IsBusy.
            if (item != null && item.HasLocalData)
                return (ActionCheck)(!IsBusy);

            return base.CanStreamFile();
        }

        /// <summary>
        /// Returns null for items that are not local files. With local data present and the file on
        /// disk, it decrypts a copy and wraps its read stream. Otherwise it defers to the base
        /// implementation.
        /// </summary>
        public override async Task<FileStream> GetFileStreamLinkAsync()
        {
            var localFile = Item as LocalFile;
            if (localFile == null)
                return null;

            IsBusy = true;
            var localStorageService = AppService.LocalStorageService;
            try
            {
            if (localFile.HasLocalData && await localStorageService.FileExistsAsync(localFile, null).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
            {
                AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.ViewOnline.Breadcrumb);

                try
                {
                    // The decrypted copy is named with a "stream_" prefix on the file name.
                    var decyptedFile = await localStorageService.DecryptFileAsync(localFile,  "stream_" + localFile.FileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    IsBusy = false;
                    return new FileStream(await decyptedFile.OpenStreamForReadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
                {
                    IsBusy = false;
                    return null;
                }
            }
            }
            finally
            {
                // Clears IsBusy on every exit from the try, including exceptions not caught above.
                IsBusy = false;
            }

            IsBusy = false;
            return await base.GetFileStreamLinkAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        protected override void ExecuteDownloadCommand()
        {
            // Non-local items complete at once with no file and a false result. Local items with
            // data complete from the local copy only when they are files; other local items with
            // data do nothing beyond the breadcrumb.
            var localItem = (Item as ILocalItem);
            if (localItem == null)
                OnDownloadComplete(null, false);
            else if (localItem.HasLocalData)
            {
                AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Download.Breadcrumb);

                if (localItem is LocalFile)
                    OnDownloadComplete((LocalFile)localItem, true);
            }
            else
                base.ExecuteDownloadCommand();
        }

        protected override bool CanExecuteDownloadCommand()
        {
            var localFile = Item as LocalFile;
            // A local file with local data can always be downloaded, whatever the base check says.
            return (localFile != null && localFile.HasLocalData) || base.CanExecuteDownloadCommand();
        }

        protected override async void ExecuteTempDownloadCommand(CancellationToken cancellationToken)
        {
            var localFile = (Item as LocalFile);
            // Checks that the file actually exists on disk instead of trusting HasLocalData, and
            // completes from it without a temporary download.
            if (localFile != null && await AppService.LocalStorageService.FileExistsAsync(localFile, null).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                OnDownloadComplete(localFile, true);
            else
                base.ExecuteTempDownloadCommand(cancellationToken);
        }

        protected override void ItemChanged(Item oldItem, Item newItem)
        {
            base.ItemChanged(oldItem, newItem);
            // Moves the message registrations from the old id to the new one, so messages for the
            // previous item stop reaching this view model.
            if (oldItem != null)
            {
                MessengerInstance.Unregister<TransferStatusMessage>(this, oldItem.Id);
                MessengerInstance.Unregister<TransferCancelledMessage>(this, oldItem.Id);
                MessengerInstance.Unregister<DownloadItemCompleteMessage>(this, oldItem.Id);
            }
            if (newItem != null)
            {
                MessengerInstance.Unregister<TransferStatusMessage>(this, newItem.Id);
                MessengerInstance.Register<TransferStatusMessage>(this, newItem.Id, HandleTransferStatusMessage);
                MessengerInstance.Unregister<TransferCancelledMessage>(this, newItem.Id);
                MessengerInstance.Register<TransferCancelledMessage>(this, newItem.Id,HandleTransferCancelledMessage);
                MessengerInstance.Unregister<DownloadItemCompleteMessage>(this, newItem.Id);
                MessengerInstance.Register<DownloadItemCompleteMessage>(this, newItem.Id, HandleDownloadItemCompleteMessage);
            }
        }

        private void HandleTransferStatusMessage(TransferStatusMessage msg)
        {
            // The lock keeps IsDownloading and downloadQueueItem consistent with the
            // check-and-cancel in ExecuteUnsyncCommand. Each status message records the latest
            // queue entry.
            lock (syncQueueLock)
            {
                IsDownloading = true;
                downloadQueueItem = msg.SyncQueueItem;
            }
        }

        private void HandleDownloadItemCompleteMessage(DownloadItemCompleteMessage msg)
        {
            // Completion and cancellation both clear the flag and the queue entry together.
            lock (syncQueueLock)
            {
                IsDownloading = false;
                downloadQueueItem = null;
            }
        }

        private void HandleTransferCancelledMessage(TransferCancelledMessage msg)
        {
            lock (syncQueueLock)
            {
                IsDownloading = false;
                downloadQueueItem = null;
            }
        }


        #region SyncCommand

        private RelayCommand syncCommand;

        public RelayCommand SyncCommand
        {
            get { return syncCommand; }
            private set
            {
                if (syncCommand != value)
                {
                    syncCommand = value;
                    OnPropertyChanged(() => SyncCommand);
                }
            }
        }

        public void ExecuteSyncCommand()
        {
            // Sync goes through DownloadCommand, so it follows the ExecuteDownloadCommand override
            // above.
            DownloadCommand.Execute();
        }

        [Interceptor]
        public bool CanExecuteSyncCommand()
        {
            // Sync is refused while downloading, for non-local items and while busy. Otherwise
            // SyncActions decides from the current user as a local user, the parent folder and the
            // item array.
            if (IsDownloading
                || !(Item is ILocalItem)
                || IsBusy)
                return false;

            return SyncActions.CanSyncItems(AppService.CurrentUser as ILocalUser, Item.Parent as Folder, ItemAsArray);
        }

        #endregion SyncCommand

        #region UnsyncCommand

        private RelayCommand unsyncCommand;

        public RelayCommand UnsyncCommand
        {
            get { return unsyncCommand; }
            private set
            {
                if (unsyncCommand != value)
                {
                    unsyncCommand = value;
                    OnPropertyChanged(() => UnsyncCommand);
                }
            }
        }

        public async void ExecuteUnsyncCommand()
        {
            var baseSyncService = ServiceLocator.Current.GetInstance<BaseSyncService>();
            lock (syncQueueLock)
            {
                // Cancelling under the lock stops a completion message from clearing the queue
                // entry between the check and the cancel. The cancel task is not awaited.
                if (IsDownloading && downloadQueueItem != null) 
                    baseSyncService.Cancel(downloadQueueItem).Forget();
            }
            if (Item is Folder)
            {
                // Folder syncs also show as pending transfers, so the one with a matching item id
                // is cancelled.
                var transfer = ViewModelLocator.Current.Transfers.PendingTransfers.FirstOrDefault(i => i.Item.Id == Item.Id);
                if (transfer != null)
                    transfer.CancelTransfer();
            }

            // The removal is awaited before the removal message is broadcast.
            await baseSyncService.RemoveAsync((ILocalItem)Item);
            MessengerInstance.Send<RemoveSyncedItemsMessage>(new RemoveSyncedItemsMessage(ItemAsArray));
        }

        public bool CanExecuteUnsyncCommand()
        {
            // Unsync stays available during a download so the user can cancel an in-progress sync.
            if (IsDownloading)
                return true;
            return SyncActions.CanUnsyncItems(ItemAsArray);
        }

        #endregion UnsyncCommand
    }
}
