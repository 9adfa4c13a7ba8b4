/*
 * Declares asynchronous storage of local files. It is generic over the platform's file and folder
 * handles and over the API's file and user models, and it inherits FileExistsAsync from
 * ILocalStorageService. Most members reach a file in one of two ways: by its model plus the owning
 * user, with flags for a part file or a temporary sandbox, or by a raw path. Folder helpers build
 * the folder chain for a file, and per-user temporary and pending-upload folders keep each user's
 * work apart.
 */
namespace MeldaRix.Client.Services
{
    using System.IO;
    using System.Threading.Tasks;

    using PCLStorage;

    using MeldaRix.Api.Client.Models;

    /// <summary>
    /// TFileModel must derive from the API File model and TUserModel from User. Both are classes,
    /// so default(TUserModel) in the optional parameters below is null.
    /// </summary>
    public interface IAsyncLocalStorageService<TFile, TFolder, TFileModel, TUserModel> : ILocalStorageService
        where TFileModel : MeldaRix.Api.Client.Models.File
        where TUserModel : User
    {
        /// <summary>
        /// The PCLStorage CreationCollisionOption decides what happens when filename already exists
        /// in folder.
        /// </summary>
        Task<TFile> CreateProtectedFileAsync(TFolder folder, string filename, CreationCollisionOption collisionOption);

        /// <summary>
        /// user defaults to null, and usePartFile and useTemporarySandbox both default to false. A
        /// call that passes only a file therefore leaves both options off.
        /// </summary>
        Task<Stream> OpenFileStreamForReadAsync(TFileModel file, TUserModel user = default(TUserModel), bool usePartFile = false, bool useTemporarySandbox = false);

        Task<Stream> OpenFileStreamForReadAsync(string path, TUserModel user);

        Task<Stream> OpenOrCreateFileStreamForWriteAsync(TFileModel file, TUserModel user = default(TUserModel), bool usePartFile = false, bool useTemporarySandbox = false);

        /// <summary>
        /// overrideExisting defaults to false.
        /// </summary>
        Task<Stream> OpenOrCreateFileStreamForWriteAsync(string path, bool overrideExisting = false);

        Stream EncryptStream(Stream stream);

        Task<bool> RenamePartFileAsync(TFileModel file, TUserModel user = default(TUserModel), bool useTemporarySandbox = false);

        Task<bool> DeletePartFileAsync(TFileModel file, User user = null, bool useTemporarySandbox = false);

        Task<bool> DeleteFileAsync(string path);

        Task<bool> DeleteFileAsync(TFileModel file, TUserModel user = default(TUserModel));

        Task<bool> PathExistsAsync(string path);

        Task<bool> DeleteUserStorage(TUserModel user);

        Task<bool> DeleteFolderAsync(string path, bool forceDelete);

        /// <summary>
        /// createIfNecessary and overrideExisting both default to false, so a plain call asks for
        /// the file without creating or replacing it.
        /// </summary>
        Task<TFile> GetFileAsync(TFileModel item, TUserModel user = default(TUserModel), bool useTemporarySandbox = false, bool createIfNecessary = false, bool overrideExisting = false);

        Task<TFile> GetFileAsync(string path, bool createIfNecessary = false, bool overrideExisting = false);

        Task<TFile> DecryptFileAsync(TFileModel file, string outputName = null);

        Task<TFolder> GetTemporaryFolderForUserAsync(TUserModel user);

        Task CleanUpTemporaryFolderForUserAsync(TUserModel user);

        Task CleanupEmptyFoldersAsync(TUserModel user);

        Task<TFolder> GetPendingUploadFolderForUserAsync(TUserModel user);

        Task<TFolder> GetOrCreateFolderAsync(TFileModel file, TUserModel user = default(TUserModel));

        Task<TFolder> GetOrCreateFolderAsync(string path);

        Task<string> GetPathForFolderAsync(Folder folder, TUserModel user);

        /// <summary>
        /// This is the only synchronous member, and it returns a plain long.
        /// </summary>
        long GetAvailableStorage();
    }
}
