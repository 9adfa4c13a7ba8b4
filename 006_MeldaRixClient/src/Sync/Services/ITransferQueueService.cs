/*
 * Persists transfer queue items. It gets an item by id, lists all items or those of one user,
 * inserts or updates, and deletes by id or by user.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MeldaRix.Client.Sync.AppModel;

    public interface ITransferQueueService
    {
        Task Delete(string id);

        Task DeleteByUser(string userId);

        Task<List<ITransferQueueItem>> GetAllByUser(string userId);

        /// <summary>
        /// Returns an ITransferQueueItem after the write, so callers get an item back.
        /// </summary>
        Task<ITransferQueueItem> InsertOrUpdate(ITransferQueueItem transferQueueItem);

        Task<ITransferQueueItem> Get(string id);

        Task<List<ITransferQueueItem>> GetAllAsync();
    }
}
