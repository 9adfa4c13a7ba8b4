/*
 * Keeps user-action log entries in a list guarded by a lock on the list itself, lasting only as
 * long as this instance. Report turns items into entries one after another, each marked successful
 * and stamped with the local time.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Sync.AppModel;

    /// <summary>
    /// In-memory log of user actions for the current run.
    /// </summary>
    public class UserLogService : IUserLogService
    {
        private readonly List<UserLog> entries = new List<UserLog>();

        public Task InsertAsync(UserLog logEntry)
        {
            lock (entries) entries.Add(logEntry);
            return Task.FromResult(0);
        }

        public Task<IEnumerable<UserLog>> GetAllAsync()
        {
            // Returns a copy, so callers can enumerate it while other threads keep inserting.
            lock (entries) return Task.FromResult<IEnumerable<UserLog>>(entries.ToList());
        }

        public Task DeleteAsync(UserLog logEntry)
        {
            // Removes only the first entry that equals logEntry.
            lock (entries) entries.Remove(logEntry);
            return Task.FromResult(0);
        }

        public async Task Report(IEnumerable<Item> items, DeviceLogEntryAction action)
        {
            foreach (var item in items)
            {
                // Awaited in turn, so entries are added in the order of the items.
                await Report(item, action).ConfigureAwait(false);
            }
        }

        public Task Report(Item item, DeviceLogEntryAction action) =>
            InsertAsync(new UserLog { Action = action, FileId = item.Id, FileName = item.FileName, Success = true, Timestamp = DateTimeOffset.Now });
    }
}
