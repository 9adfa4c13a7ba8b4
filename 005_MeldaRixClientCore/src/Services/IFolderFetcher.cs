/*
 * Fetches a folder asynchronously, optionally from an existing folder and limited to child
 * folders, and exposes settable credential state alongside it.
 */
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.Core.Services
{
    public interface IFolderFetcher
    {
        #region Properties

        bool CredentialsAdded { get; set; }

        CredentialStatusMessage CredentialMessage { get; set; }

        #endregion

        #region Public methods and operators

        Task<Folder> FetchAsync(Folder originalFolder = null, bool onlyLoadChildFolders = false);
        #endregion
    }
}
