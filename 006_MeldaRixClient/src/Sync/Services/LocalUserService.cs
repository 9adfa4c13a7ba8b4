/*
 * Keeps local user profiles in a concurrent dictionary keyed by user Id, plus the id of the last
 * logged-in user, all held by this instance only. Insert and update share one path that overwrites
 * by Id. Passcode flags are changed on the stored object itself, so later reads see the change
 * without storing it again. The last-logged-in id is a plain field read through GetAsync, so it
 * yields null until it is set or once that user is deleted.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Sync.AppModel;

    /// <summary>
    /// In-memory store of local user profiles for the current run.
    /// </summary>
    public class LocalUserService : ILocalUserService
    {
        private readonly ConcurrentDictionary<string, ILocalUser> users = new ConcurrentDictionary<string, ILocalUser>();
        private string lastLoggedInUserId;

        public Task<List<ILocalUser>> GetAllAsync() => Task.FromResult(users.Values.ToList());

        /// <summary>
        /// A null id returns null instead of reaching TryGetValue, which rejects null keys.
        /// </summary>
        public Task<ILocalUser> GetAsync(string id) => Task.FromResult(id != null && users.TryGetValue(id, out var user) ? user : null);

        public Task<ILocalUser> GetLastLoggedInUserAsync() => GetAsync(lastLoggedInUserId);

        /// <summary>
        /// Stores only the id; the user need not exist yet, and lookups resolve it on each call.
        /// </summary>
        public Task SetLastLogginInAsync(string userId)
        {
            lastLoggedInUserId = userId;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Behaves the same as UpdateUserAsync, replacing any user with the same Id.
        /// </summary>
        public Task<ILocalUser> InsertUserAsync(ILocalUser user) => UpdateUserAsync(user);

        public Task<ILocalUser> UpdateUserAsync(ILocalUser user)
        {
            users[user.Id] = user;
            return Task.FromResult(user);
        }

        /// <summary>
        /// Stores the user only when it is also an ILocalUser; either way the same object is
        /// returned.
        /// </summary>
        public async Task<User> UpdateUserAsync(User user)
        {
            if (user is ILocalUser localUser)
            {
                await UpdateUserAsync(localUser).ConfigureAwait(false);
            }

            return user;
        }

        /// <summary>
        /// Calls Copy on localUser with a default serializer and returns that same instance, not a
        /// new one.
        /// </summary>
        public ILocalUser Merge(User remoteUser, ILocalUser localUser)
        {
            localUser.Copy(remoteUser, JsonSerializer.CreateDefault());
            return localUser;
        }

        public Task MarkUserForPasscodeAsync(string userId) => SetPromptForPasscode(userId, true);

        public Task UnmarkUserForPasscodeAsync(string userId) => SetPromptForPasscode(userId, false);

        /// <summary>
        /// Leaves lastLoggedInUserId unchanged, so GetLastLoggedInUserAsync returns null after that
        /// user is deleted.
        /// </summary>
        public Task DeleteUser(string userId) => Task.FromResult(users.TryRemove(userId, out _));

        private async Task SetPromptForPasscode(string userId, bool value)
        {
            var user = await GetAsync(userId).ConfigureAwait(false);
            // An unknown user id is ignored without error.
            if (user != null)
            {
                user.PromptForPasscode = value;
            }
        }
    }
}
