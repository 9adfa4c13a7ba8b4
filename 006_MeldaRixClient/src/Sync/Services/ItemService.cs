/*
 * Keeps items in a concurrent dictionary keyed by the id passed when storing them, so the data
 * lasts only as long as this instance. Lookups, child queries and offline queries all read that
 * one dictionary. Children are found by scanning every value for a matching Parent.Id, not through
 * a parent index. Each method completes synchronously and wraps its result in a finished task.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Sync.AppModel;

    /// <summary>
    /// In-memory cache of server items for the current run.
    /// </summary>
    public class ItemService : IItemService
    {
        private readonly ConcurrentDictionary<string, Item> items = new ConcurrentDictionary<string, Item>();

        /// <summary>
        /// A null id returns null instead of reaching TryGetValue, which rejects null keys.
        /// </summary>
        public Task<Item> GetAsync(string id) => Task.FromResult(id != null && items.TryGetValue(id, out var item) ? item : null);

        /// <summary>
        /// Returns null both for an unknown id and for an item that is not a Folder.
        /// </summary>
        public async Task<Folder> GetFolderAsync(string id) => await GetAsync(id).ConfigureAwait(false) as Folder;

        public Item GetOffline() => null;

        public async Task<ILocalItem> GetLocalAsync(string id) => await GetAsync(id).ConfigureAwait(false) as ILocalItem;

        /// <summary>
        /// Only children that implement ILocalItem count; true when any of them lacks local data.
        /// </summary>
        public Task<bool> HasUnsyncedChildren(string id) => Task.FromResult(Children(id).OfType<ILocalItem>().Any(i => !i.HasLocalData));

        public Task<ODataFeed<Item>> GetChildrenAsync(string id) => Task.FromResult(new ODataFeed<Item> { Feed = Children(id).ToList() });

        public Task<ODataFeed<Item>> GetAllEntriesAsync() => Task.FromResult(new ODataFeed<Item> { Feed = items.Values.ToList() });

        public Task<Item> UpdateAsync(string id, Item item) => InsertOrUpdate(id, item);

        public Task<Item> InsertAsync(string id, Item item) => InsertOrUpdate(id, item);

        /// <summary>
        /// Insert and update both end here and overwrite any item already stored under the id.
        /// </summary>
        public Task<Item> InsertOrUpdate(string id, Item item)
        {
            items[id] = item;
            return Task.FromResult(item);
        }

        /// <summary>
        /// Keeps no sync state, so there is nothing to clear.
        /// </summary>
        public Task ClearSyncStateAsync(ILocalItem item) => Task.FromResult(0);

        /// <summary>
        /// An unknown id is ignored.
        /// </summary>
        public Task DeleteAsync(string id) => Task.FromResult(items.TryRemove(id, out _));

        public Task DeleteAllAsync()
        {
            items.Clear();
            return Task.FromResult(0);
        }

        public Task<SearchResults> SearchAsync(string query) => Task.FromResult(new SearchResults());

        /// <summary>
        /// The Where filter runs when the result is enumerated, not when this method is called.
        /// </summary>
        public Task<IEnumerable<Item>> GetOfflineFilesAsync() => Task.FromResult(items.Values.OfType<ILocalItem>().Where(i => i.HasLocalData).Cast<Item>());

        /// <summary>
        /// Prefers the remote value and uses the local one only when remote is null.
        /// </summary>
        public Task<T> MergeResults<T>(T localData, T remoteData) where T : class => Task.FromResult(remoteData ?? localData);

        /// <summary>
        /// Items with no parent match only a null id, so Children(null) returns the top-level
        /// items.
        /// </summary>
        private IEnumerable<Item> Children(string id) => items.Values.Where(i => i.Parent?.Id == id);
    }
}
