/*
 * Maps synced items to files under the app's local storage folder, and opens, creates, renames and
 * deletes them, wrapping streams in an encryption layer when the user has a key. Most
 * LocalFile-based methods turn an item into a path through BuildPathAsync. That method either
 * reuses a stored LocalFilePath or builds a path from user id, provider, parent folder name and
 * hashed item id, with an optional part suffix or a temporary sandbox location. Relative paths
 * become IFile and IFolder handles through GetStorageFile and GetStorageFolder, which walk down
 * from the folder given by SettingsProvider and can create what is absent. A part path can later
 * be renamed to a final name with RenamePartFileAsync, which stores the resulting path on the
 * item. Streams pass through TryWrapStreamForUser, which picks a readable or writable encryption
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Converters;
using MeldaRix.Api.Client.Core;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Extensions;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Extensions;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using PCLStorage;
using File = MeldaRix.Api.Client.Models.File;

namespace MeldaRix.Client.Services
{
    /// <summary>
    /// Platform subclasses supply GetAvailableStorage and may override CreateProtectedFileAsync,
    /// through which every new file created by this class passes.
    /// </summary>
    public abstract class MobileLocalStorageService : IMobileLocalStorageService
    {
        /// <summary>
        /// Suffix appended to a built name while the file is a part file; RenamePartFileAsync finds
        /// it by its last case-insensitive occurrence in the file name.
        /// </summary>
        public const string PartFileExtension = ".part";
        /// <summary>
        /// Folder directly under local storage that holds one subfolder per user id, used for
        /// sandboxed items and decrypted copies.
        /// </summary>
        private const string TempFolderName = "temp";

        protected MobileLocalStorageService(IAppService appService, IItemService itemService, ISettingsProvider settingsProvider)
        {
            AppService = appService;
            ItemService = itemService;
            SettingsProvider = settingsProvider;
        }

        public abstract long GetAvailableStorage();

        public IAppService AppService { get; set; }
        public IItemService ItemService { get; set; }
        public ISettingsProvider SettingsProvider { get; set; }

        public async Task<bool> FileExistsAsync(File file, User user = null)
        {
            try
            {
                // A File that is not a LocalFile gives null here; BuildPathAsync then throws
                // ArgumentNullException, which the catch below turns into false.
                var localFile = file as LocalFile;
                user = GetUser(user);
                // The regular location is checked first, with no part suffix and no sandbox; if
                // the item has a stored path, BuildPathAsync may return that instead of building
                // one.
                var localFilePath = await BuildPathAsync(localFile, user, false, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (await PathExistsAsync(localFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                    return true;

                //maybe it's a sandboxed item so lets check that path too...
                if (!string.IsNullOrEmpty(localFile?.TemporaryLocalFilePath))
                    return
                        await PathExistsAsync(localFile.TemporaryLocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                return
                    false;
            }
            catch (Exception)
            {
                // Any failure while resolving or looking up either path is reported as not
                // existing rather than thrown.
                return false;
            }
        }

        /// <summary>
        /// Resolves the item's path and hands it to the string overload, which does the lookup and
        /// the encryption wrapping.
        /// </summary>
        public async Task<Stream> OpenFileStreamForReadAsync(LocalFile file, User user = null, bool usePartFile = false, bool useTemporarySandbox = false)
        {
            if (file == null)
                throw new ArgumentNullException("file", "Argument 'file' cannot be null");
            user = GetUser(user);
            if (user == null)
                throw new ArgumentNullException("user", "Argument 'user' cannot be null");

            var localFilePath = await BuildPathAsync(file, user: user, usePartFile: false, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var stream = await OpenFileStreamForReadAsync(localFilePath, user: user).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return stream;
        }

        public async Task<Stream> OpenFileStreamForReadAsync(string path, User user)
        {
            if (path == null)
                throw new ArgumentNullException("path", "Argument 'path' cannot be null");

            user = GetUser(user);
            if (user == null)
                throw new ArgumentNullException("user", "Argument 'user' cannot be null");

            // The lookup does not create anything, so a path that cannot be resolved throws
            // instead of producing an empty file.
            var file = await GetFileAsync(path).ConfigureAwait(MeldaRix.Client.Core.AppConfig.ContinueOnCapturedContext);
            var stream = await file.OpenStreamForReadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            // When the user has an encryption key and a crypto service is registered, the readable
            // encryption wrapper is returned; otherwise the raw file stream comes back.
            return TryWrapStreamForUser(user, stream, user.GetEncryptionKey());
        }

        public async Task<Stream> OpenOrCreateFileStreamForWriteAsync(LocalFile file, User user = null, bool usePartFile = false, bool useTemporarySandbox = false)
        {
            if (file == null)
                throw new ArgumentNullException("file", "Argument 'file' cannot be null");
            user = GetUser(user);

            var localFilePath = await BuildPathAsync(file, user, usePartFile: usePartFile, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var exists = false;
            // Only items that already carry a stored path are checked; items without one go
            // straight to the path built above.
            if (!string.IsNullOrEmpty(file.LocalFilePath))
            {
                try
                {
                    // The flag ends up true when the built path is not found, that is when the
                    // stored path points at nothing; a lookup error leaves it false.
                    exists = !await PathExistsAsync(localFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                catch (Exception ex)
                {
                    AppService.LoggingService.Error(ex, "Failed to find file");
                    exists = false;
                }
            }
            // The stored path is cleared before building again, so the new path is not simply that
            // stored value.
            if (exists)
            {
                file.LocalFilePath = null;
                localFilePath = await BuildPathAsync(file, user, usePartFile: usePartFile, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // With a key present, overrideExisting is true, so an existing file is replaced by an
            // empty one instead of being opened; without a key, an existing file is opened as it
            // is.
            var ek = user.GetEncryptionKey();
            Stream stream = await OpenOrCreateFileStreamForWriteAsync(localFilePath, ek != null).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Write streams get the writable encryption wrapper when both a key and a crypto
            // service are available.
            return TryWrapStreamForUser(user, stream, ek);
        }

        /// <summary>
        /// createIfNecessary is always true here; GetFileAsync(string) decides how rooted and
        /// relative paths are handled.
        /// </summary>
        public async Task<Stream> OpenOrCreateFileStreamForWriteAsync(string path, bool overrideExisting = false)
        {
            var file = await GetFileAsync(path, true, overrideExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var stream = await file.OpenStreamForWriteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return stream;
        }

        /// <summary>
        /// Never throws: failures in path building, lookup, rename or the item cast all end in
        /// false.
        /// </summary>
        public async Task<bool> RenamePartFileAsync(LocalFile file, User user = null, bool useTemporarySandbox = false)
        {
            try
            {
                var localFilePath = await BuildPathAsync(file, user, usePartFile: true, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var pfile = await GetFileAsync(localFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                string newName;

                // Example: a part file named "report.pdf.part" gives i = 10, a base name of
                // "report.pdf", ext ".pdf", and a new name of 32 hex digits plus ".pdf". A name
                // without ".part" gives i = -1, so Substring throws and the outer catch returns
                // false.
                var i = pfile.Name.LastIndexOf(PartFileExtension, StringComparison.OrdinalIgnoreCase);
                var ext = Path.GetExtension(pfile.Name.Substring(0, i));
                newName = Guid.NewGuid().ToString("N") + ext;

                try
                {
                    // ReplaceExisting overwrites any file that already has the generated name; a
                    // rename failure returns false before any item is updated.
                    await pfile.RenameAsync(newName, NameCollisionOption.ReplaceExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                catch (Exception)
                {
                    return false;
                }

                // The stored record is preferred; when ItemService returns null, the passed file
                // is updated on its own, and a stored record that is not a LocalFile throws into
                // the outer catch.
                var item = (LocalFile)(await ItemService.GetAsync(file.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext) ?? file);

                // Sandboxed renames record the new path as TemporaryLocalFilePath, which
                // FileExistsAsync checks as a fallback; other renames set LocalFilePath, which
                // BuildPathAsync can return directly later.
                if (useTemporarySandbox)
                {
                    file.TemporaryLocalFilePath = pfile.Path;
                    item.TemporaryLocalFilePath = pfile.Path;
                }
                else
                {
                    file.LocalFilePath = pfile.Path;
                    item.LocalFilePath = pfile.Path;
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Errors propagate here, and false only means nothing exists at the built path. When the
        /// item has local data and a stored LocalFilePath, BuildPathAsync returns that stored path,
        /// and the file at it is the one deleted.
        /// </summary>
        public async Task<bool> DeletePartFileAsync(LocalFile file, User user = null, bool useTemporarySandbox = false)
        {
            var localFilePath = await BuildPathAsync(file, user, usePartFile: true, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (await PathExistsAsync(localFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
            {
                var pfile = await GetFileAsync(localFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                await pfile.DeleteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false only when PathExistsAsync does not find the path; errors from the lookup
        /// or delete after that point propagate.
        /// </summary>
        public async Task<bool> DeleteFileAsync(string path)
        {
            if (!await PathExistsAsync(path).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                return false;

            var file = await GetFileAsync(path).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (file != null)
                await file.DeleteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            return true;
        }

        /// <summary>
        /// Without forceDelete, only a folder with no files and no subfolders is deleted. Any
        /// exception, including a path that cannot be resolved, gives false.
        /// </summary>
        public async Task<bool> DeleteFolderAsync(string path, bool forceDelete)
        {

            try
            {
                var folder = await FileSystem.Current.GetFolderFromPathAsync(path).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (folder == null)
                    return false;

                //  Don't even bother deleting the folder if there are files or folders in it.
                if (!forceDelete)
                {
                    ICollection<IFile> files = await folder.GetFilesAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    ICollection<IFolder> childFolders = await folder.GetFoldersAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    if (files.Count != 0 ||
                        childFolders.Count != 0)
                    {
                        //  There are files in there which we cannot or did not want to delete so it
                        //  would be pointless to attempt a delete which could fail.
                        return false;
                    }
                }

                // With forceDelete, the folder is deleted whatever it contains.
                await folder.DeleteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Errors from resolving or deleting propagate; true is returned only after the delete
        /// completes.
        /// </summary>
        public async Task<bool> DeleteFileAsync(LocalFile file, User user = null)
        {
            var path = await GetFileAsync(file, user).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            await path.DeleteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return true;
        }

        /// <summary>
        /// Any exception, such as a failed folder lookup on a relative path, is logged as an error
        /// and reported as false; a null result also counts as absent.
        /// </summary>
        public async Task<bool> PathExistsAsync(string path)
        {
            try
            {
                if (await GetFileAsync(path).ConfigureAwait(AppConfig.ContinueOnCapturedContext) is IFile file)
                    return true;
            }
            catch (Exception e)
            {
                AppService.LoggingService.Error(e, "Failed to find path.");
            }
            return false;
        }

        /// <summary>
        /// Permanently deletes the subtree named by the user's id under local storage; any
        /// exception, including a user with no such folder, gives false.
        /// </summary>
        public async Task<bool> DeleteUserStorage(User user)
        {
            try
            {
                var localItemStorage = await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var folder = await localItemStorage.GetFolderAsync(GetBasePathForUser(user)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                await folder.DeleteAsync(StorageDeleteOption.PermanentDelete).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// When ItemService has a local record, its LocalFilePath is handed straight to
        /// FileSystem.Current; otherwise the regular built path is resolved against local storage
        /// without creating anything.
        /// </summary>
        public async Task<IFile> GetFileAsync(LocalFile item, User user = null, bool useTemporarySandbox = false,
            bool createIfNecessary = false, bool overrideExisting = false)
        {
            var currentItem = await ItemService.GetLocalAsync(item.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (currentItem == null)
            {
                var localFilePath = await BuildPathAsync(item, user, false, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return await GetStorageFile(localFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            return await FileSystem.Current.GetFileFromPathAsync(currentItem.LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Every file this class creates passes through here, so a subclass override applies to all
        /// of them.
        /// </summary>
        public virtual async Task<IFile> CreateProtectedFileAsync(IFolder folder, string filename, CreationCollisionOption collisionOption)
        {
            return await folder.CreateFileAsync(filename, collisionOption).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Rooted paths are tried through FileSystem.Current first; if that throws, the same path
        /// falls through to GetStorageFile.
        /// </summary>
        public async Task<IFile> GetFileAsync(string path, bool createIfNecessary = false, bool overrideExisting = false)
        {
            if (Path.IsPathRooted(path))
            {
                try
                {
                    // Create-with-override goes to the parent folder and replaces any existing
                    // file, giving an empty one.
                    if (createIfNecessary && overrideExisting)
                    {
                        var folder = await FileSystem.Current.GetFolderFromPathAsync(Path.GetDirectoryName(path)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        return
                            await
                                CreateProtectedFileAsync(folder, Path.GetFileName(path), CreationCollisionOption.ReplaceExisting)
                                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                    // Otherwise a rooted path is only looked up, and its result is returned as it
                    // is.
                    return await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                catch (Exception)
                {
                }
            }
            // Relative paths, and rooted ones whose direct access threw, are resolved through the
            // local storage folder.
            return await GetStorageFile(path, createIfNecessary, overrideExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Copies an item's stored file into the current user's temp folder, reading through the
        /// user's readable encryption wrapper and writing the output unwrapped; a file of the same
        /// name there is replaced.
        /// </summary>
        public async Task<IFile> DecryptFileAsync(LocalFile file, string outputName = null)
        {
            var continueOnCapturedContext = AppConfig.ContinueOnCapturedContext;
            // The regular stored path wins, and the sandbox path is used only when LocalFilePath
            // is null.
            var localFilePath = file.LocalFilePath ?? file.TemporaryLocalFilePath;

            var user = AppService.CurrentUser;
            // GetFileName keeps only the last segment of outputName or FileName, so the copy
            // always lands directly in temp/<user id>.
            var localStorageFile = await CreateProtectedFileAsync(
                await GetTemporaryFolderForUserAsync(user).ConfigureAwait(continueOnCapturedContext),
                Path.GetFileName(outputName ?? file.FileName),
                CreationCollisionOption.ReplaceExisting).ConfigureAwait(continueOnCapturedContext);

            using (var sourceStream = await OpenFileStreamForReadAsync(localFilePath, user).ConfigureAwait(continueOnCapturedContext))
            using (var outputStream = await localStorageFile.OpenStreamForWriteAsync().ConfigureAwait(continueOnCapturedContext))
            {
                // Copies in 16 KB chunks until ReadAsync returns 0.
                var buffer = new byte[16384];
                int bytesRead;
                while ((bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(continueOnCapturedContext)) > 0)
                    await outputStream.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(continueOnCapturedContext);
            }
            return localStorageFile;
        }

        /// <summary>
        /// Resolves &lt;local storage&gt;/temp/&lt;user id&gt;, creating each level if it is
        /// absent.
        /// </summary>
        public async Task<IFolder> GetTemporaryFolderForUserAsync(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user", "Argument 'user' cannot be null");
            return
                await
                    (await (await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                        .CreateFolderAsync(TempFolderName, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                        .CreateFolderAsync(user.Id, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Deletes the whole temp folder, including every user's subfolder, then creates it again
        /// empty.
        /// </summary>
        public async Task CleanUpTemporaryFolderForUserAsync(User user)
        {
            var localItemStorage = await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (await localItemStorage.CheckExistsAsync(TempFolderName).ConfigureAwait(AppConfig.ContinueOnCapturedContext) == ExistenceCheckResult.FolderExists)
            {
                var folder = await localItemStorage.GetFolderAsync(TempFolderName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                await folder.DeleteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            await localItemStorage.CreateFolderAsync(TempFolderName, CreationCollisionOption.ReplaceExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Scans two levels below the user's folder, &lt;user
        /// id&gt;/&lt;provider&gt;/&lt;folder&gt;, and deletes only third-level folders that hold
        /// no files and no subfolders. Provider folders are kept even when empty, and the user must
        /// not be null because user.Id is read directly.
        /// </summary>
        [Interceptor]
        public async Task CleanupEmptyFoldersAsync(User user)
        {
            AppService.LoggingService.Info("Cleaning empty folders...");

            var deleteCount = 0;
            var localItemStorage = await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (await localItemStorage.CheckExistsAsync(user.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext) == ExistenceCheckResult.FolderExists)
            {
                var localFolder = await localItemStorage.GetFolderAsync(user.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var childFolders = await localFolder.GetFoldersAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                foreach (var childFolder in childFolders)
                {
                    var grandchildFolders = await childFolder.GetFoldersAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    foreach (var grandchildFolder in grandchildFolders)
                    {
                        if (await DeleteFolderAsync(grandchildFolder.Path, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                            deleteCount++;
                    }
                }
            }

            AppService.LoggingService.Info(deleteCount + " empty folder(s) deleted");
        }

        /// <summary>
        /// Resolves &lt;local storage&gt;/pendingUploads/&lt;user id&gt;, creating each level if it
        /// is absent.
        /// </summary>
        public async Task<IFolder> GetPendingUploadFolderForUserAsync(User user)
        {
            return await (await (await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                .CreateFolderAsync("pendingUploads", CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                .CreateFolderAsync(user.Id, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        public async Task<IFolder> GetOrCreateFolderAsync(LocalFile file, User user = null)
        {
            // This builds the regular (non-part, non-sandbox) path and resolves its containing
            // folder, creating it if needed.
            var localFilePath = await BuildPathAsync(file, user, false, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return await GetStorageFolder(localFilePath, true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// The last segment of path is treated as a file name, so only its directory part is
        /// resolved or created; for example, "u1/p/abc" yields the folder "u1/p".
        /// </summary>
        public Task<IFolder> GetOrCreateFolderAsync(string path)
        {
            return GetStorageFolder(path, true);
        }

        /// <summary>
        /// Every relative path built here starts with the user id, so each user's files sit under
        /// their own top-level folder; a null user throws.
        /// </summary>
        public string GetBasePathForUser(User user)
        {
            return user.Id;
        }

        /// <summary>
        /// Returns the stored LocalFilePath when it is set; otherwise returns an absolute path made
        /// of local storage, user id, provider and folder name. Folder types other than LocalFolder
        /// fail the cast.
        /// </summary>
        public async Task<string> GetPathForFolderAsync(Folder folder, User user)
        {
            if (folder == null)
                throw new ArgumentNullException("folder");
            user = GetUser(user);

            if (!string.IsNullOrEmpty(((LocalFolder)folder).LocalFilePath))
                return ((LocalFolder)folder).LocalFilePath;

            var provider = MeldaRixClient.GetProvider(folder.url);
            var basePath = GetBasePathForUser(user);
            // For a folder with no stored name, GetFolderNameForParentAsync may generate one and
            // insert it through ItemService, so this call can have a side effect.
            var folderName = await GetFolderNameForParentAsync(basePath, provider, folder).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return Path.Combine((await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext)).Path, basePath, provider, folderName);
        }

        /// <summary>
        /// usePartFile defaults to true here, but every caller passes it explicitly.
        /// </summary>
        private async Task<string> BuildPathAsync(LocalFile file, User user, bool usePartFile = true, bool useTemporarySandbox = false)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            if (file.url == null)
                throw new ArgumentNullException(string.Format("{0}.{1}", "file", "url"));

            user = GetUser(user);

            // For an item without local data, the stored record is looked up by StreamID, or by Id
            // when StreamID is null, and merged in. Its path is reused only if a file exists there
            // under local storage.
            if (!file.HasLocalData)
            {
                var item = await ItemService.GetAsync((file.StreamID ?? file.Id)).ConfigureAwait(AppConfig.ContinueOnCapturedContext) as LocalFile;
                if (item != null)
                {
                    file = await ItemService.MergeResults(item, file).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    if (!string.IsNullOrEmpty(file.LocalFilePath) &&
                        (await (await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext)).RecursiveCheckExistsAsync(file.LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext)) == ExistenceCheckResult.FileExists)
                    {
                        return file.LocalFilePath;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(file.LocalFilePath))
            {
                // An item with local data returns its stored path without checking the disk. Both
                // early returns ignore usePartFile and useTemporarySandbox.
                return file.LocalFilePath;
            }

            var parentId = file.Parent.Id;
            var provider = MeldaRixClient.GetProvider(file.url);
            // The file name on disk is LoggingConverter.GetHash of the item id, not the item's
            // FileName.
            var name = LoggingConverter.GetHash(file.Id);

            // The sandbox branch builds an absolute path under temp/<user id>/<provider>/<parent
            // folder>, and creates those folders and an empty file as side effects.
            if (useTemporarySandbox)
            {
                var temporaryFolder = await GetTemporaryFolderForUserAsync(user).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var basePath = temporaryFolder.Path;
                var providerFolder = await temporaryFolder.CreateFolderAsync(provider, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                // basePath is the temp folder's absolute path here, so a parent newly named by
                // GetFolderNameForParentAsync gets a stored path under temp.
                var parentFolderName = await GetFolderNameForParentAsync(basePath, provider, file.Parent).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var folder = await providerFolder.CreateFolderAsync(parentFolderName, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                var pendingUploadFilename = name + (usePartFile ? PartFileExtension : "");

                // OpenIfExists leaves the content of an existing file untouched.
                await CreateProtectedFileAsync(folder, pendingUploadFilename, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return Path.Combine(folder.Path, pendingUploadFilename);
            }
            else
            {
                // The regular branch builds the relative path <user
                // id>/<provider>/<folder>/<name>. For example, user "u1", provider "p" and parent
                // "abc" on a non-connector item with a part requested give u1/p/abc/<name>.part,
                // joined with the platform separator.
                var basePath = GetBasePathForUser(user);
                // Connector items use a generated or stored folder name, and other items use the
                // raw parent id.
                var folder = CoreUtils.IsConnectorItem(file.url) ? await GetFolderNameForParentAsync(basePath, provider, file.Parent).ConfigureAwait(AppConfig.ContinueOnCapturedContext) : parentId;
                var localFile = Path.Combine(basePath, provider, folder, name);
                if (usePartFile)
                    localFile += PartFileExtension;
                return localFile;
            }
        }

        private async Task<string> GetFolderNameForParentAsync(string basePath, string provider, Item parent)
        {
            Guid id;
            // Ids that parse as a GUID once their first three characters become "000", and the id
            // "box", are used as folder names directly. For example,
            // "fld45678-1234-1234-1234-123456789abc" becomes
            // "00045678-1234-1234-1234-123456789abc", which parses, so the id is returned
            // unchanged. An id shorter than three characters makes Substring throw.
            if (!(Guid.TryParse("000" + parent.Id.Substring(3), out id) || parent.Id == "box"))
            {
                var localParentFolder = await ItemService.GetLocalAsync(parent.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (localParentFolder == null || string.IsNullOrEmpty(localParentFolder.LocalFilePath))
                {
                    // With no stored folder, a new 32-hex-digit name is generated, stored on the
                    // parent as basePath/provider/name and inserted through ItemService, so a
                    // later lookup that finds this record takes the branch below.
                    var guid = Guid.NewGuid();
                    var folderName = guid.ToString("N");
                    ((ILocalItem)parent).LocalFilePath = Path.Combine(basePath, provider, folderName);
                    await ItemService.InsertAsync(parent.Id, parent).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    return folderName;
                }

                // This reuses the last segment of the stored path, taken after the final
                // backslash or forward slash. If the path has neither, LastIndexOfAny gives -1, the
                // start index is 0, and the whole stored path is returned.
                return localParentFolder.LocalFilePath.Substring(localParentFolder.LocalFilePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            }

            return
                parent.Id;
        }

        private User GetUser(User user)
        {
            // A null user falls back to AppService.CurrentUser; callers that need a user check the
            // result themselves.
            if (user != null)
                return user;
            else return AppService.CurrentUser;
        }

        /// <summary>
        /// Covers three cases. Without create, the file is looked up and a failure is rethrown.
        /// With create but no override, a failed lookup falls through to creation with
        /// OpenIfExists. With both, the lookup is skipped and the file is created with
        /// ReplaceExisting.
        /// </summary>
        private async Task<IFile> GetStorageFile(string path, bool createIfNecessary = false, bool overrideExisting = false)
        {
            var folder = await GetStorageFolder(path, createIfNecessary).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            try
            {
                if (!(createIfNecessary && overrideExisting))
                    return await folder.GetFileAsync(Path.GetFileName(path)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            catch (Exception)
            {
                if (!createIfNecessary)
                    throw;
            }

            var collisionOption = overrideExisting ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.OpenIfExists;
            return
                await CreateProtectedFileAsync(folder, Path.GetFileName(path), collisionOption).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// Resolves the folder containing path, relative to local storage. The whole directory part
        /// is first tried as one lookup; when that throws and creation is allowed, each segment is
        /// created in turn from the storage root, so "u1/p/abc/h" creates or opens u1, then p, then
        /// abc.
        /// </summary>
        private async Task<IFolder> GetStorageFolder(string path, bool createIfNecessary = false)
        {
            var directories = Path.GetDirectoryName(path).Split(new[] { PortablePath.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            var localItemStorage = await SettingsProvider.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IFolder folder = localItemStorage;

            try
            {
                return await folder.GetFolderAsync(Path.GetDirectoryName(path)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            catch (Exception)
            {
                if (!createIfNecessary)
                    throw;
            }

            foreach (var dir in directories)
            {
                folder = await folder.CreateFolderAsync(dir, CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            return folder;
        }

        /// <summary>
        /// Wraps the stream with the current user's key and salt, and the current user must not be
        /// null.
        /// </summary>
        public Stream EncryptStream(Stream stream)
        {
            var user = AppService.CurrentUser;
            return TryWrapStreamForUser(user, stream, user.GetEncryptionKey());
        }

        /// <summary>
        /// Returns the source unchanged when there is no key or no ICryptoStreamService is
        /// registered with ServiceLocator.
        /// </summary>
        private Stream TryWrapStreamForUser(User user, Stream sourceStream, byte[] encryptionKey)
        {
            var service = ServiceLocator.Current;

            if ((encryptionKey == null) ||
                !service.IsRegistered<ICryptoStreamService>())
                return sourceStream;

            var ecs = service.GetInstance<ICryptoStreamService>();
            var salt = user.GetEncryptionSalt();

            // The wrapper is chosen by CanWrite alone, so a stream that can both read and write
            // gets the writable wrapper.
            return (sourceStream.CanWrite) ?
                (Stream)(ecs.CreateWritableEncryptionStream(sourceStream, encryptionKey, salt)) :
                (Stream)(ecs.CreateReadableEncryptionStream(sourceStream, encryptionKey, salt));
        }
    }
}
