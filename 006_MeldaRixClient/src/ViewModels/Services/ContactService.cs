/*
 * Supplies contact lists as view models. GetMeldaRixContactsAsync queries the account address book
 * with a filter and paging, sorts the entries by display name and maps each one to a view model.
 * GetAllContactsAsync runs that query alongside GetLocalContactsAsync and merges the two results;
 * the local lookup yields nothing here unless a subclass overrides it. ContactComparer caches
 * display names for the length of one sort.
 */
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.ViewModels.Services
{
    public class ContactService : IContactService, ILocalContactService
    {
        #region Constructors

        public ContactService(IMeldaRixClient meldaRixClient = null)
        {
            // A client passed in explicitly is used as is; otherwise the locator is consulted
            // once, at construction, and the result is kept in MeldaRixClient.
            MeldaRixClient = meldaRixClient ?? ServiceLocator.Current.GetInstance<IMeldaRixClient>();
        }

        #endregion

        #region Interface Implementations

        public IMeldaRixClient MeldaRixClient { get; set; }

        #region IContactService Members

        [Interceptor()]
        public virtual Task<IEnumerable<ContactViewModel>> GetLocalContactsAsync(string filter = null, CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.FromResult(Enumerable.Empty<ContactViewModel>());
        }

        [Interceptor()]
        public virtual async Task<IEnumerable<ContactViewModel>> GetAllContactsAsync(string filter, int skip = 0, int top = 0, CancellationToken cancellationToken = new CancellationToken())
        {
            // Both tasks are started before either is awaited, so the local and remote lookups
            // overlap; if either fails, WhenAll rethrows and nothing is merged.
            var localContactTask = GetLocalContactsAsync(filter, cancellationToken);
            var remoteContactTask = GetMeldaRixContactsAsync(AddressListType.All, filter, skip, top, cancellationToken);
            await Task.WhenAll(localContactTask, remoteContactTask).ConfigureAwait(false);
            // Reading Result here does not block, because WhenAll has already completed both
            // tasks.
            var result = remoteContactTask.Result.ToList();
            result.AddRange(localContactTask.Result);

            // The merged list is re-sorted by display name, so the order from
            // GetMeldaRixContactsAsync is not kept.
            return result.OrderBy(contact => contact.ContactDisplayName).ToList();
        }

        [Interceptor()]
        public virtual async Task<IEnumerable<ContactViewModel>> GetMeldaRixContactsAsync(AddressListType addressList, string filter = null, int skip = 0, int top = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            var feed = await
                MeldaRixClient.Accounts.GetAddressBook(addressList.ToString().ToLowerInvariant(), filter).Skip(skip).Top(top)
                               .ExecuteAsync(cancellationToken)
                               .ConfigureAwait(false);

            // A request that finishes after cancellation is discarded, and an empty sequence is
            // returned instead of a partial list.
            if (cancellationToken.IsCancellationRequested)
                return Enumerable.Empty<ContactViewModel>();

            var list = feed.Feed.ToList();
            list.Sort(new ContactComparer());
            // Select is deferred, so every enumeration of the returned sequence asks
            // ViewModelLocator again for each contact; GetAllContactsAsync materializes it once
            // with ToList.
            return list.Select(contact =>
                               {
                                   var vm = ViewModelLocator.Current.GetContactViewModel(contact);
                                   vm.Contact = contact;
                                   return vm;
                               });
        }

        #endregion

        #endregion

        #region Private Classes

        /// <summary>
        /// The cache is keyed by contact Name, so contacts that share a Name all use the display
        /// name computed for the first one seen. A new comparer is made per call, so the cache
        /// lasts for one sort. Comparison is ordinal, whereas the final OrderBy in
        /// GetAllContactsAsync uses the default culture-aware string comparer.
        /// </summary>
        private class ContactComparer : IComparer<Contact>
        {
            #region Implementation of IComparer<in Contact>

            public int Compare(Contact x, Contact y)
            {
                string xString;
                if (!cache.TryGetValue(x.Name, out xString))
                {
                    xString = x.GetDisplayName();
                    cache[x.Name] = xString;
                }

                string yString;
                if (!cache.TryGetValue(y.Name, out yString))
                {
                    yString = y.GetDisplayName();
                    cache[y.Name] = yString;
                }

                return String.Compare(xString, yString, StringComparison.Ordinal);
            }

            #endregion

            private readonly Dictionary<string, string> cache = new Dictionary<string, string>();
        }

        #endregion
    }
}
