namespace MeldaRix.Lorroro
{
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

    /// <summary>
    /// Implemented by directory objects whose members load lazily.
    /// </summary>
    public interface ICanHaveUsers
    {
        bool AreUsersLoaded { get; set; }
        void ClearUsers();
        bool HasInternalUserLoadError { get; }
        /// <summary>
        /// If the node is still loading users includes those it has already loaded from the directory.
        /// </summary>
        IEnumerable<IUser> Users { get; }

        /// <summary>
        /// If the value is null, the provider is still loading users.  Otherwise it indicates true if users are present and false otherwise.
        /// </summary>
        bool? HasUsers { get; }
        /// <summary>
        /// Synchronous load; loadUserDetails defaults to false.
        /// </summary>
        void LoadUsers(CancellationToken cancellationToken, bool loadUserDetails = false);
        /// <summary>
        /// Progress reports each user as it loads.
        /// </summary>
        Task LoadUsersAsync(CancellationToken cancellationToken, IProgress<IUser> progress);
    }

    public interface IGroup : IADObject, ICanHaveUsers
    {
    }

    /// <summary>
    /// A directory user; Load fills details, and LastError holds the last failure.
    /// </summary>
    public interface IUser: IADObject
    {
        bool IsLoaded { get; }
        void Load();
        Task LoadAsync();
        void Unload();
        Task UnloadAsync();
        Exception LastError { get; }
        string FirstName { get; }
        string LastName { get; }
        string Email { get; }
        /// <summary>
        /// Null when the enabled state is not known.
        /// </summary>
        bool? IsEnabled { get; }
        string SamAccountName { get; }
        string UserPrincipalName { get; }
        string Company { get; }
    }
}
