using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Permission checks and changes on folders, users and access controls.
    /// </summary>
    public interface IAccessControlActions
    {
        /// <summary>
        /// Returns an ActionCheck, so a denial can carry a Reason.
        /// </summary>
        ActionCheck CanManagePermissions(Folder folder, User currentUser);

        bool CanAddToFolder(IEnumerable<Folder> folders);

        /// <summary>
        /// Batch form; returns the access controls created across all given folders.
        /// </summary>
        Task<ActionResult<List<AccessControl>>> AddToFoldersAsync(IEnumerable<Folder> folders, AccessControl accessControl, bool notifyUser, string message = null, bool recursive = false);

        bool CanAddToFolder(Folder folder);

        Task<ActionResult<AccessControl>> AddToFolderAsync(Folder folder, AccessControl accessControl, bool notifyUser, string message = null, bool recursive = false);

        /// <summary>
        /// Determines whether the specified user should be created. A user should only be created if it does not already
        /// have an <see cref="Item.Id"/>, and has either a valid email address, or a phone number
        /// </summary>
        /// <param name="user">The user whose status is in question.</param>
        /// <returns><value>true</value> if the user does not have an id, and has a valid email address or phone number.</returns>
        bool ShouldCreateUser(User user);

        /// <summary>
        /// Returns a SafeAction instead of a Task, unlike the Task-returning methods beside it.
        /// </summary>
        SafeAction<User> CreateUserAsync(User user, bool addPersonal = false);

        SafeAction<AccessControl> UpdateFolderOptionsAsync(Folder folder, AccessControl accessControl, bool recursive = false);

        SafeAction DeleteAccessControlAsync(AccessControl accessControl);

        /// <summary>
        /// Compares the caller's own access control with the one being removed.
        /// </summary>
        bool CanDeleteAccessControl(AccessControl currentUserAccessControl, AccessControl manageAccessControl);

        Task<ActionResult> NotifyUsersAsync(Folder folder, NotifyUsersParams notifyUsersParams);

        bool CanNotifyUsers(AccessControl currentUserAccessControl, Folder folder);
    }
}
