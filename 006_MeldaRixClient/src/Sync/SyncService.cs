/*
 * Keeps local storage and the local item database in step with remote items by feeding downloads
 * and uploads into a transfer queue, and by removing local files and database entries when items
 * are unsynced. StartAsync rebuilds the queue in a fixed order: preferences, empty-folder cleanup,
 * pause state, persisted uploads, then explicitly synced items. Credential and move messages
 * re-run parts of that work. Syncing a folder recurses into its children with an Inherited reason,
 * and ancestor breadcrumbs are written to the database so a synced item has a known path. The
 * queue reports each finished transfer through TransferFinished, which finalizes the file, records
 * it and broadcasts completion. The queue and item processor are built once in the constructor,
 * unless injected, and every call uses them.
 */
namespace MeldaRix.Client.Sync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AppModel;
    using PCLStorage;
    using MeldaRix.Api.Client;
    using MeldaRix.Api.Client.Extensions;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Api.Client.Security.Authentication.OAuth2;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Core.AppModel;
    using MeldaRix.Client.Core.Diagnostics;
    using MeldaRix.Client.Core.Extensions;
    using MeldaRix.Client.Core.Messages;
    using MeldaRix.Client.Core.Services;
    using MeldaRix.Client.Core.Services.Analytics;
    using MeldaRix.Client.Services;
    using MeldaRix.Client.Sync.Messages;
    using MeldaRix.Client.Sync.Services;
    using NullGuardEx;

    public class SyncService : BaseSyncService
    {
        /// <summary>
        /// Ids of the share folders reconciled by UpdateSpecialFolderChildren. The same literals
        /// "top" and "allshared" are compared there to decide whether IsTop or IsAllShared is set.
        /// </summary>
        private static readonly string[] SpecialFolderIds = new[] { "top", "allshared" };

#pragma warning disable 618
        /// <summary>
        /// A single comparer instance is used by both Except calls, so the set differences match
        /// items by Id rather than by reference.
        /// </summary>
        private static readonly ItemComparer ItemComparerInstance = new ItemComparer();
#pragma warning restore 618

        /// <summary>
        /// Both slash kinds split item paths into breadcrumb ids. For example, "/root/a\b" yields
        /// root, a and b, with empty entries dropped.
        /// </summary>
        private static readonly char[] StringSplits = new[] { '/', '\\' };

        /// <summary>
        /// Prefix placed in front of the log lines written by this class.
        /// </summary>
        public const string LogTag = "[Sync] ";

        /// <summary>
        /// Gets or sets the create client.
        /// </summary>
        /// <value>The create client.</value>
        public static Func<string, IMeldaRixDataClient> CreateClient { get; set; }

        /// <summary>
        /// Gets or sets the app service.
        /// </summary>
        /// <value>The app service.</value>
        private IAppService AppService { get; set; }

        /// <summary>
        /// Gets or sets the credential storage provider.
        /// </summary>
        /// <value>The credential storage provider.</value>
        private ICredentialStorageProvider CredentialStorageProvider { get; set; }

        /// <summary>
        /// Gets or sets the queue.
        /// </summary>
        /// <value>The queue.</value>
        private ITransferQueue Queue { get; set; }

        /// <summary>
        /// Gets or sets the item processor.
        /// </summary>
        /// <value>The item processor.</value>
        private ItemProcessor ItemProcessor { get; set; }

        /// <summary>
        /// Passes null for the processor, queue and transferer, so the other constructor builds a
        /// default for each.
        /// </summary>
        public SyncService(IAppService appService, ICredentialStorageProvider credentialStorageProvider)
            : this(appService, credentialStorageProvider, null, null, null)
        {
        }

        /// <summary>
        /// Any null collaborator is replaced with a default built from appService and this service.
        /// </summary>
        public SyncService(IAppService appService, ICredentialStorageProvider credentialStorageProvider, ItemProcessor itemProcessor, ITransferQueue queue, ITransferer transferer)
        {
            this.AppService = appService;
            this.CredentialStorageProvider = credentialStorageProvider;

            // The processor is given this service, so its processing can call back into the
            // methods here.
            this.ItemProcessor = itemProcessor ?? new ItemProcessor(appService, this);

            // A default Transferer is built only when no queue is supplied. If a queue is
            // injected, the transferer argument is not used.
            this.Queue = queue ?? new TransferQueue(appService, this, transferer ?? new Transferer(appService));
            // Subscribes once per instance. Every transfer the queue finishes then flows into
            // Queue_TransferFinished, which completes the file on disk and in the database.
            this.Queue.TransferFinished += this.Queue_TransferFinished;
        }

        /// <summary>
        /// The user argument is ignored, so every user gets the single app-wide client, with its
        /// credentials and local database.
        /// </summary>
        internal override IMeldaRixDataClient GetClient(ILocalUser user = null)
        {
            return this.AppService.MeldaRixClient;
        }

        /// <summary>
        /// Registers the user's stored network credentials, then the OAuth token stored at the
        /// user's token path, on the given client. user must be non-null because OAuthTokenPath is
        /// read from it.
        /// </summary>
        protected void LoadExistingNetworkCredentials(IMeldaRixDataClient meldaRixClient, ILocalUser user)
        {
            var credentials = this.CredentialStorageProvider.GetNetworkCredentials(user as User);
            // A null credential list is skipped, but the OAuth token lookup below still runs.
            if (credentials != null)
            {
                foreach (var credential in credentials)
                {
                    meldaRixClient.AddCredentials(credential.ResourceUri, credential.AuthenticationType, credential);
                }
            }

            OAuthToken token = this.CredentialStorageProvider.GetOAuthToken(user.OAuthTokenPath);
            if (token != null)
            {
                // The token's own URI selects the resource the access token is registered for.
                meldaRixClient.AddOAuthCredentials(token.GetUri(), token.AccessToken);
            }
        }

        /// <summary>
        /// Restarts sync work. When authority is given, only uploads and explicit items whose URI
        /// authority matches are handled; when it is null, everything is handled. The steps run in
        /// order and each is awaited before the next.
        /// </summary>
        [Interceptor]
        public override async Task StartAsync(string authority = null)
        {
            var currentUser = this.AppService.CurrentUser.Account;
            if (currentUser.Preferences == null)
            {
                // Preferences are fetched only when the account has none, then cached on the
                // account so later starts skip this request.
                var accountPreferencesTask = this.GetClient().Accounts.GetPreferences().ExecuteAsync(cancellationToken: default(System.Threading.CancellationToken)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var accountPreferences = await accountPreferencesTask;
                this.AppService.CurrentUser.Account.Preferences = accountPreferences;
            }

            // Checked again because the fetch may still yield null. In that case the queue keeps
            // its current concurrency limit.
            if (this.AppService.CurrentUser.Account.Preferences != null)
            {
                this.Queue.SetMaxConcurrentTransfers(this.AppService.CurrentUser.Account.Preferences.SyncConcurrentTransferThreadsLimit);
            }
            
            // ensure upon start that we remove any old empty folders not referenced by the db
            var task = this.AppService.LocalStorageService.CleanupEmptyFoldersAsync(this.AppService.CurrentUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Awaited before any upload or download is re-enqueued below, so within this start the
            // cleanup finishes first.
            await task;

            // The pause flag is set before transfers are re-added, so when PauseTransfers is on,
            // the restored items join a queue that is already paused.
            if (this.AppService.Settings.PauseTransfers)
            {
                this.Queue.Pause = true;
            }

            // Persisted upload entries from the local transfer queue table. Each one carries its
            // DestinationUri and UserId.
            var allUploads = await this.GetClient().EntityQueryProvider.TransferQueueService.GetAllAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            if (allUploads != null && allUploads.Count > 0)
            {
                foreach (var upload in allUploads)
                {
                    // DestinationUri must be an absolute URI. Otherwise the Uri constructor
                    // throws, and the rest of StartAsync does not run.
                    var authorityUri = new Uri(upload.DestinationUri);
                    // Filters by authority. After a CredentialStatus.Available message for one
                    // host, only uploads to that host are restarted.
                    if (authority != null && authorityUri.Authority != authority)
                    {
                        continue;
                    }

                    var user = await this.AppService.LocalUserDataService.GetAsync(upload.UserId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    var client = this.GetClient(user);

                    var primaryProvider = MeldaRixClient.GetProvider(authorityUri);

                    // An upload is restored only when the client holds credentials for its
                    // destination, or when the provider is a personal cloud or Office 365
                    // connector; those two connectors are enqueued even without stored
                    // credentials. Skipped uploads stay in the table.
                    if (client.HasCredentials(authorityUri, authScheme: "") || primaryProvider.IsPersonalCloudConnector() || primaryProvider.IsOffice365Connector())
                    {
                        var uploadQueueItem = SyncQueueItem.CreateUpload(user, upload, true);
                        await this.AddUploadAsync(uploadQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                }
            }

            // Only items whose SyncReason is Explicit come back here. Inherited children are not
            // re-checked in this step.
            var offlineFiles = await this.GetOfflineChildrenAsync(this.GetClient()).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (offlineFiles != null)
            {
                // Every offline item is processed under the current user, whereas each upload
                // above looks up the user stored with it.
                var user = (User)this.AppService.CurrentUser;
                var client = this.GetClient(user as ILocalUser);

                foreach (var localItem in offlineFiles)
                {
                    if (authority != null && localItem.url.Authority != authority)
                    {
                        continue;
                    }

                    // Errors are caught per item, so one failure does not stop the remaining
                    // items. Only ODataException is caught.
                    try
                    {
                        if (client.HasCredentials(localItem.url, authScheme: ""))
                        {
                            // The stream URI must exist before the query is built;
                            // Constraint.NotNull checks this.
                            var streamUri = localItem.GetObjectUri(true);
                            Constraint.NotNull(() => streamUri);
                            var query = client.Items.Get(streamUri, false);
                            // For connector items, the parent is expanded in the same request.
                            if (CoreUtils.IsConnectorItem(streamUri))
                            {
                                query = query.Expand("Parent");
                            }

                            var remote = await query
                                .ExecuteAsync(cancellationToken: default(System.Threading.CancellationToken))
                                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                            // The stored local record and the freshly fetched remote item go to
                            // the item processor with DownloadSync as the transfer type.
                            await this.ItemProcessor.ProcessItemAsync(localItem, remote, user as ILocalUser, TransferType.DownloadSync).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        }
                    }
                    catch (Api.Client.Exceptions.ODataException e)
                    {
                        // HTTP 403 means the server now refuses access. RemoveAsync then deletes
                        // the item's local file and database entry. Other OData errors leave the
                        // item as it is.
                        if (e.Code == System.Net.HttpStatusCode.Forbidden)
                        {
                            // remove it from the queue
                            await this.RemoveAsync((ILocalItem)localItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unknown is ignored. Available restarts sync for the message's authority, and Unavailable
        /// drops every queued transfer for that authority.
        /// </summary>
        [Interceptor]
        public override void ProcessMessage(CredentialStatusMessage message)
        {
            switch (message.Status)
            {
                case CredentialStatus.Unknown:
                    return;
                case CredentialStatus.Available:
                    //// Operations which perform an update on the server should resume if an idle sync or manual migration
                    //// would have been paused.  Local changes should be picked up in a similar manner.
                    StartAsync(message.ResourceUri.Authority).Forget();
                    break;
                case CredentialStatus.Unavailable:
                    // Downloads are matched on the authority of the remote file URL and uploads on
                    // the authority of their destination URI, so both directions for the host are
                    // removed.
                    this.Queue.RemoveDownloads(i => i.RemoteFile.url.Authority == message.ResourceUri.Authority);
                    this.Queue.RemoveUploads(i => new Uri(i.TransferQueueItem.DestinationUri).Authority == message.ResourceUri.Authority);
                    break;
            }
        }

        /// <summary>
        /// After a move, each moved item that has local data is reprocessed against its new remote
        /// item, so the local copy follows it. A null list does nothing.
        /// </summary>
        [Interceptor]
        public override async Task ProcessMessageAsync(MoveItemsCompleteMessage message)
        {
            if (message.ItemsMoved == null)
            {
                return;
            }

            foreach (var i in message.ItemsMoved)
            {
                var groupItem = i.SourceItem as ILocalItem;
                // Items that are not local items, or have no local data, have nothing on disk to
                // follow the move.
                if (groupItem == null || !groupItem.HasLocalData)
                {
                    continue;
                }

                await this.ItemProcessor.ProcessItemAsync(
                        (Item)groupItem,
                        i.MovedItem,
                        this.AppService.CurrentUser as ILocalUser,
                        TransferType.DownloadSync).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        /// <summary>
        /// Reads every entry of the local items table and keeps those with an Explicit sync reason.
        /// A null feed gives an empty sequence. The filter is lazy and runs when StartAsync
        /// enumerates it.
        /// </summary>
        [Interceptor]
        private async Task<IEnumerable<Item>> GetOfflineChildrenAsync(IMeldaRixDataClient client)
        {
            var result = await client
                    .EntityQueryProvider.ItemsService.GetAllEntriesAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (result.Feed != null)
            {
                return result.Feed.Where(x =>
                    x is ILocalItem &&
                    ((ILocalItem)x).SyncReason == SyncReason.Explicit);
            }
            else
            {
                return Enumerable.Empty<Item>();
            }
        }

        /// <summary>
        /// Same effect as setting IsPaused to true.
        /// </summary>
        [Obsolete("Use IsPaused instead")]
        public override void Pause()
        {
            this.Queue.Pause = true;
        }

        /// <summary>
        /// With fromSuspension, Queue.Resume undoes SuspendAsync. Otherwise only the pause flag is
        /// cleared.
        /// </summary>
        public override void Resume(bool fromSuspension = false)
        {
            if (fromSuspension)
            {
                this.Queue.Resume();
            }
            else
            {
                this.Queue.Pause = false;
            }
        }

        /// <summary>
        /// Reads and writes the same queue flag used by Pause, Resume and the PauseTransfers
        /// setting in StartAsync.
        /// </summary>
        public override bool IsPaused
        {
            get
            {
                return this.Queue.Pause;
            }
            set
            {
                this.Queue.Pause = value;
            }
        }

        public override async Task Cancel([NotNull]SyncQueueItem item)
        {
            await this.Queue.CancelAsync(item, true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// After cancelling downloads, RemoveAllAsync unsyncs every local item, deleting its files
        /// and database entries. This happens even when only sync downloads were cancelled.
        /// </summary>
        public override async Task CancelAllDownloads(bool onlySyncDownloads = false)
        {
            await this.Queue.CancelAllDownloads(onlySyncDownloads).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            await this.RemoveAllAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Unlike CancelAllDownloads, this leaves local items and their database entries in place.
        /// </summary>
        public override async Task AbortActiveDownloadsAsync()
        {
            await this.Queue.CancelAllDownloads().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Suspends every transfer in the queue. Resume(true) is the matching call.
        /// </summary>
        public override async Task SuspendAsync()
        {
            await this.Queue.SuspendAllAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
        }

        /// <summary>
        /// Returns false for a null item. The matching queue item is looked up but thrown away.
        /// </summary>
        public override bool IsDownloading(Item item)
        {
            if (item == null)
            {
                return false;
            }

            DownloadSyncQueueItem unused;

            return this.Queue.IsDownloading(item, out unused);
        }

        /// <summary>
        /// Same lookup as IsDownloading, but it hands back the queue item. On a null item the out
        /// value is null.
        /// </summary>
        public override bool TryGetDownload(Item item, out DownloadSyncQueueItem downloadQueueItem)
        {
            if (item == null)
            {
                downloadQueueItem = null;

                return false;
            }

            return this.Queue.IsDownloading(item, out downloadQueueItem);
        }

        /// <summary>
        /// Runs for every finished transfer. Temp downloads only broadcast completion. For any
        /// other transfer, the steps run in this order: write missing breadcrumbs, rename the part
        /// file, set LocalFileHash, save the file record, unsync it if the user unsynced during the
        /// download, and finally broadcast.
        /// </summary>
        [Interceptor]
        private async void Queue_TransferFinished(object sender, DownloadFinishedEventArgs args)
        {
            // Falls back to a stub when no proxy is set, so the sends below need no null check.
            var messenger = this.GetMessageProxy();
            if (args.QueueItem is TempDownloadQueueItem)
            {
                //// check if temp download is done
                //// PopoverFileDownloadViewModel is listning for such a message.
                var tempMsg = new DownloadItemCompleteMessage(args.File);
                // Each message is sent twice: once to general listeners and once with the file Id
                // as token, for listeners of that one file.
                messenger.Send(tempMsg);
                messenger.Send(tempMsg, args.File.Id);
                return;
            }

            // Breadcrumbs are computed for the account of the user who queued the transfer.
            var remoteItemsToUpdate = await this.GetBreadcrumbsToUpdate(args.File, args.QueueItem.User.Account.Id)
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            var client = this.GetClient(args.QueueItem.User);

            // Insert sync metadata for all the breadcrumbs which didn't have an entry.
            foreach (var remoteItemToUpdate in remoteItemsToUpdate)
            {
                // Ancestors are stored before the file record, so the file's parent chain exists
                // in the database when the file is saved.
                await client.EntityQueryProvider.ItemsService.InsertOrUpdate(remoteItemToUpdate.Id, remoteItemToUpdate).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            var success = await this.AppService.LocalStorageService.RenamePartFileAsync(args.File, args.QueueItem.User as User, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Copying the remote hash into LocalFileHash marks the local copy as matching the
            // server version just downloaded.
            args.File.LocalFileHash = args.File.Hash;
            // Saved under the Id of the queue item's remote file.
            await client.EntityQueryProvider.ItemsService.InsertOrUpdate(args.QueueItem.RemoteFile.Id, args.File).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // if there is a localItem, means the user is trying to unsync the file while downloading,
            // then remove the item from db when download is done.
            if (args.QueueItem.LocalFile != null && args.QueueItem.LocalFile.HasLocalData)
            {
                // Clears the local path and sync reason. Folders marked ShouldStayCached keep a
                // record; any other item's record is deleted.
                await this.UnsyncItemFromDatabase(args.QueueItem.LocalFile).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }


            // The same message is sent in both ways, as with temp downloads above.
            var completeMsg = new DownloadItemCompleteMessage(args.File);
            messenger.Send(completeMsg);
            messenger.Send(completeMsg, args.File.Id);
        }

        private IMessageProxy GetMessageProxy()
        {
            return this.AppService.MessageProxy ?? new MessageProxyStub();
        }

        /// <summary>
        /// Items are materialized once, so the report and the loop see the same set. Each item
        /// becomes its own group, with a fresh GUID and itself as the group item.
        /// </summary>
        [Interceptor]
        public override async Task SyncItemsAsync(ILocalUser user, IEnumerable<ILocalItem> items, SyncReason reason)
        {
            var itemsSafe = items.ToList();
            this.AppService.ReportingService.SendEvent(EventAction.GetAddToSync(itemsSafe.OfType<Item>()));

            foreach (var localItem in itemsSafe)
            {
                var groupId = Guid.NewGuid().ToString();

                await this.InnerSyncItemAsync(localItem, reason, user, localItem as Item, groupId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        [Interceptor]
        public override async Task SyncItemAsync(ILocalUser user, ILocalItem item, SyncReason reason, Item groupItem = null, string groupId = null)
        {
            // The item must derive from Item, or this cast throws before anything is queued.
            this.AppService.ReportingService.SendEvent(EventAction.GetAddToSync(new List<Item> { (Item)item }));

            // The group item defaults to the item itself and the group id to a new GUID.
            await this.InnerSyncItemAsync(item, reason, user, groupItem ?? item as Item, groupId ?? Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Setup a sync for an item. Items added here should already be locally available, 
        /// without this function there would be no way to know their location.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="reason"></param>
        /// <param name="user"></param>
        /// <param name="groupItem">If this is different from the item, then it will 
        /// use this item as its representative in the sync panel.</param>
        /// <param name="groupId"></param>
        [Interceptor]
        private async Task InnerSyncItemAsync(ILocalItem item, SyncReason reason, ILocalUser user, Item groupItem, string groupId)
        {
            // Kept because the skip check below uses the reason the item had before this call.
            var originalReason = item.SyncReason;
            // The database is written only on a change. For example, Inherited to Explicit saves
            // the record, while Explicit to Explicit does not.
            if (item.SyncReason != reason)
            {
                // save to db if different
                item.SyncReason = reason;

                AppFolder appFolder = item as AppFolder;
                if (appFolder != null)
                {
                    //// A http request is already made every time items are synced.
                    //// This saves an extra http request when syncing a top level folder.
                    if (appFolder.Parent.IsAllShared())
                    {
                        // Flagged here from the parent already in memory, so a top-level folder
                        // under all-shared needs no separate request.
                        appFolder.IsAllShared = true;
                    }

                    // Only app folders are marked Synced at once. Other items keep their state
                    // until a transfer completes.
                    item.SyncState = SyncState.Synced;
                }

                await this.GetClient(user).EntityQueryProvider.ItemsService.InsertOrUpdate(((Item)item).Id, (Item)item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // skip enqueueing if it already has localpath. Just updated the syncreason/locations in db
            if (originalReason != SyncReason.None && item.LocalFilePath != null)
            {
                // Example: an item that was Inherited and already has a local path returns here
                // after being saved as Explicit. An item whose old reason was None, or that has no
                // path yet, goes on to be enqueued.
                return;
            }

            var localFile = item as LocalFile;
            if (localFile != null)
            {
                this.AppService.LoggingService.Info("[Sync] Added File Download: " + localFile.Id);

                // A file is queued as a plain Download, carrying the group item and group id it
                // shares with its siblings.
                var fileDownload = SyncQueueItem.CreateDownload(null, localFile, user, groupItem, groupId, TransferType.Download);
                this.Queue.AddDownload(fileDownload, this.GetClient(user));
            }
            else
            {
                var localFolder = item as LocalFolder;
                if (localFolder != null)
                {
                    // Children are fetched from the server when missing, so the recursion below
                    // sees the folder's full contents.
                    await this.EnsureRemoteChildrenLoadedAsync(localFolder).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    if (localFolder.Children != null && localFolder.Children.Any(i => i is ILocalItem))
                    {
                        foreach (var child in localFolder.Children.OfType<ILocalItem>())
                        {
                            // Every child is synced as Inherited under the same group item and id,
                            // so the whole tree forms one group.
                            await this.InnerSyncItemAsync(child, SyncReason.Inherited, user, groupItem, groupId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        }
                    }
                    else
                    {
                        // We need to sync parent breadcrumbs to the top-level
                        var remoteItemList = await this.GetBreadcrumbsToUpdate(localFolder, user.Account.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                        var client = this.GetClient(user);
                        foreach (var remoteItem in remoteItemList)
                        {
                            await client.EntityQueryProvider.ItemsService.InsertOrUpdate(remoteItem.Id, remoteItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        }
                    }
                }
            }
        }

        // This function adds a file directly to the transfer queue and sets its UI footer download percentage text.
        // This file will either be downloaded (if not in the cache) or opened directly from the trasnfer queue (killFileSession will do the actual cleaning up).
        // This prevents a remote call to get the downloader link.
        // This also avoids greatly increasing the complexity of the sync service by not having to accomodate the single file download case.
        [Interceptor]
        public override void AddTempDownload(
            [CheckNull] ILocalUser user, 
            [CheckNull] LocalFile file,
            [CheckNull] string localPath, 
            Item groupItem = null,
            string groupId = null)
        {
            // These checks throw ArgumentNullException naming the null argument.
            if (user == null)
            {
                throw new ArgumentNullException("user", "[NullGuardEx] user is null.");
            }

            if (file == null)
            {
                throw new ArgumentNullException("file", "[NullGuardEx] file is null.");
            }

            if (localPath == null)
            {
                throw new ArgumentNullException("localPath", "[NullGuardEx] localPath is null.");
            }

            // The group item defaults to the file itself and the group id to a new GUID. localPath
            // is where the queue places the file.
            var fileDownload = SyncQueueItem.CreateTempDownload(
                file,
                groupItem ?? file, 
                groupId ?? Guid.NewGuid().ToString(), 
                user, 
                localPath);

            // When this download finishes, Queue_TransferFinished only broadcasts
            // DownloadItemCompleteMessage and writes nothing to the database.
            this.Queue.AddDownload(fileDownload, this.GetClient(user));
        }

        [Interceptor]
        public override void AddDownload([NotNull] DownloadSyncQueueItem download)
        {
            // The client is chosen by the queue item's user, which GetClient currently ignores.
            this.Queue.AddDownload(download, this.GetClient(download.User));
        }

        [Interceptor]
        public override async Task AddUploadAsync([NotNull] UploadSyncQueueItem uploadSyncQueueItem)
        {
            await this.Queue.AddUploadAsync(uploadSyncQueueItem, this.GetClient(uploadSyncQueueItem.User)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Dispatches on the runtime type. Any other SyncQueueItem subclass throws
        /// ArgumentException.
        /// </summary>
        public override async Task AddItemAsync([NotNull] SyncQueueItem item)
        {
            if (item is DownloadSyncQueueItem)
            {
                this.AddDownload((DownloadSyncQueueItem)item);
            }
            else if (item is UploadSyncQueueItem)
            {
                await this.AddUploadAsync((UploadSyncQueueItem)item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            else
            {
                throw new ArgumentException(string.Format("Expected {0} to be either {1} or {2}, but was ${3}", "item", "DownloadSyncQueueItem", "UploadSyncQueueItem", item.GetType()), "item");
            }
        }

        [Interceptor]
        public override async Task RemoveAllAsync()
        {
            // Every entry of the local items table is read, and each local item is deleted in
            // turn, one at a time.
            var allItems = await this.GetClient().EntityQueryProvider.ItemsService.GetAllEntriesAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            foreach (var localItem in allItems.Feed.OfType<ILocalItem>())
            {
                await this.DeleteLocalItem(localItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        /// <summary>
        /// A file is deleted directly. A folder removes its children recursively and then itself.
        /// For items that are not Inherited, the parent chain is then walked upward, deleting empty
        /// ancestors.
        /// </summary>
        [Interceptor]
        public override async Task RemoveAsync(ILocalItem item)
        {
            // Captured first because DeleteLocalItem resets SyncReason to None, and the parent
            // cleanup below depends on the original value.
            SyncReason reason = item.SyncReason;

            if (item is LocalFile)
            {
                await this.DeleteLocalItem(item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            var client = this.GetClient();
            var localFolder = item as LocalFolder;
            if (localFolder != null)
            {
                if (localFolder.Children == null)
                {
                    // Children are loaded from the local database, not from the server.
                    localFolder.Children = (await client.EntityQueryProvider.ItemsService.GetChildrenAsync(localFolder.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext)).Feed.ToList();
                }

                foreach (var child in localFolder.Children.OfType<ILocalItem>())
                {
                    // Each child runs its own parent walk only when its reason is not Inherited.
                    await this.RemoveAsync(child).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                await this.DeleteLocalItem(item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // clean up the parents if there are no other children in one of the special folders
            if (reason != SyncReason.Inherited && ((Item)item).Parent != null)
            {
                Item parent = await client.EntityQueryProvider.ItemsService.GetFolderAsync(((Item)item).Parent.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                while (parent != null)
                {
                    var children = await client.EntityQueryProvider.ItemsService.GetChildrenAsync(parent.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    // no need to clean up if we have other items here
                    if (!(children.Feed.Any() || ((ILocalItem)parent).ShouldStayCached))
                    {
                        await client.EntityQueryProvider.ItemsService.DeleteAsync(parent.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }

                    // The loop ends when a parent has no Parent, or when GetFolderAsync returns
                    // null.
                    if (parent.Parent != null)
                    {
                        parent = await client.EntityQueryProvider.ItemsService.GetFolderAsync(parent.Parent.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                    else
                    {
                        parent = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The file or folder deletion and the database unsync are collected and awaited together.
        /// The containing folder is deleted non-recursively, inline, after the item deletion has
        /// started.
        /// </summary>
        [Interceptor]
        private async Task DeleteLocalItem(ILocalItem localItem)
        {
            var tasks = new List<Task>();

            if (localItem.LocalFilePath != null)
            {
                if (localItem is LocalFile)
                {
                    tasks.Add(this.AppService.LocalStorageService.DeleteFileAsync(localItem.LocalFilePath));
                }
                else
                {
                    // true asks for the folder and its contents to be deleted.
                    tasks.Add(this.AppService.LocalStorageService.DeleteFolderAsync(localItem.LocalFilePath, true));
                }

                if (localItem.LocalFilePath.Contains(PortablePath.DirectorySeparatorChar.ToString()))
                {
                    // Example with '/' as the separator: "a/b/c.txt" gives "a/b", which is deleted
                    // non-recursively. A path with no separator has no parent folder to delete.
                    string parentFolder = localItem.LocalFilePath.Substring(0, localItem.LocalFilePath.LastIndexOf(PortablePath.DirectorySeparatorChar));

                    await this.AppService.LocalStorageService.DeleteFolderAsync(parentFolder, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
            }

            // removes Database Entry
            tasks.Add(this.UnsyncItemFromDatabase(localItem));

            await Task.WhenAll(tasks).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Resets path, reason and state on the object. A folder with ShouldStayCached keeps its
        /// record, with only its sync state cleared; any other item is deleted by Id. The task is
        /// returned without awaiting, so DeleteLocalItem can combine it with the file deletions.
        /// </summary>
        private Task UnsyncItemFromDatabase(ILocalItem localItem)
        {
            localItem.LocalFilePath = null;
            localItem.SyncReason = SyncReason.None;
            localItem.SyncState = SyncState.NotSynced;

            var localFolder = localItem as LocalFolder;
            if (localFolder != null && localFolder.ShouldStayCached)
            {
                return this.GetClient().EntityQueryProvider.ItemsService.ClearSyncStateAsync(localItem);
            }

            return this.GetClient().EntityQueryProvider.ItemsService.DeleteAsync(((Item)localItem).Id);
        }

        [Interceptor]
        public override async Task TryAddFolderContentsToQueue(Folder remoteFolder)
        {
            if (remoteFolder == null)
            {
                throw new ArgumentNullException("remoteFolder");
            }

            // Nothing is done when offline, when the folder's children are not loaded, or when the
            // folder is the favorites folder.
            if (!this.AppService.ConnectionService.IsConnected() || remoteFolder.Children == null || remoteFolder.IsFavorites())
            {
                return;
            }

            User currentUser = this.AppService.CurrentUser;
            // Despite the name, these are the folder's children as stored in the local database,
            // looked up by the id parsed from the folder.
            ODataFeed<Item> localGrandChildren = await this.GetClient().EntityQueryProvider.ItemsService.GetChildrenAsync(remoteFolder.ParseIdFromItem()).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            List<Item> localChildren = remoteFolder.Children.ToList();
            var localChildrenAndProperties = localGrandChildren.Feed.OfType<ILocalItem>().Where(i => i.SyncReason != SyncReason.None);
            foreach (var localItem in localChildrenAndProperties)
            {
                // Matched by StreamID. This is null when the server no longer lists the child, and
                // the processor then receives null.
                var remoteItem = localChildren.FirstOrDefault(i => i.StreamID == ((Item)localItem).StreamID);

                await this.ItemProcessor.ProcessItemAsync((Item)localItem, remoteItem, currentUser as ILocalUser, TransferType.DownloadSync).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            var localFolder = remoteFolder as LocalFolder;
            // New remote children are added only when the folder itself is synced.
            if (localFolder != null && localFolder.SyncReason != SyncReason.None)
            {
                var remoteItems = localChildren.OfType<ILocalItem>();
                // A child is added when it is not Ignored, has no database entry with the same
                // StreamID, and is either not a File or a File with no Info or with CanDownload
                // true. For example, a new file whose Info.CanDownload is false is skipped.
                var itemsToAdd = remoteItems.Where(remoteItem => remoteItem.SyncState != SyncState.Ignored 
                        && localGrandChildren.Feed.FirstOrDefault(i => i.StreamID == ((Item)remoteItem).StreamID) == null
                        && ((remoteItem as Api.Client.Models.File)?.Info == null || (remoteItem as Api.Client.Models.File)?.Info.CanDownload == true));

                foreach (var remoteItem in itemsToAdd)
                {
                    // Unlike SyncItemAsync, the nulls are passed straight through, so no group
                    // item or id is assigned here.
                    await
                        this.InnerSyncItemAsync(
                            remoteItem,
                            SyncReason.Inherited,
                            (ILocalUser)currentUser,
                            groupItem: null,
                            groupId: null).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
            }
        }

        /// <summary>
        /// Gets the special folders (e.g., top and allshared) and update their children queue state.
        /// </summary>
        /// <returns></returns>
        [Interceptor]
        public override async Task UpdateSpecialFolderChildren()
        {
            var loggingService = this.AppService.LoggingService;
            var client = this.GetClient();
            foreach (var shareId in SpecialFolderIds)
            {
                // The special folder's children as stored in the local database.
                var folder = await client.EntityQueryProvider.ItemsService.GetChildrenAsync(shareId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // there is no remote feed for the special folders, so have to get it manually
                var remote = await ((IMeldaRixClient)client).Items.GetChildren((client as IMeldaRixClient).Items.GetAlias(shareId))
                        .Expand("Favorite").ExecuteAsync(cancellationToken: default(System.Threading.CancellationToken)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                // Set differences by Id. Example: local {A,B} and remote {B,C} give A to remove
                // and C to add.
                IEnumerable<Item> itemsToRemove = folder.Feed.Except(remote.Feed, ItemComparerInstance).ToList();
                var itemsToAdd = remote.Feed.Except(folder.Feed, ItemComparerInstance).ToList();

                // add new top folders
                loggingService.Info(string.Format("{0}Adding {1} item(s) to {2}", LogTag, itemsToAdd.Count, shareId));
                // Every remote folder, not only the new ones, is merged with its stored record and
                // saved, so existing entries get refreshed too. Non-folder items are not written,
                // and itemsToAdd is used only for the log count.
                foreach (LocalFolder child in remote.Feed.OfType<LocalFolder>())
                {
                    var realChild = child;
                    var tempChild = folder.Feed.FirstOrDefault(i => i.Id == realChild.Id);
                    if (tempChild == null)
                    {
                        // If the folder is not among the special folder's stored children, it is
                        // looked up by Id in the whole database. The result may be null.
                        tempChild = await client.EntityQueryProvider.ItemsService.GetAsync(child.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }

                    // The stored record, possibly null, is handed to SetLocalData before saving,
                    // so what is saved is the fresh remote folder.
                    child.SetLocalData(tempChild as ILocalItem);

                    if (shareId == "top")
                    {
                        child.IsTop = true;
                    }
                    else if (shareId == "allshared")
                    {
                        child.IsAllShared = true;
                    }

                    await client.EntityQueryProvider.ItemsService.InsertOrUpdate(child.Id, child).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                // remove shared top folders
                loggingService.Info(string.Format("{0}Removing {1} item(s) from {2}", LogTag, itemsToRemove.Count(), shareId));
                foreach (LocalFolder localItem in itemsToRemove.OfType<LocalFolder>())
                {
                    if (shareId == "top")
                    {
                        localItem.IsTop = false;
                    }
                    else if (shareId == "allshared")
                    {
                        localItem.IsAllShared = false;
                    }

                    // A folder no longer listed is deleted when it is not synced. A synced one
                    // keeps its entry, with the flag cleared.
                    if (localItem.SyncReason == SyncReason.None)
                    {
                        await client.EntityQueryProvider.ItemsService.DeleteAsync(localItem.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                    else
                    {
                        await client.EntityQueryProvider.ItemsService.InsertOrUpdate(localItem.Id, localItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ancestors of an item that must be written to the database, walking its path
        /// parts. "root" and the account id are skipped. A part already stored is skipped unless it
        /// is the last part. Each other part is fetched first by alias and then through the item's
        /// URL template. Any unresolved part makes the result empty.
        /// </summary>
        [Interceptor]
        internal override async Task<List<Item>> GetBreadcrumbsToUpdate(Item remoteFile, string accountId)
        {
            var itemsToUpdate = new List<Item>();
            // A null or empty path yields no ancestors.
            if (string.IsNullOrEmpty(remoteFile.Path))
            {
                return itemsToUpdate;
            }

            var client = this.GetClient();
            var parts = remoteFile.Path.Split(StringSplits, StringSplitOptions.RemoveEmptyEntries);
            // Turns the item's URL into a template. If the URL contains the item's Id, that Id
            // becomes {0}, so format(path, "f1") gives the same URL pointing at part f1.
            var path = remoteFile.url.ToString().Replace(remoteFile.Id, "{0}");

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];

                // these two are constant across all shares
                if (part == "root" || part == accountId)
                {
                    continue;
                }

                var parent = await client.EntityQueryProvider.ItemsService.GetAsync(part).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Captured before parent is overwritten below. It is "" when the part is not
                // stored, and it restores the local path of connector items.
                string cpath = parent != null ? ((ILocalItem)parent).LocalFilePath : "";

                // A part already stored is skipped, except for the final path part, which is
                // always fetched.
                if (parent != null && i != parts.Length - 1)
                {
                    continue;
                }

                var uri = client.Items.GetAlias(part);
                parent = await this.TryGetFolderForBreadcrumbsAsync(client, uri).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (parent == null)
                {
                    uri = new Uri(string.Format(path, part));
                    parent = await this.TryGetFolderForBreadcrumbsAsync(client, uri).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                // Returning an empty list means none of the breadcrumbs are written, rather than a
                // partial chain.
                if (parent?.Id == null)
                {
                    //// Fail the sync because we don't want to be in a broken state.
                    this.AppService.LoggingService.Error(string.Format("{0}Could not find breadcrumb. Path: {1}. Failed part: {2}", LogTag, remoteFile.Path, part));
                    return new List<Item>();
                }

                if (parent.Id.IsConnectorGroup() || parent.IsConnectorItem())
                {
                    // A connector parent is rebuilt from the path. For parts [root, acc, g, c] at
                    // i = 3: Parent is "g", Path is "/root/acc/g", and the local path is the one
                    // stored for "c".
                    parent.Parent = new Folder { Id = parts[i - 1] };

                    parent.Path = "/" + string.Join("/", parts.Take(i));
                    ((ILocalItem)parent).LocalFilePath = cpath;
                }

                itemsToUpdate.Add(parent);
            }

            return itemsToUpdate;
        }

        /// <summary>
        /// Any exception is logged and turned into null, so the caller can try its fallback URI.
        /// </summary>
        private async Task<Item> TryGetFolderForBreadcrumbsAsync(IMeldaRixDataClient client, Uri path)
        {
            try
            {
                return await client.Items.Get(path, false).Expand("Info,Favorite").ExecuteAsync(cancellationToken: default(System.Threading.CancellationToken)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            catch (Exception e)
            {
                this.AppService.LoggingService.Error(e, "");
            }

            return null;
        }

        /// <summary>
        /// Only folders with null or empty children are fetched. Their children then get the
        /// original folder object as Parent. Returns the fetched item, or the input unchanged.
        /// </summary>
        [Interceptor]
        internal override async Task<Item> EnsureRemoteChildrenLoadedAsync(Item remoteItem)
        {
            var folder = remoteItem as Folder;
            if (folder != null && folder.Children.IsNullOrEmpty())
            {
                var streamUri = folder.GetObjectUri(true);
                Constraint.NotNull(() => streamUri);
                remoteItem = await FolderFetcher.Create(this.AppService, streamUri, false).FetchAsync(folder, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                foreach (var child in folder.Children)
                {
                    child.Parent = folder;
                }
            }

            return remoteItem;
        }

        /// <summary>
        /// A null messenger does nothing. Cancellations always go to general listeners, and
        /// download cancellations also go keyed by FileId.
        /// </summary>
        internal static void BroadcastTransferMessage(IMessageProxy messenger, TransferCancelledMessage msg)
        {
            if (messenger == null)
            {
                return;
            }

            messenger.Send(msg);

            if (msg.TransferType.IsDownload())
            {
                messenger.Send(msg, msg.FileId);
            }
        }

        /// <summary>
        /// Status messages go keyed by the item Id only for downloads that have an item. Uploads
        /// reach general listeners only.
        /// </summary>
        internal static void BroadcastTransferMessage(IMessageProxy messenger, TransferStatusMessage msg)
        {
            if (messenger == null)
            {
                return;
            }

            messenger.Send(msg);

            if (msg.TransferType.IsDownload() && msg.Item != null)
            {
                messenger.Send(msg, msg.Item.Id);
            }
        }

        /// <summary>
        /// Equality and hash both use Id, so Except matches items by Id. A null item is never equal
        /// to anything, including another null.
        /// </summary>
        private class ItemComparer : IEqualityComparer<Item>
        {
            public bool Equals(Item x, Item y)
            {
                if (x == null || y == null)
                {
                    return false;
                }

                return x.Id == y.Id;
            }

            public int GetHashCode(Item obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
