/*
 * Gives each locator instance its own SimpleIoc container and messenger, while the provider list
 * and the factory behind Current are static and shared by all instances. The constructor adds the
 * built-in provider and any passed in, then fills the container through Reset, which registers
 * services first and then the view models of each provider. Current calls the factory set by
 * SetLocatorProvider, and the static Messenger and ServiceLocator classes read through it. Getters
 * resolve view models from the container, either keyed by a stream URI, id or item URI so each key
 * gets its own instance, or unkeyed for the shared default instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using NullGuardEx;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.ViewModels.Exceptions;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Client.Services;
using Enumerable = System.Linq.Enumerable;
using FileItem = MeldaRix.Api.Client.Models.Item;
using GalaSoft.MvvmLight.Ioc;

namespace MeldaRix.Client.ViewModels
{
    public class ViewModelLocator
    {
        /// <summary>
        /// All of the VM providers to be registered with the Service Locator. This list will be preserved across view model locators.
        /// </summary>
        private static readonly List<IViewModelProvider> ViewModelProviders = new List<IViewModelProvider>();
        
        /// <summary>
        /// Set this to a provider for a specific instance -- otherwise will throw an exception
        /// </summary>
        private static Func<ViewModelLocator> locatorFactory;

        /// <summary>
        /// Fills the container with services on each Reset. If it is null, only view models are
        /// registered.
        /// </summary>
        public readonly IServiceRegister ServiceRegister;

        /// <summary>
        /// Whatever factory is set here decides which locator Current, Messenger.Current and
        /// ServiceLocator.Current return.
        /// </summary>
        public static void SetLocatorProvider(Func<ViewModelLocator> factory)
        {
            locatorFactory = factory;
        }

        /// <summary>
        /// Since we're binding statically, each ViewModel that inherits from SFViewModelBase makes a call to this property's GET method.
        /// Therefore, make sure that we ONLY have one instance of the VieModelLocator.
        /// </summary>
        public static ViewModelLocator Current
        {
            get
            {
                // Throws until a factory has been set.
                if (locatorFactory is null)
                    throw new NullViewModelLocatorException();

                // Evaluated through the factory on every access rather than cached.
                return locatorFactory();
            }
        }

        /// <summary>
        /// Each locator has its own container, which Reset empties and refills rather than
        /// replaces.
        /// </summary>
        internal SimpleIoc ServiceLocator = new SimpleIoc();
        
        /// <summary>
        /// Replaced on every Reset, so anyone holding the previous instance no longer shares a
        /// messenger with the locator.
        /// </summary>
        internal IMessenger MessengerInstance = new GalaSoft.MvvmLight.Messaging.Messenger();

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator(IServiceRegister serviceRegister, params IViewModelProvider[] providers)
        {
            // Providers go into the static list, which drops duplicates by type, so a provider
            // type added by an earlier locator keeps its first instance and the one passed here is
            // ignored.
            AddViewModelProvider(new ViewModelProvider());

            if (providers != null)
            {
                foreach (var provider in providers)
                {
                    AddViewModelProvider(provider);
                }
            }

            ServiceRegister = serviceRegister;
            
            // Initialize our services & messenger & view models. We need to preserve the old locator
            // provider factory otherwise our instances will get double-registered.
            var oldFactory = locatorFactory;

            // Points Current at this instance for the duration of Reset, so anything that reads
            // Current while services and view models are registered sees this locator.
            SetLocatorProvider(() => this);
            Reset();

            // Restores the previous factory, so constructing a locator does not by itself make it
            // Current; if no factory was set before, Current still throws afterwards.
            SetLocatorProvider(oldFactory);
        }

        /// <summary>
        /// Resets everything in the view model locator, which may include removing registered view models, override locators, etc
        /// <para/>
        /// Used in iOS to reset all viewmodels/locators during device sleep/resume (to account for app resume)
        /// </summary>
        public void Reset()
        {
            // Drops all registrations and created instances, so every reset registers into an
            // empty container.
            ServiceLocator.Reset();

            MessengerInstance = new GalaSoft.MvvmLight.Messaging.Messenger();

            // Register our services.
            ServiceRegister?.RegisterServices(ServiceLocator);
            
            // Providers run in the order they were added; when the list was empty before the first
            // locator was built, the built-in provider runs first.
            foreach (var provider in ViewModelProviders)
            {
                provider.RegisterViewModels(ServiceLocator);
            }
        }
        
        /// <summary>
        /// Each VM Locator instance needs to supply view model providers. 
        /// They exist statically so that they can persist across app resumes on iOS.
        /// </summary>
        public static void AddViewModelProvider(IViewModelProvider provider)
        {
            // Prevent duplicates
            if (ViewModelProviders.Any(t => t.GetType() == provider.GetType()))
                return;

            // Only the first provider of each concrete type is kept. Changes to the list take
            // effect only at the next Reset, because registration happens there.
            ViewModelProviders.Add(provider);
        }
        
        /// <summary>
        /// Matches the exact runtime type T, not subclasses. The removal takes effect on the next
        /// Reset.
        /// </summary>
        public static void RemoveViewModelProvider<T>()
        {
            for (var i = 0; i < ViewModelProviders.Count; i++)
            {
                if (ViewModelProviders[i].GetType() == typeof(T))
                    ViewModelProviders.RemoveAt(i--);
            }
        }

        public static void ClearProviders()
        {
            // Empties the list shared by all locators. The built-in provider comes back only when
            // another locator is constructed.
            ViewModelProviders.Clear();
        }

        public void UnregisterItemViewModel(Uri streamUri)
        {
            UnregisterItemViewModel(streamUri.ToString());
        }

        public void UnregisterItemViewModel(string streamUri)
        {
            // Resets the view model only if one was already created, because fetching it by key
            // would otherwise create one just to discard it.
            if (ServiceLocator.ContainsCreated<ItemViewModel>(streamUri))
            {
                GetItemViewModel(streamUri).Reset();
            }

            // Removes the keyed instance, so the next lookup with this key builds a fresh view
            // model.
            ServiceLocator.Unregister<ItemViewModel>(streamUri);
        }
        
        public bool IsFolderViewModelRegistered(Uri streamUri)
        {
            // Looks for an already created instance under the key rather than for a registration
            // of the type, and never creates one.
            return ServiceLocator.ContainsCreated<FolderViewModel>(streamUri.ToString());
        }
        
        [NotNull]
        public FolderViewModel GetFolderViewModel(Uri streamUri)
        {
            // Keyed lookup: the first call for a URI creates the instance, and later calls with
            // the same URI text return that same instance.
            return ServiceLocator.GetInstance<FolderViewModel>(streamUri.ToString());
        }

        /// <summary>
        /// GetFolderViewModel throws an exception if the view model isn't registered
        /// use this instead to perform a Try check.
        /// </summary>
        public bool TryGetFolderViewModel(Uri streamUri, out FolderViewModel viewModel)
        {
            if (IsFolderViewModelRegistered(streamUri))
            {
                viewModel = GetFolderViewModel(streamUri);
                return true;
            }

            viewModel = null;
            return false;
        }
        
        [NotNull]
        public ItemViewModel GetItemViewModel(Uri streamUri)
        {
            return GetItemViewModel(streamUri.ToString());
        }

        [NotNull]
        public ItemViewModel GetItemViewModel(string streamUri)
        {
            return ServiceLocator.GetInstance<ItemViewModel>(streamUri);
        }

        public CheckInViewModel GetCheckInViewModel(string fileUri)
        {
            return ServiceLocator.GetInstance<CheckInViewModel>(fileUri);
        }

        [NotNull]
        public ContactViewModel GetContactViewModel(string id)
        {
            // Registers the type on demand in the Current locator's container, so a keyed lookup
            // works even if no provider registered ContactViewModel.
            if (!Current.ServiceLocator.IsRegistered<ContactViewModel>())
            {
                Current.ServiceLocator.Register<ContactViewModel>();
            }

            return ServiceLocator.GetInstance<ContactViewModel>(id);
        }

        public ContactViewModel GetContactViewModel(Contact contact)
        {
            if (!Current.ServiceLocator.IsRegistered<ContactViewModel>())
            {
                Current.ServiceLocator.Register<ContactViewModel>();
            }

            // The same id always yields the same view model, and its Contact is overwritten with
            // the contact passed in on each call.
            var contactVM = Current.ServiceLocator.GetInstance<ContactViewModel>(contact.Id);
            contactVM.Contact = contact;
            return contactVM;
        }

        public AccessControlViewModel GetAccessControlViewModel(string accessControlId)
        {
            if (!Current.ServiceLocator.IsRegistered<AccessControlViewModel>())
            {
                Current.ServiceLocator.Register<AccessControlViewModel>();
            }
            return Current.ServiceLocator.GetInstance<AccessControlViewModel>(accessControlId);
        }

        public SearchResultViewModel GetSearchResult(SearchResult searchResult)
        {
            // Keyed by the result's item id, so results that point at the same item share one view
            // model.
            return ServiceLocator.GetInstance<SearchResultViewModel>(searchResult.ItemID);
        }

        public void Unregister<T>([CheckNull] string key)
            where T : class
        {
            if (key is null)
                throw new ArgumentNullException(nameof(key), "[NullGuardEx] key is null.");

            // Removes the keyed instance from the container of the Current locator.
            Current.ServiceLocator.Unregister<T>(key);
        }
        
        /// <summary>
        /// Retrieves an ItemViewModel (if one doesn't exist, it is created)
        /// </summary>
        [NotNull]
        public ItemViewModel GetItemViewModel(FileItem item)
        {
            // Keys by the item's object URI built as a root folder, so this method,
            // TryGetItemViewModel and string-keyed lookups with the same URI text share one
            // instance.
            var itemUri = item.GetObjectUri(asRootFolder: true);

            return ServiceLocator.GetInstance<ItemViewModel>(itemUri.ToString());
        }

        /// <summary>
        /// GetItemViewModel throws an exception if the item isn't registered
        /// use this instead to perform a Try check.
        /// </summary>
        public bool TryGetItemViewModel(FileItem item, out ItemViewModel viewModel)
        {
            var itemUri = item.GetObjectUri(asRootFolder: true);

            // Checks for an existing instance first, because fetching by key would create one.
            if (ServiceLocator.ContainsCreated<ItemViewModel>(itemUri.ToString()))
            {
                viewModel = GetItemViewModel(item);
                return true;
            }

            viewModel = null;
            return false;
        }

        public DefaultViewModel GetDefaultViewModel(string id)
        {
            // DefaultViewModel is not in the built-in provider, so it is registered here on first
            // use.
            if (!ServiceLocator.IsRegistered<DefaultViewModel>())
            {
                ServiceLocator.Register<DefaultViewModel>();
            }

            return ServiceLocator.GetInstance<DefaultViewModel>(id);
        }

        // Deprecated view models
        public ContactViewModel Contact
        {
            // These properties resolve the unkeyed default instance, which is separate from any
            // keyed instance of the same type.
            get { return ServiceLocator.GetInstance<ContactViewModel>(); }
        }

        public FolderViewModel Folder
        {
            get { return ServiceLocator.GetInstance<FolderViewModel>();}
        }

        public ItemViewModel Item
        {
            get { return ServiceLocator.GetInstance<ItemViewModel>(); }
        }

        public CreateFolderViewModel CreateFolder
        {
            get { return ServiceLocator.GetInstance<CreateFolderViewModel>(); }
        }

        public RequestItemsViewModel RequestItems
        {
            get { return ServiceLocator.GetInstance<RequestItemsViewModel>(); }
        }

        public SendItemsViewModel SendItems
        {
            get { return ServiceLocator.GetInstance<SendItemsViewModel>(); }
        }

        public SearchResultsViewModel SearchResults
        {
            get { return ServiceLocator.GetInstance<SearchResultsViewModel>(); }
        }

        public AppLoadingViewModel AppLoading
        {
            get { return ServiceLocator.GetInstance<AppLoadingViewModel>(); }
        }

        public UploadViewModel Upload
        {
            get { return ServiceLocator.GetInstance<UploadViewModel>(); }
        }

        public UploadMediaViewModel UploadMedia
        {
            get { return ServiceLocator.GetInstance<UploadMediaViewModel>(); }
        }

        public SelectFolderViewModel SelectFolder
        {
            get { return ServiceLocator.GetInstance<SelectFolderViewModel>(); }
        }

        public AddressBookViewModel AddressBook
        {
            get { return ServiceLocator.GetInstance<AddressBookViewModel>(); }
        }
        
        public AddToFolderViewModel AddToFolder
        {
            get { return ServiceLocator.GetInstance<AddToFolderViewModel>(); }
        }

        public SendMessageOptionsViewModel DefaultSendMessageOptions
        {
            get { return ServiceLocator.GetInstance<SendMessageOptionsViewModel>(); }
        }

        public SendMessageOptionsViewModel SendMessageOptions
        {
            // The 'changed' key gives a second instance alongside the unkeyed default returned by
            // DefaultSendMessageOptions.
            get { return ServiceLocator.GetInstance<SendMessageOptionsViewModel>("changed"); }
        }

        public TransfersViewModel Transfers
        {
            get { return ServiceLocator.GetInstance<TransfersViewModel>(); }
        }

        public TransferViewModel GetTransferViewModel(string id)
        {
            // Keyed by transfer id, so each new id creates its own view model.
            return ServiceLocator.GetInstance<TransferViewModel>(id);
        }

        public static MenuOption QueueMenuOption => MenuOption.Queue;

        public static MenuViewModel GetMenuViewModel(string id)
        {
            // Static members resolve through ServiceLocator.Current, that is, from whichever
            // locator the factory returns rather than from a particular instance.
            if (!MeldaRix.Client.ViewModels.ServiceLocator.Current.IsRegistered<MenuViewModel>())
            {
                MeldaRix.Client.ViewModels.ServiceLocator.Current.Register<MenuViewModel>();
            }

            return MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<MenuViewModel>(id);
        }

        /// <summary>
        /// Unkeyed default instance, separate from the keyed ones returned by GetMenuViewModel.
        /// </summary>
        public static MenuViewModel Menu => MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<MenuViewModel>();

        public static SettingsViewModel Settings => MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<SettingsViewModel>();

        public static AboutViewModel About => MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<AboutViewModel>();

        public static OfflineModeViewModel OfflineMode => MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<OfflineModeViewModel>();
        
        public static UserAuthenticationViewModel UserAuthentication => MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<UserAuthenticationViewModel>();
        
        public static AccountsViewModel Accounts => MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<AccountsViewModel>();
    }
}
