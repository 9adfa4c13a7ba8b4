/*
 * Keeps transfer records in a concurrent dictionary keyed by each record's Id, holding them for
 * this instance only. Per-user queries scan all records for an exact UserId match. Deleting by
 * user collects that user's records first and then removes each, so the dictionary is not changed
 * while it is being filtered.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using MeldaRix.Client.Sync.AppModel;

    /// <summary>
    /// In-memory store of transfer records for the current run.
    /// </summary>
    public class TransferQueueService : ITransferQueueService
    {
        private readonly ConcurrentDictionary<string, ITransferQueueItem> items = new ConcurrentDictionary<string, ITransferQueueItem>();

        /// <summary>
        /// An unknown id is ignored.
        /// </summary>
        public Task Delete(string id) => Task.FromResult(items.TryRemove(id, out _));

        public async Task DeleteByUser(string userId)
        {
            foreach (var item in await GetAllByUser(userId).ConfigureAwait(false))
            {
                items.TryRemove(item.Id, out _);
            }
        }

        /// <summary>
        /// Exact ordinal comparison; a null userId matches records whose UserId is null.
        /// </summary>
        public Task<List<ITransferQueueItem>> GetAllByUser(string userId) => Task.FromResult(items.Values.Where(i => i.UserId == userId).ToList());

        /// <summary>
        /// Overwrites any record with the same Id; the Id must not be null.
        /// </summary>
        public Task<ITransferQueueItem> InsertOrUpdate(ITransferQueueItem transferQueueItem)
        {
            items[transferQueueItem.Id] = transferQueueItem;
            return Task.FromResult(transferQueueItem);
        }

        public Task<ITransferQueueItem> Get(string id) => Task.FromResult(items.TryGetValue(id, out var item) ? item : null);

        public Task<List<ITransferQueueItem>> GetAllAsync() => Task.FromResult(items.Values.ToList());
    }
}
