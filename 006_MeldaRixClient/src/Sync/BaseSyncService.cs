/*
 * Declares the abstract contract a sync engine must fulfil: starting with an optional authority,
 * pausing and resuming, queueing item syncs, downloads, temporary downloads and uploads,
 * cancelling or removing queued work, reacting to credential and move-completion messages, and
 * suspending. Queue entries are passed as SyncQueueItem subclasses. The internal members give the
 * sync code a data client per user, the breadcrumb items to refresh for a remote file, and a
 * remote item whose children have been loaded.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;

using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;

using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Sync.Services;


namespace MeldaRix.Client.Sync
{
    public abstract class BaseSyncService
    {
        #region public methods

        public abstract Task StartAsync(string authority = null);

        /// <summary>
        /// Kept for existing callers; the attribute points them to the IsPaused property, which
        /// both reads and sets the paused state.
        /// </summary>
        [Obsolete("Use IsPaused instead")]
        public abstract void Pause();

        public abstract void Resume(bool fromSuspension = false);

        public abstract bool IsPaused { get; set; }

        public abstract Task SyncItemsAsync(ILocalUser user, IEnumerable<ILocalItem> items, SyncReason reason);

        /// <summary>
        /// Both grouping arguments default to null, and the download queue item falls back to its
        /// own remote file and id when they are left null.
        /// </summary>
        public abstract Task SyncItemAsync(ILocalUser user, ILocalItem item, SyncReason reason, Item groupItem = null, string groupId = null);

        public abstract void AddTempDownload(ILocalUser user, LocalFile file, string localPath, Item groupItem = null, string groupId = null);

        public abstract void AddDownload(DownloadSyncQueueItem download);

        public abstract Task AddUploadAsync(UploadSyncQueueItem uploadSyncQueueItem);

        public abstract Task AddItemAsync(SyncQueueItem item);

        public abstract Task RemoveAsync(ILocalItem item);

        public abstract Task RemoveAllAsync();

        public abstract Task TryAddFolderContentsToQueue(Folder remoteFolder);

        public abstract Task UpdateSpecialFolderChildren();

        public abstract Task Cancel(SyncQueueItem item);

        public abstract Task CancelAllDownloads(bool onlySyncDownloads = false);

        public abstract Task AbortActiveDownloadsAsync();

        public abstract bool IsDownloading(Item item);

        /// <summary>
        /// The return value tells whether a queued download exists for the item, and the out
        /// argument carries that download.
        /// </summary>
        public abstract bool TryGetDownload(Item item, out DownloadSyncQueueItem downloadQueueItem);

        public abstract void ProcessMessage(CredentialStatusMessage message);

        public abstract Task ProcessMessageAsync(MoveItemsCompleteMessage message);

        public abstract Task SuspendAsync();

        #endregion public methods

        #region internal methods

        internal abstract IMeldaRixDataClient GetClient(ILocalUser user = null);

        internal abstract Task<List<Item>> GetBreadcrumbsToUpdate(Item remoteFile, string accountId);

        internal abstract Task<Item> EnsureRemoteChildrenLoadedAsync(Item remoteItem);

        #endregion internal methods
    }
}
