namespace MeldaRix.Client.Services
{
    using System.IO;
    using System.Threading.Tasks;

    using PCLStorage;

    using MeldaRix.Api.Client.Models;
    using File = MeldaRix.Api.Client.Models.File;

    /// <summary>
    /// Manages files in the local filesystem.
    /// </summary>
    public interface ILocalStorageService
    {
        /// <summary>
        /// Determines whether a file exists in storage.
        /// </summary>
        Task<bool> FileExistsAsync(File file, User user = null);
    }

    /// <summary>
    /// Synchronous storage contract over platform file and folder types.
    /// </summary>
    public interface ILocalStorageService<TFile, TFolder> : ILocalStorageService
    {
        /// <summary>
        /// With usePartFile set, reads the in-progress download rather than the finished file.
        /// </summary>
        Stream OpenFileStreamForRead(File file, User user = null, bool usePartFile = false);

        Stream OpenFileStreamForRead(string path);
        /// <summary>
        /// Writes to the part file when usePartFile is set, so the finished file is not replaced
        /// until RenamePartFile.
        /// </summary>
        Stream OpenOrCreateFileStreamForWrite(File file, User user = null, bool usePartFile = false);

        Stream OpenOrCreateFileStreamForWrite(string path);

        Stream EncryptStream(Stream stream);

        /// <summary>
        /// Renames the part file of a download once it has finished downloading.
        /// </summary>
        bool RenamePartFile(File file, User user = null);

        /// <summary>
        /// usePartFile picks the in-progress download, which lets a cancelled download be discarded
        /// on its own.
        /// </summary>
        bool DeleteFile(File file, User user = null, bool usePartFile = false);

        bool PathExists(string path);

        /// <summary>
        /// Removes all local data stored for the user.
        /// </summary>
        bool DeleteUserStorage(User user);

        /// <summary>
        /// The temporary sandbox keeps a file apart from the user's regular storage.
        /// </summary>
        TFile GetFile(File item, User user = null, bool useTemporarySandbox = false, bool overrideExisting = false);

        TFolder GetTemporaryFolderForUser(User user);

        /// <summary>
        /// Creates a folder structure all the way to the file path.
        /// </summary>
        TFolder GetOrCreateFolderAsync(File file, User user = null);

        /// <summary>
        /// Creates a folder structure all the way to the path.
        /// </summary>
        TFolder GetOrCreateFolderAsync(string path);

    }
}
