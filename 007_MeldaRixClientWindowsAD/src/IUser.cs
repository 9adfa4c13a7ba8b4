using System;
using System.DirectoryServices.AccountManagement;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.AD
{
    /// <summary>
    /// Defines an active directory user.
    /// </summary>
    public interface IUser : IADObject, IDisposable
    {
        /// <summary>
        /// Gets a value indicating if the underlying active directory user has been loaded.
        /// </summary>
        Boolean IsLoaded { get; }

        /// <summary>
        /// Load the underlying active directory user instance.
        /// </summary>
        void Load();

        /// <summary>
        /// Load the underlying active directory user instance.
        /// </summary>
        Task LoadAsync();

        /// <summary>
        /// Unloads the underlying active directory user instance.
        /// </summary>
        void Unload();

        /// <summary>
        /// Unloads the underlying active directory user instance.
        /// </summary>
        Task UnloadAsync();

        /// <summary>
        /// Gets the last error.
        /// </summary>
        Exception LastError { get; }

        /// <summary>
        /// Gets the user's first name.
        /// </summary>
        String FirstName { get; }

        /// <summary>
        /// Gets the user's last name.
        /// </summary>
        String LastName { get; }

        /// <summary>
        /// Gets the user's email.
        /// </summary>
        String Email { get; }

        /// <summary>
        /// Gets a value indicating if the account is enabled.
        /// </summary>
        Boolean? IsEnabled { get; }

        /// <summary>
        /// Gets the user's SAM account name.
        /// </summary>
        String SamAccountName { get; }

        /// <summary>
        /// Gets the domain qualified user alias (netbios name and the domain dns name combined).
        /// </summary>
        String UserPrincipalName { get; }

        /// <summary>
        /// Gets the company from extended information.
        /// </summary>
        String Company { get; }
    }
}
