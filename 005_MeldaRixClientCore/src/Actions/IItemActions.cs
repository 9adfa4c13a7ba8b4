/*
 * Declares per-item actions as Can checks paired with async operations returning ActionResult;
 * CanDelete and CanCopy give an ActionCheck, the others a bool. Copy takes a list and a
 * destination, while the rest work on one item.
 */
using MeldaRix.Api.Client.Models;
using System.Threading.Tasks;
using MeldaRix.Client.Core.Services;
using System.IO;
using MeldaRix.Client.Core.Enums;
using System.Collections.Generic;
using System.Threading;

namespace MeldaRix.Client.Core.Actions
{
    public interface IItemActions
    {
        ActionCheck CanDelete(Item item, Folder parentFolder);

        Task<ActionResult> DeleteAsync(Item itemToDelete, bool singleversion = false);

        bool CanEditNotes(CapabilityService capabilities, Item item);

        Task<ActionResult<Item>> EditNotesAsync(Item item, string description);

        bool CanRename(Item item, Folder parentFolder, CapabilityService capabilities = null);

        Task<ActionResult<Item>> RenameAsync(Item item, string newName);

        bool CanGetWebAppLink(Item item);

        Task<ActionResult<Redirection>> GetWebAppLinkAsync(Item item);

        ActionCheck CanCopy(IList<Item> items, Folder destination = null);

        Task<ActionResult<List<Item>>> CopyItemsAsync(IList<Item> items, Folder destination);

        /// <summary>
        /// The cancellation token is nullable and defaults to null rather than
        /// CancellationToken.None; size picks one of two ThumbnailSize values.
        /// </summary>
        Task<ActionResult<Stream>> GetThumbnailAsync(Item item, ThumbnailSize size, CancellationToken? cancellationToken = null);
    }
}
