/*
 * Adds searches of all contacts and of a chosen address list to the local contact lookup it
 * inherits.
 */
namespace MeldaRix.Client.ViewModels.Services
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;

    public interface IContactService : ILocalContactService
    {
        /// <summary>
        /// skip and top default to 0, and the cancellation token defaults to none. filter is
        /// required here but optional in GetMeldaRixContactsAsync.
        /// </summary>
        Task<IEnumerable<ContactViewModel>> GetAllContactsAsync(string filter, int skip = 0, int top = 0, CancellationToken cancellationToken = default (CancellationToken));

        Task<IEnumerable<ContactViewModel>> GetMeldaRixContactsAsync(AddressListType addressList, string filter = null, int skip = 0, int top = 0, CancellationToken cancellationToken = default (CancellationToken));
    }
}
