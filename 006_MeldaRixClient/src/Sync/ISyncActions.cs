/*
 * Checks whether a selection of items can be synced or unsynced and returns an ActionCheck. It
 * also uploads files or whole folders into a destination folder.
 */
namespace MeldaRix.Client.Sync
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Core.Actions;
    using MeldaRix.Client.Sync.AppModel;

    public interface ISyncActions
    {
        ActionCheck IsSyncSupportedForSelection(Folder parent, IEnumerable<Item> items);

        /// <summary>
        /// Unlike IsSyncSupportedForSelection, this check also takes the local user, so per-user
        /// settings can take part.
        /// </summary>
        ActionCheck CanSyncItems(ILocalUser user, Folder parent, IEnumerable<Item> items);

        ActionCheck CanUnsyncItems(IEnumerable<Item> items);

        /// <summary>
        /// group defaults to null, and filenames lists the local files to upload.
        /// </summary>
        Task UploadFolderAsync(Folder destination, IEnumerable<string> filenames, Folder group = null);

        Task UploadFileAsync(File file, string filePath, Folder destination);
    }
}
