/*
 * Local store of API items. It fetches by id, children, all entries and offline files, and it also
 * inserts, updates, deletes, searches and clears sync state.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Sync.AppModel;

    public interface IItemService
    {
        Task<Item> GetAsync(string id);

        Task<Folder> GetFolderAsync(string id);

        /// <summary>
        /// This is the only synchronous read. It takes no id and returns a single Item.
        /// </summary>
        Item GetOffline();

        Task<ILocalItem> GetLocalAsync(string id);

         /// <summary>
         /// Answers for the item with the given id whether any of its children are not synced,
         /// returned as a bool.
         /// </summary>
         Task<bool> HasUnsyncedChildren(string id);

        Task<ODataFeed<Item>> GetChildrenAsync(string id);

        Task<ODataFeed<Item>> GetAllEntriesAsync();

        Task<Item> UpdateAsync(string id, Item item);

        Task<Item> InsertAsync(string id, Item item);

        Task<Item> InsertOrUpdate(string id, Item item);

        /// <summary>
        /// Takes the local item itself rather than an id.
        /// </summary>
        Task ClearSyncStateAsync(ILocalItem item);

        Task DeleteAsync(string id);

        Task DeleteAllAsync();

        Task<SearchResults> SearchAsync(string query);

        Task<IEnumerable<Item>> GetOfflineFilesAsync();

        /// <summary>
        /// Takes a local and a remote value of the same class type T and returns a single T.
        /// </summary>
        Task<T> MergeResults<T>(T localData, T remoteData) where T : class;
    }
}
