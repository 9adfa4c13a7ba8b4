/*
 * Reports every file as missing from local storage, for any file or user, through an
 * already-completed task.
 */
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Services
{
    public class LocalStorageServiceStub : ILocalStorageService
    {
        public Task<bool> FileExistsAsync(File file, User user = null)
        {
            return Task.FromResult(false);
        }
    }
}
