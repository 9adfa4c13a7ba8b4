// Stand-in for the PCLStorage library (package not available): files and folders over System.IO, only the members the client calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Only two of the library's four creation options exist here; GenerateUniqueName and
    /// FailIfExists are missing.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }

    /// <summary>
    /// Only ReplaceExisting exists here; the library also has GenerateUniqueName and FailIfExists.
    /// </summary>
    public enum NameCollisionOption { ReplaceExisting }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public static class PortablePath
    {
        public static char DirectorySeparatorChar => Path.DirectorySeparatorChar;
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenStreamForReadAsync();
        Task<Stream> OpenStreamForWriteAsync();
        Task<string> ReadAllTextAsync();
        Task WriteAllTextAsync(string contents);
        Task RenameAsync(string newName, NameCollisionOption collisionOption);
        Task DeleteAsync();
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IList<IFolder>> GetFoldersAsync();
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<ExistenceCheckResult> RecursiveCheckExistsAsync(string path);
        Task DeleteAsync(Enum deleteOption = null);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path);
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    /// <summary>
    /// Each call here does its file work on the calling thread and returns an already completed
    /// task, and none takes a cancellation token, unlike the library's methods.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new FileSystemFolder(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalStorage"), true);

        public Task<IFile> GetFileFromPathAsync(string path) => Task.FromResult<IFile>(File.Exists(path) ? new FileSystemFile(path) : null);

        public Task<IFolder> GetFolderFromPathAsync(string path) => Task.FromResult<IFolder>(Directory.Exists(path) ? new FileSystemFolder(path) : null);
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; private set; }

        public Task<Stream> OpenStreamForReadAsync() => Task.FromResult<Stream>(File.OpenRead(Path));
        public Task<Stream> OpenStreamForWriteAsync() => Task.FromResult<Stream>(File.Open(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        public Task<string> ReadAllTextAsync() => Task.FromResult(File.ReadAllText(Path));

        public Task WriteAllTextAsync(string contents)
        {
            File.WriteAllText(Path, contents);
            return Task.FromResult(0);
        }

        public Task RenameAsync(string newName, NameCollisionOption collisionOption)
        {
            var target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), newName);
            if (File.Exists(target) && collisionOption == NameCollisionOption.ReplaceExisting) File.Delete(target);
            File.Move(Path, target);
            Path = target;
            return Task.FromResult(0);
        }

        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.FromResult(0);
        }
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path, bool create = false)
        {
            Path = path;
            if (create) Directory.CreateDirectory(path);
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting) File.Create(path).Dispose();
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path)) throw new FileNotFoundException("File not found: " + path);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync() => Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new FileSystemFile(f)).ToList());

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
            return Task.FromResult<IFolder>(new FileSystemFolder(path, true));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path)) throw new DirectoryNotFoundException("Folder not found: " + path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IList<IFolder>> GetFoldersAsync() => Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).Select(d => (IFolder)new FileSystemFolder(d)).ToList());

        public Task<ExistenceCheckResult> CheckExistsAsync(string name) => RecursiveCheckExistsAsync(name);

        public Task<ExistenceCheckResult> RecursiveCheckExistsAsync(string path)
        {
            path = System.IO.Path.Combine(Path, path);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }

        /// <summary>
        /// deleteOption is ignored, and the folder is deleted with all its contents even when it is
        /// LocalStorage; the library refuses to delete a root storage folder.
        /// </summary>
        public Task DeleteAsync(Enum deleteOption = null)
        {
            Directory.Delete(Path, true);
            return Task.FromResult(0);
        }
    }
}
