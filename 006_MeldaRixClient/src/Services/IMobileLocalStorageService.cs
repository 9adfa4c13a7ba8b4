/*
 * Fixes the generic storage interface to PCLStorage file and folder types, LocalFile and User.
 */
using PCLStorage;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Services
{
    public interface IMobileLocalStorageService : IAsyncLocalStorageService<IFile, IFolder, LocalFile, User>
    {
    }
}
