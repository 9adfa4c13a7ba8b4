/*
 * Reads local contacts as ContactViewModel items. An optional filter and cancellation token may be
 * passed, and both can be omitted.
 */
namespace MeldaRix.Client.ViewModels.Services
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ILocalContactService
    {
        Task<IEnumerable<ContactViewModel>> GetLocalContactsAsync(string filter = null, CancellationToken cancellationToken = default (CancellationToken));
    }
}
