/*
 * View-model base for sharing items with contacts. It holds the items being shared, the To and Cc
 * contacts, a message, the parent folder and that folder's capability service. Whenever the items
 * or the parent folder change, it works out which expiration choices the message options can
 * offer. LoadAsync resets the state, loads the shared message options, then sets the folder and
 * waits for its capabilities, and finally runs the subclass hook. Contact collection handlers
 * register each new contact's required-information state and unregister removed contacts from the
 * service locator.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using NullGuard;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Models;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Messages;
using MeldaRix.Client.ViewModels.Services;

#endregion

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// Abstract base for share screens. Subclasses can override InternalLoadAsync for extra
    /// loading, ContactsChanged to react to recipient changes, and UseParentExpiration to stop the
    /// parent folder from limiting expiration.
    /// </summary>
    public abstract class ShareBaseViewModel : SFViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing store for Contacts. The setter moves the collection-changed subscription from
        /// the old collection to the new one.
        /// </summary>
        private ObservableCollection<ContactViewModel> contacts;

        /// <summary>
        /// Capability service of the current Parent. It is replaced whenever Parent changes.
        /// </summary>
        private CapabilityService capabilities;

        private bool hasErrors;

        private string message;

        private Folder parent;

        private SendMessageOptionsViewModel messageOptions;

        /// <summary>
        /// Backing store for Items. Any change to the collection re-runs the expiration and
        /// capability checks.
        /// </summary>
        private ObservableCollection<Item> items;

        #endregion

        #region Constructors and Destructors

        protected ShareBaseViewModel(MeldaRix.Client.Services.IAppService appService)
            : base(appService)
        {
            this.Items = new ObservableCollection<Item>();
            this.Contacts = new ObservableCollection<ContactViewModel>();
            // CcContacts is created by its property initializer, which runs before this
            // constructor body, so it is safe to subscribe here.
            this.CcContacts.CollectionChanged += this.CcContacts_CollectionChanged;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Carbon-copy recipients. They get the same register and unregister handling as Contacts
        /// but do not call ContactsChanged.
        /// </summary>
        public ObservableCollection<ContactViewModel> CcContacts { get; } = new ObservableCollection<ContactViewModel>();

        [AllowNull]
        public CapabilityService? Capabilities
        {
            get
            {
                return this.capabilities;
            }

            set
            {
                // Notifies only when a different instance is assigned. Assigning the same service
                // again raises no change event.
                if (!ReferenceEquals(this.capabilities, value))
                {
                    this.capabilities = value;
                    this.OnPropertyChanged("Capabilities");
                }
            }
        }

        public bool HasErrors
        {
            get
            {
                return this.hasErrors;
            }

            set
            {
                if (this.hasErrors != value)
                {
                    this.hasErrors = value;
                    this.OnPropertyChanged("HasErrors");
                }
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                // A null value is stored as an empty string, so the Message = null call in Reset
                // leaves Message empty rather than null.
                this.Set(ref this.message, value ?? string.Empty);
            }
        }

        [AllowNull]
        public Folder? Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                // Set returns true only when the value actually changed, so reassigning the same
                // folder does not rebuild capabilities.
                if (this.Set(ref this.parent, value))
                {
                    this.UpdateExpirationOptions();
                    // Also raises a change for the old ParentFolder alias, so bindings to that
                    // name keep refreshing.
                    this.RaisePropertyChanged("ParentFolder");

                    if (value == null)
                    {
                        this.Capabilities = null;
                    }
                    else
                    {
                        CapabilityService newCapabilities = CapabilityFactory.GetInstance(this.AppService, value);
                        // The load is started but not awaited. Capabilities is assigned at once,
                        // while its data may still be loading.
                        newCapabilities.LoadAsync().Forget();

                        this.Capabilities = newCapabilities;
                    }
                }
            }
        }

        /// <summary>
        /// Alias of Parent. Because the error flag is true, any compiled use of it fails to build.
        /// </summary>
        [AllowNull]
        [Obsolete("This just returns the Parent property. Use that one instead.", true)]
        public Folder ParentFolder
        {
            get
            {
                return this.Parent;
            }

            set
            {
                this.Parent = value;
            }
        }

        /// <summary>
        /// When a subclass returns false, UpdateExpirationOptions ignores the parent folder for
        /// both the file-box check and the folder's expiration limit.
        /// </summary>
        protected internal virtual bool UseParentExpiration
        {
            get
            {
                return true;
            }
        }

        public SendMessageOptionsViewModel? MessageOptions
        {
            get
            {
                return this.messageOptions;
            }

            set
            {
                if (!ReferenceEquals(this.messageOptions, value))
                {
                    this.messageOptions = value;
                    this.OnPropertyChanged("MessageOptions");
                }
            }
        }

        public ObservableCollection<Item> Items
        {
            get
            {
                return this.items;
            }

            set
            {
                // Detaches from the old collection so that a replaced collection stops triggering
                // expiration updates.
                if (this.items != null)
                {
                    this.items.CollectionChanged -= this.Items_CollectionChanged;
                }

                if (value != null)
                {
                    // If already subscribed, will not subscribe twice
                    value.CollectionChanged -= this.Items_CollectionChanged;

                    // Now subscribe
                    value.CollectionChanged += this.Items_CollectionChanged;
                }

                // The new collection is subscribed before Set runs, so it is already observed when
                // the expiration options are recomputed.
                if (this.Set(ref this.items, value))
                {
                    this.UpdateExpirationOptions();
                }
            }
        }
        #endregion

        #region Properties

        public ObservableCollection<ContactViewModel>? Contacts
        {
            get
            {
                return this.contacts;
            }

            set
            {
                if (this.Contacts != null)
                {
                    this.Contacts.CollectionChanged -= this.Contacts_CollectionChanged;
                }

                if (value != null)
                {
                    // If already subscribed, will not subscribe twice
                    value.CollectionChanged -= this.Contacts_CollectionChanged;

                    // Now subscribe
                    value.CollectionChanged += this.Contacts_CollectionChanged;
                }

                if (this.Set(ref this.contacts, value))
                {
                    // Replacing the whole collection raises no CollectionChanged event, so the
                    // ContactsChanged hook is called here directly.
                    this.ContactsChanged();
                }
            }
        }
        #endregion

        #region Public Methods and Operators

        public override void Reset()
        {
            base.Reset();

            // ObservableCollection.Clear raises a Reset event with no OldItems, so the collection
            // handlers cannot unregister the cleared contacts. That is why every To and Cc contact
            // is unregistered from the locator before the collections are cleared.
            foreach (ContactViewModel contactViewModel in this.Contacts.Concat(this.CcContacts))
            {
                ServiceLocator.Current.Unregister<ContactViewModel>(contactViewModel.Key);
            }

            this.Items?.Clear();
            this.Contacts.Clear();
            this.CcContacts.Clear();
            this.Message = null;
        }

        [Interceptor]
        public virtual Boolean AddContact(ContactViewModel contactViewModel)
        {
            // A contact is a duplicate when its ViewModelId matches one already in Contacts. A
            // duplicate returns false and does not call ContactsChanged.
            if (this.IsContactAlreadyAdded(contactViewModel))
            {
                return false;
            }

            this.Contacts.Add(contactViewModel);
            // ContactsChanged ends up running twice for one Add: once from the Contacts collection
            // handler and once here.
            this.ContactsChanged();
            return true;
        }

        [Interceptor]
        public async Task<IEnumerable<ContactViewModel>?> FilterContacts(string? contactFilter, int skip = 0, int top = 50)
        {
            // Stays null unless the delegate assigns it, so if the contact lookup does not
            // complete, the caller receives null.
            List<ContactViewModel>? contacts = null;

            await SafeActionExecute(
                            async () =>
                            {
                                // Passes skip and top through for paging. By default that is the
                                // first 50 matches for the filter text.
                                contacts =
                                    (await
                                        ServiceLocator.Current.GetInstance<IContactService>()
                                            .GetAllContactsAsync(contactFilter, skip, top)
                                            .ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                                            .ToList();
                            },
                            ShareBaseBreadcrumb.FilterContacts)
                            .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            return contacts;
        }

        [Interceptor]
        public async Task LoadAsync(Folder? parentFolder)
        {
            // IsBusy is cleared in the finally block even if a step throws. IsLoaded stays false
            // after a failure because it was reset before the steps ran.
            this.IsBusy = true;
            try
            {
                this.IsLoaded = false;
                this.Reset();

                // Message options must be in place before Parent is set. Otherwise the
                // UpdateExpirationOptions call made by the Parent setter would return early.
                this.MessageOptions = ViewModelLocator.Current.SendMessageOptions;
                await this.MessageOptions.LoadAsync();

                // Check expiration options that will show on message page
                this.UpdateExpirationOptions();

                this.Parent = parentFolder;
                if (this.Parent != null)
                {
                    // The Parent setter has already started a non-awaited capability load. This
                    // creates another instance and awaits it, so capabilities are loaded before
                    // InternalLoadAsync runs.
                    this.Capabilities = CapabilityFactory.GetInstance(this.AppService, this.Parent);
                    await this.Capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                await this.InternalLoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // IsLoaded is set only on success. IsBusy is always cleared below.
                this.IsLoaded = true;
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Updates the available expiration options
        /// </summary>
        #endregion
        #region Methods
        public void UpdateExpirationOptions()
        {
            // Without message options there is nowhere to store the results, so nothing is
            // computed.
            if (this.MessageOptions == null)
            {
                return;
            }

            Folder? parentFolder = this.UseParentExpiration ? this.Parent : null;

            // Expiration settings can be saved only when Items exists, no item lies in a file box,
            // and the effective parent folder is not one.
            this.MessageOptions.SaveExpirationOptions = this.Items != null && !this.Items.Any(i => i.Parent.IsFileBox()) &&
                                                        !parentFolder.IsFileBox();

            int maxExpirationDays =
                this.AppService.CurrentUser?.Account?.Preferences?.ShareIDMaxExpirationDays ?? 366;

            // Items whose expiration is unset default to DateTime.MaxValue, so the year-9999
            // filter skips them along with any item dated in that year.
            List<Item> itemsWithExpiration = this.Items?.Where(i => i.ExpirationDate.GetValueOrDefault(DateTime.MaxValue).Year < 9999)
                .ToList();
            if (!itemsWithExpiration.IsNullOrEmpty())
            {
                // TimeSpan.Days truncates, so an item expiring in 10.9 days counts as 10. The
                // earliest-expiring item wins: with items at 10 and 40 days, the remaining
                // expiration is 10.
                int remainingExpiration =
                    itemsWithExpiration.Select(i => (i.ExpirationDate.GetValueOrDefault() - DateTime.Now).Days)
                        .Min();
                // The limit is lowered to the item limit when the limit is unlimited or larger.
                // For example, a limit of 366 and an item at 10 days gives 10.
                if (maxExpirationDays == -1 || maxExpirationDays > remainingExpiration)
                {
                    maxExpirationDays = remainingExpiration;
                }
            }

            // A folder with no expiration limit is represented as -1. A folder limit of 5 would
            // lower a current maximum of 10 to 5.
            int remainingExpirationFolder = parentFolder?.ExpirationDays ?? -1;
            if (remainingExpirationFolder != -1)
            {
                if (maxExpirationDays == -1 || maxExpirationDays > remainingExpirationFolder)
                {
                    maxExpirationDays = remainingExpirationFolder;
                }
            }

            Tuple<IEnumerable<ShareExpiration>, ShareExpiration> availableOptions =
                ShareExpiration.GetExpirationOptions(maxExpirationDays);
            List<ShareExpiration> lstAvailableOptions = availableOptions.Item1.ToList();

            // Syncs the bound collection with the new list rather than replacing it, so bindings
            // keep the same collection instance.
            this.MessageOptions.ExpirationOptions.SyncWith(lstAvailableOptions);

            // The current choice is kept if an option with the same day count is still offered.
            // Otherwise the default returned alongside the list is selected, for example when 30
            // days was chosen but the limit has dropped to 10.
            if (this.MessageOptions.SelectedExpirationOption == null ||
                lstAvailableOptions.All(i => i.ExpirationDays != this.MessageOptions.SelectedExpirationOption.ExpirationDays))
            {
                this.MessageOptions.SelectedExpirationOption = availableOptions.Item2;
            }
        }

        [Interceptor]
        protected DateTime GetExpirationDate(int expirationDays)
        {
            // The Never option maps to DateTime.MaxValue. Any other count is added to the current
            // local time, so 7 gives the same time one week from now.
            if (expirationDays == ShareExpiration.Never.ExpirationDays)
            {
                return DateTime.MaxValue;
            }

            return DateTime.Now.AddDays(expirationDays);
        }

        [Interceptor]
        protected async Task<Uri> GetParentUri()
        {
            // The first item's parent is used when it is a Folder; otherwise the Parent property
            // is used.
            Folder folder = this.Items.FirstOrDefault()?.Parent as Folder ?? this.Parent;

            // A folder without remote children is addressed by its own url.
            if (!folder.HasRemoteChildren.GetValueOrDefault())
            {
                return folder.url;
            }

            if (folder.Redirection == null)
            {
                // The Redirection link is not loaded yet, so the folder is fetched again with that
                // navigation expanded.
                folder = (Folder)await this.AppService.MeldaRixClient.Items
                                     .Get(folder.GetObjectUri(true), false)
                                     .Expand("Redirection")
                                     .ExecuteAsync()
                                     .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // Falls back to the folder's own url when there is still no redirection.
            return folder.Redirection?.Uri ?? folder.url;
        }

        protected bool IsContactAlreadyAdded(ContactViewModel contactViewModel)
        {
            return this.Contacts.Any(x => x.ViewModelId() == contactViewModel.ViewModelId());
        }

        protected virtual Task InternalLoadAsync()
        {
            // Default hook that completes immediately. Subclasses override it to load their own
            // data at the end of LoadAsync.
            return Task.FromResult(0);
        }

        protected virtual void ContactsChanged()
        {
        }

        private void Contacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Newly added contacts recompute whether their required information is complete, for
            // example right after AddContact.
            if (e.NewItems != null)
            {
                foreach (ContactViewModel newContactViewModel in e.NewItems.Cast<ContactViewModel>())
                {
                    newContactViewModel.ComputeRequiredInformationComplete();
                }
            }

            if (e.OldItems != null)
            {
                // Removed contacts are unregistered from the service locator by their Key,
                // matching what Reset does for cleared collections.
                foreach (ContactViewModel newContactViewModel in e.OldItems.Cast<ContactViewModel>())
                {
                    ServiceLocator.Current.Unregister<ContactViewModel>(newContactViewModel.Key);
                }
            }

            // Runs on every change to the collection, including Clear.
            this.ContactsChanged();
        }

        private void CcContacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ContactViewModel newContactViewModel in e.NewItems.Cast<ContactViewModel>())
                {
                    newContactViewModel.ComputeRequiredInformationComplete();
                }
            }

            if (e.OldItems != null)
            {
                foreach (ContactViewModel newContactViewModel in e.OldItems.Cast<ContactViewModel>())
                {
                    ServiceLocator.Current.Unregister<ContactViewModel>(newContactViewModel.Key);
                }
            }
        }

        private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the item list can change the earliest item expiration or whether an
            // item lies in a file box.
            this.UpdateExpirationOptions();

            if (this.MessageOptions != null)
            {
                // Show checkbox when there are no items or any of the selected items supports overwriting downloaded access rights
                this.MessageOptions.SupportsFileVersioning = this.Items.IsNullOrEmpty() ||
                                                             this.Items.Select(CapabilityService.GetCapabilities)
                                                                 .Any(
                                                                     i =>
                                                                     i.ContainsKey(
                                                                         CapabilityName.OverwriteDownloadedAccessRight));

                // Same rule as above for the access-rights capability: it is true for an empty or
                // null list, or when any item's capabilities contain the key.
                this.MessageOptions.HasAccessRightsCapability = this.Items.IsNullOrEmpty() ||
                                                                this.Items.Select(CapabilityService.GetCapabilities)
                                                                    .Any(
                                                                        i =>
                                                                        i.ContainsKey(
                                                                            CapabilityName.AccessRightsCapability));
            }
        }
        #endregion
    }
}
