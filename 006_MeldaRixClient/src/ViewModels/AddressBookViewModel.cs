/*
 * Keeps four contact lists for an address book (personal, shared, distribution groups and device
 * contacts), loads each one on command, and filters one chosen collection by text. Each load
 * command calls an async void wrapper, which awaits a Task method. That method sets IsBusy, times
 * the load through the reporting service, fetches view models from a service-located contact
 * service, syncs the list in place, clears IsBusy and raises AddressBookLoaded through the
 * dispatcher. Filtering reads CurrentCollection, writes FilterResults and is skipped while IsBusy
 * is set. Reset unregisters every listed contact from the service locator and then empties all
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using System.Collections.ObjectModel;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Commands;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Client.Services;
using AutoNotifier;

namespace MeldaRix.Client.ViewModels 
{
	public class AddressBookViewModel : SFViewModelBase
	{
		#region Ctor
		/// <summary>
		/// Create new address book object model
		/// </summary>
		public AddressBookViewModel(IAppService appService)
			: base(appService)
		{
			// Commands are built once here; their setters are private, so bindings see these same
			// instances for the object's lifetime.
			LoadPersonalContactsCommand = new RelayCommand(ExecuteLoadPersonalContacts);
			LoadSharedContactsCommand = new RelayCommand(ExecuteLoadSharedContacts);
			LoadDistributionGroupsCommand = new RelayCommand(ExecuteLoadDistributionGroups);
			LoadDeviceContactsCommand = new RelayCommand(ExecuteLoadDeviceContacts);
			FilterCommand = new RelayCommand<string>(ExecuteFilterCommand);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Starts as None, so loads started by the commands can't be cancelled until a caller
		/// assigns a token. The wrappers read it on each execution, so a new token applies from the
		/// next load on.
		/// </summary>
		[AutoNotifierIgnore]
		public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

		/// <summary>
		/// These lists are get-only and never replaced; they change in place through SyncWith or
		/// Clear, so bound views keep the same instance.
		/// </summary>
		public ObservableCollection<ContactViewModel> PersonalContacts { get; } = new ObservableCollection<ContactViewModel>();
        public ObservableCollection<ContactViewModel> SharedContacts { get; } = new ObservableCollection<ContactViewModel>();
        public ObservableCollection<ContactViewModel> DistributionGroups { get; } = new ObservableCollection<ContactViewModel>();
        public ObservableCollection<ContactViewModel> DeviceContacts { get; } = new ObservableCollection<ContactViewModel>();

        private EventCategory _analyticsCategory;
		/// <summary>
		/// The category is read twice per load, once to start the timing and once to stop it.
		/// Changing it during a load makes the start and stop keys differ.
		/// </summary>
		public EventCategory AnalyticsCategory
		{
			get { return this._analyticsCategory; }
			set
			{
				if (!this._analyticsCategory.Equals(value))
				{
					this._analyticsCategory = value;
					this.OnPropertyChanged("AnalyticsCategory");
				}
			}
		}

		/// <summary>
		/// Filled only by ExecuteFilterCommand and emptied by ClearFilterResults or by a later
		/// filter run.
		/// </summary>
		public ObservableCollection<ContactViewModel> FilterResults { get; } = new ObservableCollection<ContactViewModel>();
		#endregion

		#region Public Commands
		public override void Reset()
		{
			base.Reset();
			// Keys are unregistered before the lists are cleared, because after Clear the keys can
			// no longer be reached. The concatenation visits personal, shared, group and device
			// contacts in that order.
			foreach (var element in PersonalContacts.Concat(SharedContacts).Concat(DistributionGroups).Concat(DeviceContacts))
			{
                ServiceLocator.Current.Unregister<ContactViewModel>(element.Key);
			}

			PersonalContacts.Clear();
			SharedContacts.Clear();
			DistributionGroups.Clear();
			DeviceContacts.Clear();
			// A new instance is assigned instead of calling Clear, so whatever list
			// CurrentCollection pointed to keeps its contents. Because the reference differs,
			// PropertyChanged is raised.
			CurrentCollection = new ObservableCollection<ContactViewModel>();
		}

		public event EventHandler<AddressBook> AddressBookLoaded;
		private void OnAddressBookLoaded(AddressBook type)
		{
			// The awaits before this call may resume off the captured context when
			// AppConfig.ContinueOnCapturedContext is false. For that reason handlers are reached
			// through the dispatcher service instead of being invoked directly.
			this.AppService.DispatcherService.CheckBeginInvokeOnUI(() =>
			{
				this.AddressBookLoaded?.Invoke(this, type);
			});
		}

		private RelayCommand _loadPersonalContactsCommand;
		public RelayCommand LoadPersonalContactsCommand
		{
			get
			{
				return this._loadPersonalContactsCommand;
			}
			private set
			{
				if (this._loadPersonalContactsCommand != value)
				{
					this._loadPersonalContactsCommand = value;
					this.OnPropertyChanged("LoadPersonalContactsCommand");
				}
			}
		}

		/// <summary>
		/// The command entry point passes the CancellationToken property down. Being async void, it
		/// returns to the command at the first await, so code that needs to know when the load has
		/// finished must await ExecuteLoadPersonalContactsAsync.
		/// </summary>
		[Interceptor]
		public virtual async void ExecuteLoadPersonalContacts()
		{
			await this.ExecuteLoadPersonalContactsAsync(this.CancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
		}

		[Interceptor]
		public async Task ExecuteLoadPersonalContactsAsync(CancellationToken cancellationToken = new CancellationToken())
		{
			// IsBusy is set before the fetch, so ExecuteFilterCommand returns early and leaves
			// FilterResults untouched while the list is changing.
			this.IsBusy = true;
			this.AppService.ReportingService.StartTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.Personal));
			var viewModels = await GetMeldaRixContacts(AddressListType.PersonalContacts, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			// SyncWith updates the existing collection; if the fetch produced nothing, as after a
			// failed load, the list ends up empty.
			this.PersonalContacts.SyncWith(viewModels);
			this.AppService.ReportingService.StopAndSendTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.Personal));
			// IsBusy is cleared before AddressBookLoaded is raised, so a handler that starts a
			// filter is not turned away by the busy check.
			this.IsBusy = false;

			this.OnAddressBookLoaded(AddressBook.Personal);
		}

		private RelayCommand _loadSharedContactsCommand;
		public RelayCommand LoadSharedContactsCommand
		{
			get
			{
				return this._loadSharedContactsCommand;
			}
			private set
			{
				if (this._loadSharedContactsCommand != value)
				{
					this._loadSharedContactsCommand = value;
					this.OnPropertyChanged("LoadSharedContactsCommand");
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as the personal wrapper: it forwards the shared token to the
		/// Task method and cannot be awaited by its caller.
		/// </summary>
		public virtual async void ExecuteLoadSharedContacts()
		{
			await this.ExecuteLoadSharedContactsAsync(this.CancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
		}

		[Interceptor]
		public virtual async Task ExecuteLoadSharedContactsAsync(CancellationToken cancellationToken = new CancellationToken())
		{
			// Follows the same busy, timing, sync, event order as the personal load, keyed by
			// AddressBook.Shared.
			this.IsBusy = true;
			this.AppService.ReportingService.StartTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.Shared));
			var viewModels = await this.GetMeldaRixContacts(AddressListType.SharedContacts, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			this.SharedContacts.SyncWith(viewModels);
			this.AppService.ReportingService.StopAndSendTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.Shared));
			this.IsBusy = false;

			this.OnAddressBookLoaded(AddressBook.Shared);
		}

		private RelayCommand _loadDistributionGroupsCommand;
		public RelayCommand LoadDistributionGroupsCommand
		{
			get
			{
				return this._loadDistributionGroupsCommand;
			}
			private set
			{
				if (this._loadDistributionGroupsCommand != value)
				{
					this._loadDistributionGroupsCommand = value;
					this.OnPropertyChanged("LoadDistributionGroupsCommand");
				}
			}
		}

		public virtual async void ExecuteLoadDistributionGroups()
		{
			await this.ExecuteLoadDistributionGroupsAsync(this.CancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
		}

		[Interceptor]
		public virtual async Task ExecuteLoadDistributionGroupsAsync(CancellationToken cancellationToken = new CancellationToken())
		{
			// Follows the same sequence as the other loads, keyed by AddressBook.DistributionGroup
			// and filling DistributionGroups.
			this.IsBusy = true;
			this.AppService.ReportingService.StartTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.DistributionGroup));
			var viewModels = await this.GetMeldaRixContacts(AddressListType.DistributionGroup, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			this.DistributionGroups.SyncWith(viewModels);
			this.AppService.ReportingService.StopAndSendTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.DistributionGroup));
			this.IsBusy = false;

			this.OnAddressBookLoaded(AddressBook.DistributionGroup);
		}

		private RelayCommand _loadDeviceContactsCommand;
		public RelayCommand LoadDeviceContactsCommand
		{
			get
			{
				return this._loadDeviceContactsCommand;
			}
			private set
			{
				if (this._loadDeviceContactsCommand != value)
				{
					this._loadDeviceContactsCommand = value;
					this.OnPropertyChanged("LoadDeviceContactsCommand");
				}
			}
		}

		[Interceptor]
		public virtual async void ExecuteLoadDeviceContacts()
		{
			// The command path always uses the default filter argument; other callers can pass a
			// filter to ExecuteLoadDeviceContactsAsync directly.
			await this.ExecuteLoadDeviceContactsAsync("", this.CancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
		}

		[Interceptor]
		public virtual async Task ExecuteLoadDeviceContactsAsync(string filter = "", CancellationToken cancellationToken = new CancellationToken())
		{
			this.IsBusy = true;
			this.AppService.ReportingService.StartTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.Device));

			var deviceContacts = this.DeviceContacts;
			// A failed or cancelled load is reported and leaves the list empty, as for the MeldaRix lists.
			IEnumerable<ContactViewModel> viewModels = Enumerable.Empty<ContactViewModel>();
			// The lambda writes to the captured outer variable, so the value assigned inside the
			// delegate is what SyncWith reads after the await.
			await SafeActionExecute(async () =>
			{
				viewModels = await this.GetDeviceContactsAsync(filter, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			}, AddressBookBreadcrumb.LoadDevice).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			deviceContacts.SyncWith(viewModels);

			this.AppService.ReportingService.StopAndSendTiming(EventTiming.GetAddressBookEnumTiming(this.AnalyticsCategory, AddressBook.Device));
			this.IsBusy = false;

			this.OnAddressBookLoaded(AddressBook.Device);
		}

		[Interceptor]
		public Task<IEnumerable<ContactViewModel>> GetDeviceContactsAsync(string filter, CancellationToken cancellationToken = new CancellationToken())
		{
			// The cast throws InvalidCastException if the registered IContactService does not also
			// implement ILocalContactService. On the command path that throw happens inside the
			// SafeActionExecute delegate.
			var localContactService = (ILocalContactService)ServiceLocator.Current.GetInstance<IContactService>();
			return localContactService.GetLocalContactsAsync(filter, cancellationToken);
		}

        private RelayCommand<string> _filterCommand;
        public RelayCommand<string> FilterCommand
        {
            get
            {
                return this._filterCommand;
            }
            private set
            {
                if (this._filterCommand != value)
                {
                    this._filterCommand = value;
                    this.OnPropertyChanged("FilterCommand");
                }
            }
        }

		/// <summary>
		/// Both early exits still raise FilterContactsComplete, so a listener waiting for the
		/// filter is notified even though FilterResults stays unchanged.
		/// </summary>
		[Interceptor]
        public virtual void ExecuteFilterCommand(string filterCriteria)
        {
            if (this.IsBusy)
            {
                this.OnFilterContactsComplete();
                return;
            }

            if (this.CurrentCollection == null)
            {
                this.OnFilterContactsComplete();
                return;
            }

			// This is a lazy query that runs when SyncWith enumerates it. Entries with a null
			// Contact are skipped, and the four fields are tried in order until one matches. For
			// example, criteria "an" matches a Name of "Dana".
			IEnumerable<ContactViewModel> filterResults = CurrentCollection.Where(x => x.Contact != null).Where(contactViewModel => 
								MeetsCriteria(contactViewModel.Contact.Name, filterCriteria) || 
								MeetsCriteria(contactViewModel.Contact.FirstName, filterCriteria) ||
								MeetsCriteria(contactViewModel.Contact.LastName, filterCriteria) ||
								MeetsCriteria(contactViewModel.Contact.Email, filterCriteria));

			this.FilterResults.SyncWith(filterResults);
            this.OnFilterContactsComplete();
        }

		public event EventHandler FilterContactsComplete;
		private void OnFilterContactsComplete()
		{
			this.AppService.DispatcherService.CheckBeginInvokeOnUI(() =>
			{
				this.FilterContactsComplete?.Invoke(this, EventArgs.Empty);
			});
		}

		/// <summary>
		/// Returns false for a null field. Otherwise it is an ordinal, case-insensitive substring
		/// test, so field "Smith" with criteria "MIT" gives IndexOf 1, which is greater than -1, so
		/// true. The criteria must not be null, because string.IndexOf throws
		/// ArgumentNullException.
		/// </summary>
		private bool MeetsCriteria(string field, string criteria)
		{
			if (field == null)
			{
				return false;
			}
			return (field.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) > -1);
		}

		public void ClearFilterResults()
        {
            this.FilterResults.Clear();
        }

		#endregion

		#region Private Methods

		[Interceptor]
		public async Task<IEnumerable<ContactViewModel>> GetMeldaRixContacts(AddressListType listType, CancellationToken cancellationToken = new CancellationToken())
		{
			// Stays empty if the delegate never reaches the assignment, so a failed load empties the list.
			IEnumerable<ContactViewModel> viewModels = Enumerable.Empty<ContactViewModel>();

			// Picks the breadcrumb passed to SafeActionExecute for this list type; any type not
			// listed, such as device contacts, falls back to LoadDefault.
			AddressBookBreadcrumb breadCrumb;
			switch (listType)
			{
				case AddressListType.PersonalContacts:
					breadCrumb = AddressBookBreadcrumb.LoadPersonal;
					break;
				case AddressListType.SharedContacts:
					breadCrumb = AddressBookBreadcrumb.LoadShared;
					break;
				case AddressListType.DistributionGroup:
					breadCrumb = AddressBookBreadcrumb.LoadDistributionGroup;
					break;
				default:
					breadCrumb = AddressBookBreadcrumb.LoadDefault;
					break;
			}

			// The contact service is resolved inside the delegate, so a failure to resolve it is
			// handled together with a failure of the fetch itself.
			await SafeActionExecute(async () =>
			{
				viewModels = await ServiceLocator.Current.GetInstance<IContactService>().GetMeldaRixContactsAsync(listType, cancellationToken: cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			}, breadCrumb).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			return viewModels;
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Builds a new list in the order personal, shared, groups, device. A view model that sits
		/// in more than one list appears once per list, since no de-duplication is done.
		/// </summary>
		[Interceptor]
		public IEnumerable<ContactViewModel> GetSelectedContacts()
		{
			List<ContactViewModel> selectedPrincipals = new List<ContactViewModel>();

			if (this.PersonalContacts != null)
				selectedPrincipals.AddRange(this.PersonalContacts.Where(x => x.IsSelected));

			if (this.SharedContacts != null)
				selectedPrincipals.AddRange(this.SharedContacts.Where(x => x.IsSelected));

			if (this.DistributionGroups != null)
				selectedPrincipals.AddRange(this.DistributionGroups.Where(x => x.IsSelected));

			if (this.DeviceContacts != null)
				selectedPrincipals.AddRange(this.DeviceContacts.Where(x => x.IsSelected));

			return selectedPrincipals;
		}
		#endregion


        /// <summary>
        /// Starts as an empty collection, so a filter run before anything is assigned produces
        /// empty results. The setter compares by reference and raises a change only for a different
        /// instance.
        /// </summary>
        private ObservableCollection<ContactViewModel> _currentCollection = new ObservableCollection<ContactViewModel>();

		public ObservableCollection<ContactViewModel> CurrentCollection
		{
			get
			{
				return this._currentCollection;
			}
			set
			{
				if (this._currentCollection != value)
				{
					this._currentCollection = value;
					this.OnPropertyChanged("CurrentCollection");
				}
			}
		}
	}
}
