/*
 * Extends the core app service with the client's collaborators: data client, local storage, items,
 * local user data, settings, messaging and file info.
 */
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.Services;

namespace MeldaRix.Client.Services
{
    public interface IAppService : ICoreAppService
    {
        /// <summary>
        /// Annotated NotNull, so callers may use the data client without a null check.
        /// </summary>
        [NotNull]
        IMeldaRixDataClient MeldaRixClient { get; }

        IMobileLocalStorageService LocalStorageService { get; }

        IItemService ItemService { get; }

        ILocalUserService LocalUserDataService { get; }

        ISettingsProvider Settings { get; }

        IMessageProxy MessageProxy { get; }
        
        IFileInfoService FileInfo { get; }

        /// <summary>
        /// The only settable member, so the sync configuration can be replaced.
        /// </summary>
        SyncConfig SyncConfig { get; set; }
   }

}
