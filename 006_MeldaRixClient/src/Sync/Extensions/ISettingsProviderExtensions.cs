/*
 * Resolves the local storage root from settings. A null, empty or whitespace path falls back to
 * PCLStorage's LocalStorage, and otherwise the configured path is used. The async method returns a
 * folder, and the sync method returns the path string.
 */
namespace MeldaRix.Client.Sync.Extensions
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    using PCLStorage;

    using MeldaRix.Client.Core;
    using MeldaRix.Client.Services;

    public static class ISettingsProviderExtensions
    {
        [NotNull]
        public static async Task<IFolder> GetLocalStorageFolderAsync(this ISettingsProvider settings)
        {
            if (string.IsNullOrWhiteSpace(settings.LocalStorageRootDirectoryPath))
            {
                return Constraint.NotNull(() => FileSystem.Current.LocalStorage);
            }
            
            // AppConfig.ContinueOnCapturedContext decides whether the code after the await resumes
            // on the captured context.
            var customDir = await FileSystem.Current.GetFolderFromPathAsync(settings.LocalStorageRootDirectoryPath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return Constraint.NotNull(() => customDir);
        }

        public static string GetLocalStoragePath(this ISettingsProvider settings)
        {
            // This uses the same blank-path rule as the async method, so both methods agree on
            // which root is in use.
            return string.IsNullOrWhiteSpace(settings.LocalStorageRootDirectoryPath) ? FileSystem.Current.LocalStorage.Path : settings.LocalStorageRootDirectoryPath;
        }
    }
}
