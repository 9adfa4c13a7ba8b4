/*
 * Reconciles one synced item's local record with its remote counterpart and reports the outcome as
 * combined SyncAction flags. ProcessItemAsync starts a pass with a fresh group id.
 * InnerProcessItemAsync fills in a missing side: the local record comes from the entity store by
 * StreamID, and the remote one comes from TryResolveMoveAsync. It then chooses between delete,
 * metadata update, move, a recursive child pass, and queueing a download. ProcessChildrenAsync
 * pairs a folder's children by Id and calls back into InnerProcessItemAsync for each matched or
 * local-only child, so a folder tree is walked recursively. Remote-only children are handed to the
 * sync service without being awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NullGuardEx;
using PCLStorage;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;

namespace MeldaRix.Client.Sync
{
    /// <summary>
    /// Holds no state of its own beyond the two injected services, so the same instance can process
    /// any user's items because the client is looked up per call.
    /// </summary>
    public class ItemProcessor
    {
        /// <summary>
        /// Supplies logging, local file storage and the item merge service used when a folder's
        /// local path is assigned.
        /// </summary>
        private IAppService AppService { get;  set; }
        /// <summary>
        /// Supplies the per-user data client, item removal, breadcrumb lookup, remote child loading
        /// and the download queue.
        /// </summary>
        private BaseSyncService Sync { get; set; }

        public ItemProcessor(IAppService appService, BaseSyncService sync)
        {
            AppService = appService;
            this.Sync = sync;
        }
        
        /// <summary>
        /// Merges two action sets with bitwise OR, returning the other side unchanged when either
        /// is None. For example, UpdateMetaData combined with Move yields UpdateMetaData|Move, and
        /// None combined with Download yields Download.
        /// </summary>
        [Interceptor]
        private SyncAction AddFlag(SyncAction existing, SyncAction newValue)
        {
            if (existing == SyncAction.None) return newValue;
            if (newValue == SyncAction.None) return existing;
            return existing | newValue;
        }

        /// <summary>
        /// Entry point for one item. Because AreEqual compares Name, copying the remote Name and
        /// FileName onto the local item first means a name difference alone never produces
        /// UpdateMetaData from this entry.
        /// </summary>
        [Interceptor]
        public virtual async Task<SyncAction> ProcessItemAsync(Item localItem, Item remoteItem, ILocalUser user, TransferType transferQueueItemType)
        {
            // Temporary hack to prevent hash diffs made during local preview from having any effect.
            if (localItem != null && remoteItem != null)
            {
                localItem.Name = remoteItem.Name;
                localItem.FileName = remoteItem.FileName;
            }

            // The top-level local item and a new GUID become the group for every download queued
            // anywhere in this pass, including downloads from recursive child calls.
            return await InnerProcessItemAsync(localItem, remoteItem, user, transferQueueItemType, localItem, Guid.NewGuid().ToString()).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Returns InvalidState when neither side can be found, None when the item is skipped,
        /// Delete when it is removed, and otherwise an OR of UpdateMetaData, Move, CheckChildren
        /// and Download.
        /// </summary>
        [Interceptor]
        public virtual async Task<SyncAction> InnerProcessItemAsync(Item localItem, Item remoteItem, ILocalUser user, TransferType transferQueueItemType, Item groupItem, string groupId)
        {
            var client = Sync.GetClient(user);

            if (localItem == null && remoteItem == null)
            {
                AppService.LoggingService.Error("[Sync] Process: localItem and remoteItem are null");
                return SyncAction.InvalidState;
            }

            // A missing local record is looked up in the store by the remote item's StreamID. If
            // nothing is stored, the item cannot be reconciled.
            if (localItem == null)
            {
                localItem = await client.EntityQueryProvider.ItemsService.GetAsync(remoteItem.StreamID).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (localItem == null)
                {
                    AppService.LoggingService.Error("[Sync] Process: localItem is null");
                    return SyncAction.InvalidState;
                }
            }

            // A missing remote item is resolved through TryResolveMoveAsync. A (null, null) result
            // or a null replacement record ends processing with None. A (local, null) result falls
            // through to the delete branch below.
            if (remoteItem == null)
            {
                var inferred = await TryResolveMoveAsync(localItem, client).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                localItem = inferred.Item1;
                remoteItem = inferred.Item2;
                if (localItem == null) return SyncAction.None;
            }

            Constraint.NotNull(() => localItem);

            // Overwriting the remote Path and Parent.Id with the local ones makes needsMove false
            // for connector items, so they are never moved here.
            if (remoteItem?.url != null && remoteItem.url.IsConnectorItem())
            {
                // This is a connector item, so we want to keep a link to the original
                // online item, but maintain the local structure, otherwise things get
                // confusing.
                remoteItem.Path = localItem.Path;
                remoteItem.Parent.Id = localItem.Parent.Id;
            }

            // A parent with no item info counts as downloadable, so only an explicit CanDownload
            // of false on the parent triggers removal.
            var itemParentInfo = remoteItem?.Parent?.GetItemInfo();
            bool isItemParentDownloadable = itemParentInfo?.CanDownload ?? true;
            if (remoteItem == null || !isItemParentDownloadable || await IsMovedToUnsyncedFolderAsync(client, localItem, remoteItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
            {
                AppService.LoggingService.Debug("[Sync] ProcessItemAsync->Delete");
                // The local item is removed through the sync service. When the remote object is
                // itself an ILocalItem, it receives the local data so callers holding it see the
                // removed state.
                await Sync.RemoveAsync((ILocalItem) localItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                (remoteItem as ILocalItem)?.SetLocalData((ILocalItem) localItem);
                return SyncAction.Delete;
            }

            // Items at the favorites path are left untouched, compared case-insensitively, before
            // any equality check or child loading.
            if (String.Equals(remoteItem.Path, "/favorites", StringComparison.OrdinalIgnoreCase))
            {
                return SyncAction.None;
            }

            var result = SyncAction.None;
            // AreEqual also compares Path, so whenever needsMove is true, areEqual is false and a
            // Move is always accompanied by UpdateMetaData.
            var areEqual = AreEqual(localItem, remoteItem);
            var needsMove = localItem.Path != remoteItem.Path;
            
            // Some local folders make not have their children loaded because they were deleted
            // from the server
            if (localItem is LocalFolder && ((Folder) (LocalFolder) localItem).Children == null)
            {
                ((Folder) (LocalFolder) localItem).Children = (await client.EntityQueryProvider.ItemsService.GetChildrenAsync(localItem.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext)).Feed;
            }

            // Always process children, since they might change later and need to get updated
            // and because their EditDates may magically be different when the parent's are equal
            if (!areEqual)
            {
                AppService.LoggingService.Debug("[Sync] ProcessItemAsync->UpdateMetadata");

                // The merged entity is written back under the store key used for its kind.
                var item = await client.EntityQueryProvider.ItemsService.MergeResults(localItem, remoteItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                var updatedItemEntity = item;

                if (localItem is Folder)
                {
                    // Folder records are keyed by Id, while file records are keyed by StreamID, as
                    // in the cache reset further down.
                    await client.EntityQueryProvider.ItemsService.UpdateAsync(updatedItemEntity.Id, updatedItemEntity).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                else
                {
                    await client.EntityQueryProvider.ItemsService.UpdateAsync(updatedItemEntity.StreamID, updatedItemEntity).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                result = AddFlag(result, SyncAction.UpdateMetaData);
            }

            if (needsMove)
            {
                AppService.LoggingService.Debug("[Sync] ProcessItemAsync->Move");

                // Breadcrumb records for the remote item under the user's account are inserted or
                // updated one by one, in the order the sync service returns them.
                var breadcrumbsToUpdate = await Sync.GetBreadcrumbsToUpdate(remoteItem, user.Account.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                foreach (var breadcrumb in breadcrumbsToUpdate)
                {
                    await client.EntityQueryProvider.ItemsService.InsertOrUpdate(breadcrumb.Id, breadcrumb).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                result = AddFlag(result, SyncAction.Move);
            }

            if (localItem is LocalFolder)
            {
                // Process children
                var localFolder = (LocalFolder)localItem;

                // The remote item is expected to be a LocalFolder as well here. The child pass
                // returns CheckChildren or None, and that result is OR-ed into this item's flags.
                SyncAction allResults = await ProcessChildrenAsync((LocalFolder) localItem, (LocalFolder) remoteItem, user, client, transferQueueItemType, groupItem, groupId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                result = AddFlag(result, allResults);
                // When the remote folder has no local path yet, one is computed for the user. The
                // merged record is then stored by Id so the folder keeps that path.
                if (String.IsNullOrEmpty(((ILocalItem) remoteItem).LocalFilePath))
                {
                    localFolder.LocalFilePath = await AppService.LocalStorageService.GetPathForFolderAsync(localFolder, (User) user).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    // This will persist the Id if we created on the local item recently
                    var updatedLocalItem = await AppService.ItemService.MergeResults(localItem, remoteItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    var updatedItemEntity = updatedLocalItem;
                    await client.EntityQueryProvider.ItemsService.UpdateAsync(updatedItemEntity.Id, updatedItemEntity).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
            }
            else if (localItem is LocalFile)
            {
                // process Download
                var localFile = (LocalFile) localItem;
                // From here on, the remote item is expected to be a LocalFile.
                var remoteFile = (LocalFile) remoteItem;

                // When the remote file carries info, a CanDownload that is null or false both
                // block it. Unlike the parent check above, a missing value here means not
                // downloadable.
                if (remoteFile.Info != null && !remoteFile.Info.CanDownload.GetValueOrDefault(false))
                {
                    await Sync.RemoveAsync((ILocalItem) localItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    remoteFile.SetLocalData((ILocalItem) localItem);

                    return SyncAction.Delete;
                }

                // If the localFile has a local cache, make sure it exists and if not, delete the cache
                if (!String.IsNullOrWhiteSpace(localFile.LocalFilePath))
                {
                    // A recorded cache path whose file no longer exists is cleared and saved. This
                    // makes the download condition below true, so the file is fetched again.
                    var localCacheExists = await AppService.LocalStorageService.PathExistsAsync(localFile.LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (!localCacheExists)
                    {
                        localFile.LocalFilePath = null; 
                        await client.EntityQueryProvider.ItemsService.UpdateAsync(localFile.StreamID, localFile).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                }

                // A download is queued when the content hash differs, when the remote Id differs
                // (the file was replaced), or when no local cache exists. For example, matching
                // hash and Id with a cleared cache path still gives Download.
                if (localFile.Hash != remoteFile.Hash
                    || localFile.Id != remoteItem.Id
                    || String.IsNullOrWhiteSpace(localFile.LocalFilePath))
                {
                    AppService.LoggingService.Debug("[Sync] ProcessItemAsync->Download");
                    var job = SyncQueueItem.CreateDownload(localFile, remoteFile, user, groupItem, groupId, transferQueueItemType);

                    // The job is only queued here, and the transfer itself happens outside this
                    // method.
                    Sync.AddDownload(job);

                    result = AddFlag(result, SyncAction.Download);
                }
            }

            return result;
        }

        /// <summary>
        /// Decides whether a folder's subtree needs reprocessing, reprocesses it, and then records
        /// the remote ProgenyEditDate. It reports only CheckChildren or None, because the flags
        /// from the recursive child calls are discarded.
        /// </summary>
        [Interceptor]
        private async Task<SyncAction> ProcessChildrenAsync(LocalFolder localItem, LocalFolder remoteItem, ILocalUser user, IMeldaRixDataClient client, TransferType transferQueueItemType, Item groupItem, string groupId)
        {
            // Check if children are different
            bool isChildChanged = !EditDatesAreEqual(localItem, remoteItem);

            // Even when the edit dates match, locally stored children still awaiting sync force a
            // full child pass.
            if (!isChildChanged)
            {
                var localUnsyncedChildren =
                    await client.EntityQueryProvider.ItemsService.HasUnsyncedChildren(localItem.Id)
                        .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                isChildChanged = localUnsyncedChildren;
            }

            if (isChildChanged)
            {
                // Resetting and saving the local ProgenyEditDate first means the folder keeps
                // comparing as changed until the final update stores the remote date. A pass that
                // stops partway is therefore retried.
                localItem.ProgenyEditDate = DateTime.MinValue;
                await client.EntityQueryProvider.ItemsService.UpdateAsync(localItem.Id, localItem)
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Always reload everything, since our rather piecemeal approach to updating our local version of the
                // remote tree sometimes works, but mostly doesn't
                remoteItem =
                    (LocalFolder) await Sync.EnsureRemoteChildrenLoadedAsync(remoteItem)
                        .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Local children are indexed by Id. With duplicate Ids, the later child replaces
                // the earlier one.
                Dictionary<string, Item> localChildrenMap = new Dictionary<string, Item>();
                foreach (var child in localItem.Children)
                {
                    localChildrenMap[child.Id] = child;
                }

                // Only remote children that are ILocalItem are considered. Any others are neither
                // synced nor matched.
                List<ILocalItem> localItems = ((Folder) remoteItem).Children.OfType<ILocalItem>().ToList();

                foreach (var child in localItems)
                {
                    Item localChild;
                    localChildrenMap.TryGetValue(((Item) child).Id, out localChild);

                    // A remote child with no local counterpart is started as a new inherited sync
                    // and not awaited, so its outcome does not affect this pass.
                    if (localChild == null)
                    {
                        Sync.SyncItemAsync(user, child, SyncReason.Inherited, groupItem, groupId).Forget();
                        continue;
                    }

                    // Matched children are removed from the map, so whatever remains afterwards
                    // exists only locally.
                    localChildrenMap.Remove(((Item) child).Id);
                    await InnerProcessItemAsync(localChild, (Item) child, user, transferQueueItemType, groupItem, groupId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                foreach (var localChild in localChildrenMap.Values)
                {
                    // Local-only children are processed with no remote side. This routes them
                    // through TryResolveMoveAsync and usually ends in their deletion.
                    await InnerProcessItemAsync(localChild, null, user, transferQueueItemType, groupItem, groupId).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                // Perform the normal meta data updated as in ProcessItem
                var item = await client.EntityQueryProvider.ItemsService.MergeResults(localItem, remoteItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                // Storing the remote date makes EditDatesAreEqual true on the next pass, unless
                // something changes remotely again.
                item.ProgenyEditDate = remoteItem.ProgenyEditDate;

                await client.EntityQueryProvider.ItemsService.UpdateAsync(item.Id, item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            return isChildChanged ? SyncAction.CheckChildren : SyncAction.None;
        }

        /// <summary>
        /// Returns the (local, remote) pair the caller should continue with. A null local means
        /// skip, a null remote means delete, and a different local item means the file was replaced
        /// on the server.
        /// </summary>
        [Interceptor]
        private async Task<Tuple<Item, Item>> TryResolveMoveAsync(Item localItem, IMeldaRixDataClient client)
        {
            // Check if this item actually just exists on remote under a
            // different path. Sometimes we get into states where we have local
            // and remote items that are weird. Only try if this is a cloud item.
            if (localItem?.url == null)
            {
                // Items without a url are not cloud items, and the caller turns this result into
                // None.
                return new Tuple<Item, Item>(null, null);
            }

            if (localItem.url.IsConnectorItem())
            {
                // We don't want to touch the normal remote items at the connector point
                // as were only interested in the local items.
                return new Tuple<Item, Item>(localItem, null);
            }

            var itemUri = localItem.GetObjectUri(false);

            // The item is fetched once by its local object URI, then again by the returned item's
            // own URI with Parent expanded. Parent is needed by the unsynced-folder check and by
            // the caller.
            var request = client.Items.Get(itemUri, false);
            Item remoteItem;
            try
            {
                remoteItem = await request.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                request = client.Items.Get(remoteItem.GetObjectUri(), false).Expand("Parent");
                remoteItem = await request.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            catch (ODataException)
            {
                // I guess the remote item just disappeared or was deleted
                return new Tuple<Item, Item>(localItem, null);
            }
            
            // if move to unsynced folder, make it deleted locally    
            if (remoteItem != null && await IsMovedToUnsyncedFolderAsync(client, localItem, remoteItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
            {
                return new Tuple<Item, Item>(localItem, null);
            }

            // A file whose object URI now resolves to a different Id has been replaced. Its cache
            // file and stored record are deleted, and its path is cleared.
            if (localItem is LocalFile && remoteItem.Id != localItem.Id)
            {
                // This item has been replaced, so we will delete the
                // local cache and unlink it.
                await AppService.LocalStorageService.DeleteFileAsync(((ILocalItem) localItem).LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                await client.EntityQueryProvider.ItemsService.DeleteAsync(localItem.StreamID).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                ((ILocalItem) localItem).LocalFilePath = null;

                // get the local record of the replacing item
                var replacingLocalItem = await client.EntityQueryProvider.ItemsService.GetAsync(remoteItem.StreamID).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return new Tuple<Item, Item>(replacingLocalItem as LocalFile, remoteItem);
            }

            // The remote item was found at the item's URI, and normal processing continues with
            // it.
            return new Tuple<Item, Item>(localItem, remoteItem);
        }

        /// <summary>
        /// Applies only to items synced by inheritance. It returns true when the remote parent has
        /// no stored record, or when that record's SyncReason is None. Items with any other sync
        /// reason return false.
        /// </summary>
        private async Task<bool> IsMovedToUnsyncedFolderAsync(IMeldaRixDataClient client, [CheckNull] Item localItem, [CheckNull] Item remoteItem)
        {
            if (((ILocalItem) localItem).SyncReason == SyncReason.Inherited)
            {
                var remoteParent = await client.EntityQueryProvider.ItemsService.GetAsync(remoteItem.Parent.Id)
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext) as ILocalItem;
                return remoteParent == null || remoteParent.SyncReason == SyncReason.None;
            }

            return false;
        }

        /// <summary>
        /// A null description is treated as empty, so null and "" compare equal. Any difference in
        /// description, name or path makes the items unequal before the dates are checked.
        /// </summary>
        private bool AreEqual(Item local, Item remote)
        {
            var localDescription = local.Description ?? "";
            var remoteDescription = remote.Description ?? "";

            if (localDescription != remoteDescription ||
                local.Name != remote.Name ||
                local.Path != remote.Path)
            {
                // At the very least, these things could change, so change the item
                return false;
            }

            return EditDatesAreEqual(local, remote);
        }

        /// <summary>
        /// Missing ProgenyEditDate values become DateTime.MinValue, so two missing dates compare
        /// equal.
        /// </summary>
        private bool EditDatesAreEqual(Item local, Item remote)
        {
            // On iOS, the edit date can have below-second precision, which is ignored here
            DateTime localEditDate = (local.ProgenyEditDate ?? DateTime.MinValue);
            // Subtracting the tick remainder modulo TicksPerSecond (10,000,000) truncates to the
            // whole second. For example, 12:00:00.7 and 12:00:00.2 both become 12:00:00 and
            // compare equal.
            localEditDate = localEditDate.AddTicks(-localEditDate.Ticks % TimeSpan.TicksPerSecond);
            DateTime remoteEditDate = (remote.ProgenyEditDate ?? DateTime.MinValue);
            remoteEditDate = remoteEditDate.AddTicks(-remoteEditDate.Ticks % TimeSpan.TicksPerSecond);
            Uri streamUri = local.GetObjectUri();
            // The local item must yield an object URI. Connector items never compare equal, so
            // they are always reprocessed.
            Constraint.NotNull(() => streamUri);
            // If something other than a real Meldarix sits at this path, ignore the date check
            return localEditDate == remoteEditDate && !streamUri.IsConnectorItem();
        }
    }
}
