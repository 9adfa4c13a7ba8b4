using NullGuardEx;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Sync
{
    public class SyncActions : ISyncActions
    {
        private static readonly Type FileType = typeof (File);
        private static readonly Type FolderType = typeof (Folder);
        private static readonly Type SymLinkType = typeof (SymbolicLink);
        
        private readonly BaseSyncService syncService;
        private readonly IFolderActions folderActions;
        private readonly IAppService appService;

        public SyncActions(IAppService appService, IActionService actionService, BaseSyncService syncService)
        {
            this.appService = appService;
            this.folderActions = actionService.FolderActions;
            this.syncService = syncService;
        }

        #region ISyncActions Methods

        public ActionCheck IsSyncSupportedForSelection(Folder parent, IEnumerable<Item> items)
        {
            if (parent == null || items == null)
            {
                return Reason.Missing | Reason.Parameters;
            }

            if(parent.Info != null)
            {
                // A missing CanDownload value is treated as allowed. Only an explicit false denies
                // the whole selection.
                if (!parent.Info.CanDownload.GetValueOrDefault(true))
                {
                    return Reason.NoPermission;
                }
            }

            // Stops at the first null item, wrong type or failed file info check, and returns that
            // reason. An empty list passes with Ok.
            foreach (Item item in items)
            {
                if (item == null)
                {
                    return Reason.Missing | Reason.Parameters;
                }

                if (!CanSyncType(item.GetType(), parent))
                {
                    return Reason.DenyType;
                }

                var file = item as File;
                if (file != null)
                {
                    ActionCheck infoCheck = folderActions.CheckInfoForDownload(file);
                    if (!infoCheck)
                    {
                        return infoCheck;
                    }
                }
            }

            return Reason.Allowed;
        }

        /// <summary>
        /// Determines if the items can be moved to local storage
        /// </summary>
        /// <param name="items">Items to move to local storage</param>
        /// <returns>True if sync is supported, false if it is not</returns>
        public ActionCheck CanSyncItems(ILocalUser user, Folder parent, IEnumerable<Item> items)
        {
            if (user == null || parent == null || items == null)
            {
                return Reason.Missing | Reason.Parameters;
            }
            
            //a null item was included or items list was completely empty
            var sourceItems = items.ToList();
            if (sourceItems.Count == 0)
            {
                return Reason.Missing | Reason.Parameters;
            }

            // A null setting counts as disabled, because only an explicit true passes.
            if (user.EnableOfflineCache != true)
            {
                return Reason.NoPermission;
            }

            // This runs before the destination and type checks, so a selection containing any
            // filebox item is always denied with DenyItem, whatever else it contains.
            if (sourceItems.Any(i => i.IsFileBox())) //filebox items cannot be synced at all
            {
                return Reason.DenyItem;
            }

            //destination is already in local storage and so no need to offer "download" since it is already there.
            var parentItem = parent as ILocalItem;
            if (parentItem != null && parentItem.SyncReason != SyncReason.None)
            {
                return Reason.DenyLocal;
            }

            //check generic download permissions (ex: sufficient disk space) for parent folder (destination) and all of the sub items that will be copied over
            ActionCheck destinationCanDownload = folderActions.CanDownload(parent, sourceItems);
            // Folder-download failures are returned as they are, so the caller sees their specific
            // reason. Only after that is every item's type checked, and a single unsupported type
            // turns the Ok result into a denial.
            ActionCheck localStoragePermission = !destinationCanDownload.IsAllowed ? destinationCanDownload : (destinationCanDownload & sourceItems.All(x => CanSyncType(x.GetType(), parent)));
            // Items must be local items that have no local data yet. A plain Item that is not an
            // ILocalItem fails this check, so only cacheable, not-yet-downloaded items pass.
            return !localStoragePermission.IsAllowed ? localStoragePermission : localStoragePermission & sourceItems.All(x => x is ILocalItem && !((ILocalItem)x).HasLocalData);
        }

        /// <summary>
        /// Returns whether an item of this runtime type may be taken offline under the given
        /// parent. Throws when parent is null.
        /// </summary>
        private bool CanSyncType(Type type, [CheckNull] Folder parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent", "[NullGuardEx] parent is null.");
            }
            // Symbolic links are tested first, so a link type that also derives from File or
            // Folder is still rejected.
            if (SymLinkType.GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()))
            {
                return false;
            }
            // Folders are allowed only when the parent supports folder sync. Files are allowed
            // under any parent, and any other Item type is rejected.
            if (FolderType.GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()))
            {
                return parent.SupportsFolderSync();
            }
            if (FileType.GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Determines if the item can remove the files in local storage
        /// </summary>
        /// <param name="item">The item that will have its local storage removed</param>
        /// <returns>True if unsync is supported, false if it is not</returns>
        public ActionCheck CanUnsyncItems(IEnumerable<Item> items)
        {
            if (items == null)
            {
                return Reason.Missing | Reason.Parameters;
            }

            //a null item was included or items list was completely empty
            var unsyncItems = items.ToList();
            if (unsyncItems.Count == 0)
            {
                return Reason.Missing | Reason.Parameters;
            }

            //every item must be local in order to unsync folder
            return unsyncItems.All(x => x is ILocalItem && ((ILocalItem)x).HasLocalData && !(((ILocalItem)x).SyncReason == SyncReason.Inherited));
        }

        #endregion

        #region ISyncService Methods

        /// <summary>
        /// Uploads the file or folder to the provided destination
        /// </summary>
        /// <param name="destination">Where the file will be uploaded</param>
        /// <param name="filenames">Full path to file to upload</param>
        /// <param name="group">Attach all of the uploads into a folder of this name (this folder will be created if it does not already exist)</param>
        public async Task UploadFolderAsync(Folder destination, IEnumerable<string> filenames, Folder group = null)
        {
            var pclStorageItems = new List<object>();
            // Each path is tried as a file first and then as a folder. Paths that resolve to
            // neither are dropped without an error.
            foreach (var filename in filenames)
            {
                var file = await FileSystem.Current.GetFileFromPathAsync(filename).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (file != null)
                {
                    pclStorageItems.Add(file);
                    continue;
                }

                var folder = await FileSystem.Current.GetFolderFromPathAsync(filename).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (folder != null)
                {
                    pclStorageItems.Add(folder);
                }
            }

            await UploadFolderAsync(destination, pclStorageItems, group).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// When the destination allows no upload, nothing happens and no result is reported.
        /// </summary>
        internal async Task UploadFolderAsync(Folder destination, List<object> pclStorageItems, Folder group = null)
        {
            if (folderActions.CanUpload(destination))
            {
                var localUser = appService.CurrentUser as ILocalUser;
                // Files at this level are queued before any subfolder is processed.
                await AddItemsToQueue(localUser, destination, pclStorageItems.OfType<IFile>(), group).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Folders whose names may not be created in the destination are skipped together
                // with their whole subtree. The query is lazy, so CanCreateFolder is evaluated
                // while the loop runs.
                var folders = pclStorageItems.OfType<IFolder>().Where(path => (bool)folderActions.CanCreateFolder(destination, path.Name));

                foreach (var folder in folders)
                {
                    Folder newFolder;

                    var childItem = await folderActions.FindChildAsync(destination, folder.Name).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    // An existing child folder of the same name is reused, so uploading again
                    // merges into it instead of creating a duplicate.
                    if (childItem.Result is Folder)
                    {
                        newFolder = (Folder)childItem.Result;
                    }
                    else
                    {
                        ActionResult<Folder> createFolderResult = await folderActions.CreateFolderAsync(destination, folder.Name).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                        newFolder = createFolderResult.Result;

                        // If creation fails, that folder's contents are not uploaded and the loop
                        // moves on to the next folder.
                        if (newFolder == null)
                        {
                            continue;
                        }

                        if (appService.MessageProxy != null)
                        { 
                            appService.MessageProxy.Send(new CreateFolderCompleteMessage(destination, newFolder));
                        }
                    }

                    var innerFolders = await this.GetValidChildren(folder).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    // The group is fixed at the first level. Without a caller group, the top-level
                    // folder becomes the group for everything beneath it. For example, uploading
                    // A/B/c.txt gives c.txt the group A, not B.
                    await UploadFolderAsync(newFolder, innerFolders, group ?? newFolder).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
            }
        }

        /// <summary>
        /// Uploads a file that already exists on the disk.
        /// 
        /// WARNING: This API should be used rarely by calling code since it bypasses the normal file copying and validation/locking that is 
        /// involved in other APIs that write files.  It is only designed for use after downloading completes to avoid a slow re-write of the file.
        /// 
        /// e.g. iOS is able to "bind" an existing file and avoid a slow copy, adding an entry to the database if the download was not fired by
        /// syncing code but instead by opening a local file.
        /// 
        /// Note: The file must already be in the correct place and file name.
        /// </summary>
        /// <param name="file">Information about the file (from MeldaRix not File System and so it's own file name (e.g. "test.bmp") can be different than the actual saved name (e.g. "test_(1).bmp"))</param>
        /// <param name="destination">Destination server folder</param>
        /// <returns></returns>
        public async Task UploadFileAsync(File file, string filePath, Folder destination)
        {
            ILocalUser localUser = appService.CurrentUser as ILocalUser;
            // FileName and Name both come from the server-side file name, while LocalFilePath
            // keeps the real on-disk path. The two names may differ.
            var syncQueueItem = new LocalFile { FileName = file.FileName, Name = file.FileName, FileSizeBytes = file.FileSizeBytes, LocalFilePath = filePath };
            var item = SyncQueueItem.CreateUpload(localUser, syncQueueItem, destination, true, false, true);
            await syncService.AddUploadAsync(item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }
        #endregion

        /// <summary>
        /// Builds every queue item before adding any of them, so the group fields are already set
        /// when the sync service receives them.
        /// </summary>
        private async Task AddItemsToQueue(ILocalUser localUser, Folder destination, IEnumerable<IFile> files, Folder group)
        {
            var syncItems = new List<UploadSyncQueueItem>();
            foreach (var file in files)
            {
                // Reads the size from the file info service rather than from the PCLStorage file.
                var info = await this.appService.FileInfo.GetFileInfoAsync(file.Path).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var syncQueueItem = new LocalFile { FileName = file.Name, Name = file.Name, FileSizeBytes = info.Length, LocalFilePath = file.Path };
                syncItems.Add(SyncQueueItem.CreateUpload(localUser, syncQueueItem, destination, true, false, true));
            }

            if (group != null)
            {
                foreach (var syncQueueItem in syncItems)
                {
                    syncQueueItem.GroupId = group.Id;
                    syncQueueItem.GroupItem = group;
                }
            }

            // The uploads are added at the same time, so their order in the queue is not
            // guaranteed to match the file order.
            await Task.WhenAll(syncItems.Select(syncService.AddUploadAsync)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Process all items in a selected folder to determine what will be uploaded along with the folder
        /// </summary>
        /// <remarks>This is shared code so assuming not all platforms will list special folders; it must be resilient against
        /// PCLStorage returning a null path and/or a name containing null and then passing this to e.g. Uri.EscapeDataString etc. which will blow up</remarks>
        protected virtual async Task<List<object>> GetValidChildren(IFolder folder)
        {
            var files = await folder.GetFilesAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // The comparison ignores case, so any folder whose name contains $RECYCLE.BIN is
            // skipped without a hidden-attribute lookup.
            var folders =
                (await folder.GetFoldersAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext)).Where(
                    i => i != null && i.Name != null && i.Path != null && !i.Name.ToUpper().Contains("$RECYCLE.BIN"));

            //filter out hidden files and folders
            var visibleItems = new List<object>();
            IFileInfoService fileInfo = this.appService.FileInfo;
            foreach (var file in files)
            {
                // Only items explicitly reported as not hidden are kept. Every visible item costs
                // one asynchronous info lookup, done one after another.
                if ((await fileInfo.GetFileInfoAsync(file.Path).ConfigureAwait(AppConfig.ContinueOnCapturedContext)).IsHidden == false)
                {
                    visibleItems.Add(file);
                }
            }
            
            // Folders come after files in the result, matching the order in which the caller
            // queues files and then recurses into folders.
            foreach (var childFolder in folders)
            {
                if ((await fileInfo.GetFileInfoAsync(childFolder.Path).ConfigureAwait(AppConfig.ContinueOnCapturedContext)).IsHidden == false)
                {
                    visibleItems.Add(childFolder);
                }
            }
            return visibleItems;
        }
    }
}
