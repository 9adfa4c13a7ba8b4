/*
 * Declares folder-level actions, mostly as pairs of a Can check and an async operation. Checks
 * return an ActionCheck, except the bool results for deleting a folder and toggling a favorite,
 * while operations return an ActionResult wrapping their outcome. Several checks, such as sharing,
 * requesting files and uploading, have no matching operation here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core.Actions
{
    public interface IFolderActions
    {
        ActionCheck CanCreateFolder(Folder destination, string name, string description = null);


        Task<ActionResult<Folder>> CreateFolderAsync(Folder destination, string name, string description = null);

        ActionCheck CanUpload(Folder destination, CapabilityService capabilities = null);

        ActionCheck CanDownload(Folder folder, IEnumerable<Item> items = null);

        ActionCheck CheckInfoForDownload(File file);

        bool CanDeleteFolder(Folder folderToDelete);

        Task<ActionResult> DeleteFolderAsync(Folder folderToDelete);

        ActionCheck CanDeleteChildItems(Folder parentFolder, IEnumerable<Item> itemsToDelete);

        /// <summary>
        /// The check receives neither singleVersion nor capabilities, which only this operation
        /// accepts.
        /// </summary>
        Task<ActionResult<IList<Item>>> DeleteChildItemsAsync(Folder parentFolder, IEnumerable<Item> itemsToDelete, bool singleVersion = false, CapabilityService capabilities = null);

        bool CanToggleFavorite(CapabilityService capabilities, Item item);

        Task<ActionResult<Item>> ToggleFavoriteAsync(Item item);

        /// <summary>
        /// ShareMode defaults to Any and accountPreferences to null, so a caller asking about one
        /// kind of share, such as GetDirectLink, must pass it.
        /// </summary>
        ActionCheck CanShare(CapabilityService capabilities, Folder parentFolder, IEnumerable<Item> items = null, ShareMode mode = ShareMode.Any, AccountPreferences accountPreferences = null);

        Task<ActionResult<Item>> FindChildAsync(Folder destination, string name);

        ActionCheck CanMove(CapabilityService capabilities, Folder source, IEnumerable<Item> items, Folder destination = null);

        /// <summary>
        /// MoveAsync takes no capabilities, unlike CanMove, and reports through a
        /// MoveItemsCompleteMessage rather than the moved items.
        /// </summary>
        Task<ActionResult<MoveItemsCompleteMessage>> MoveAsync(Folder source, Folder destination, IEnumerable<Item> itemsToMove);

        ActionCheck CanRequestFiles(CapabilityService capabilities, Folder folder, ShareMode mode = ShareMode.Any, AccountPreferences accountPreferences = null);

        ActionCheck CanStreamFile(File file);

        Task<ActionResult<System.Uri>> GetFileStreamLinkAsync(File file);

        Task<ActionResult<Share>> CreateDirectLinkAsync(Item item);
    }
}
