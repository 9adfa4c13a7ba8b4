/*
 * Persists local users. It lists them, fetches by id or the last logged-in user, inserts and
 * updates, merges a remote User into a local one, marks or unmarks a user for passcode, and
 * deletes.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Sync.AppModel;

    public interface ILocalUserService
    {
        Task<List<ILocalUser>> GetAllAsync();

        Task<ILocalUser> GetAsync(string id);

        Task<ILocalUser> GetLastLoggedInUserAsync();

        Task SetLastLogginInAsync(string userId);

        Task<ILocalUser> InsertUserAsync(ILocalUser user);

        Task<ILocalUser> UpdateUserAsync(ILocalUser user);
        
        /// <summary>
        /// UpdateUserAsync is overloaded, once for the local ILocalUser and once for the API User
        /// model.
        /// </summary>
        Task<User> UpdateUserAsync(User user);

        /// <summary>
        /// Merge is synchronous. It combines a remote User with a local user and returns an
        /// ILocalUser.
        /// </summary>
        ILocalUser Merge(User remoteUser, ILocalUser localUser);

        Task MarkUserForPasscodeAsync(string userId);

        Task UnmarkUserForPasscodeAsync(string userId);

        Task DeleteUser(string userId);
    }
}
