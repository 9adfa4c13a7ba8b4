/*
 * Stores, lists and deletes user log entries, and reports actions taken on items.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Sync.AppModel;

    public interface IUserLogService
    {
        Task InsertAsync(UserLog logEntry);

        Task<IEnumerable<UserLog>> GetAllAsync();

        Task DeleteAsync(UserLog logEntry);

        /// <summary>
        /// Report accepts either a sequence of items or a single item, each tagged with a
        /// DeviceLogEntryAction.
        /// </summary>
        Task Report(IEnumerable<Item> items, DeviceLogEntryAction action);

        Task Report(Item item, DeviceLogEntryAction action);
    }
}
