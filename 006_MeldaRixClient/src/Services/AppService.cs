/*
 * Gives callers one access point to the application's services, implementing both IAppService and
 * ICoreAppService on one object. Nearly every property resolves its service from
 * ServiceLocator.Current on each read, so nothing is cached and a registration changed later is
 * picked up on the next access. The only state the class keeps is the current user, the sync and
 * app configuration, and a lazily created message proxy. Explicit interface implementations route
 * IAppService callers to other registrations where the two interfaces expect differently typed
 * members under one name.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.ViewModels.Services;

namespace MeldaRix.Client.Services
{
    public class AppService : IAppService, ICoreAppService
    {
        /// <summary>
        /// Backing field for MessageProxy; stays null until the first read creates the instance.
        /// </summary>
        private IMessageProxy messageProxy;

        /// <summary>
        /// Plain settable state shared by every holder of this instance; the obsolete getter and
        /// setter below read and write this same property.
        /// </summary>
        public User CurrentUser { get; set; } 

        [System.Obsolete("Use the property CurrentUser instead")]
        public User GetCurrentUser()
        {
            return CurrentUser;
        }

        [System.Obsolete("Use the property CurrentUser instead")]
        public void SetCurrentUser(User user)
        {
            CurrentUser = user;
        }
        /// <summary>
        /// Resolved on every read rather than held in a field, so two reads may return different
        /// objects if the container does not hand out a single instance.
        /// </summary>
        public IItemService ItemService
        {
            get { return ServiceLocator.Current.GetInstance<IItemService>(); }
        }

        public ILocalUserService LocalUserDataService
        {
            get { return ServiceLocator.Current.GetInstance<ILocalUserService>(); }
        }

        public INavigationService NavigationService
        {
            get { return ServiceLocator.Current.GetInstance<INavigationService>(); }
        }

        public IConnectionService ConnectionService
        {
            get { return ServiceLocator.Current.GetInstance<IConnectionService>(); }
        }

        public ILogger LoggingService
        {
            get { return ServiceLocator.Current.GetInstance<ILogger>(); }
        }

        public IReportingService ReportingService
        {
            get { return ServiceLocator.Current.GetInstance<IReportingService>(); }
        }
        
        public IUIDispatcherService DispatcherService
        {
            get { return ServiceLocator.Current.GetInstance<IUIDispatcherService>(); }
        }

        public IContactService ContactService
        {
            get { return ServiceLocator.Current.GetInstance<IContactService>(); }
        }

        public IClipboardService ClipboardService
        {
            get { return ServiceLocator.Current.GetInstance<IClipboardService>(); }
        }

        public IDownloadService DownloadService
        {
            get { return ServiceLocator.Current.GetInstance<IDownloadService>(); }
        }
        
        [NotNull]
        public IMeldaRixClient MeldaRixClient
        {
            get { return ServiceLocator.Current.GetInstance<IMeldaRixClient>(); }
        }

        /// <summary>
        /// Explicit implementation for IAppService. Callers through that interface get the
        /// IMeldaRixDataClient registration, not the IMeldaRixClient returned by the public property.
        /// </summary>
        IMeldaRixDataClient IAppService.MeldaRixClient
        {
            get { return ServiceLocator.Current.GetInstance<IMeldaRixDataClient>(); }
        }

        public ILocalStorageService LocalStorageService
        {
            get { return ServiceLocator.Current.GetInstance<ILocalStorageService>(); }
        }

        /// <summary>
        /// IAppService callers get the IMobileLocalStorageService registration, while the public
        /// property returns ILocalStorageService.
        /// </summary>
        IMobileLocalStorageService IAppService.LocalStorageService
        {
            get { return ServiceLocator.Current.GetInstance<IMobileLocalStorageService>(); }
        }

        public ISettingsProvider Settings
        {
            get { return ServiceLocator.Current.GetInstance<ISettingsProvider>(); }
        }

        public IMessageProxy MessageProxy
        {
            // Creates one MessageProxy on first access and reuses it for this instance afterwards,
            // without going through the service locator.
            get { return messageProxy ?? (messageProxy = new MessageProxy()); }
        }

        public IFileInfoService FileInfo
        {
            get
            {
                // When no IFileInfoService is registered, a fresh FileInfoServiceStub is returned
                // on each read instead of failing, so callers get an object either way.
                if (ServiceLocator.Current.IsRegistered<IFileInfoService>())
                    return ServiceLocator.Current.GetInstance<IFileInfoService>();
                else
                    return new FileInfoServiceStub();
            }
        }

        public SyncConfig SyncConfig { get; set; }

        public AppConfig Config { get; set; }
    }
}
