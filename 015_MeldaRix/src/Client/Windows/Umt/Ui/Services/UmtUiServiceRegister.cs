/*
 * Supplies the registrations that the shared BaseServiceRegister asks for. Most are stub services.
 * Every registration goes through TryRegister, so anything already registered is kept. The core
 * step creates one data client and one AppService, each exposed under two interfaces. It also adds
 * factories that build the data, provider, action and proxy services from other registrations when
 * they are first resolved.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Core.Services.ErrorReporting;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels.Extensions;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Lorroro;
using UIDispatcherService = MeldaRix.Client.Windows.WPF.Services.UIDispatcherService;
using SettingsProvider = MeldaRix.Client.Windows.WPF.Services.SettingsProvider;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;

namespace MeldaRix.Client.Windows.Umt.Ui.Services
{
    /// <summary>
    /// Registers the services the GUI resolves through the service locator.
    /// </summary>
    public class UmtUiServiceRegister : BaseServiceRegister
    {
        public override event EventHandler<EventArgs> NavigationServiceRegistered;

        protected override string GetVersionNumber() => Globals.ToolVersion;

        /// <summary>
        /// The same name is used as the settings sub-folder.
        /// </summary>
        protected override string GetToolName() => "UMT";

        protected override string GetDefaultApiControlPlane() => SFEnvironment.CurrentEnvironment.ApiControlPlane;

        /// <summary>
        /// TryRegister leaves an existing registration in place, so an earlier registration of the
        /// same interface wins.
        /// </summary>
        protected override void RegisterUIDispatcher(SimpleIoc ioc) => ioc.TryRegister<IUIDispatcherService, UIDispatcherService>();

        protected override void RegisterConnectionService(SimpleIoc ioc) => ioc.TryRegister<IConnectionService, ConnectionServiceStub>();

        protected override void RegisterClipboardService(SimpleIoc ioc) => ioc.TryRegister<IClipboardService, ClipboardServiceStub>();

        protected override void RegisterLoggingService(SimpleIoc ioc)
        {
            ioc.TryRegister<ILogger, LoggerStub>();
            // SimpleIoc caches the instance a factory creates, so every later resolve of this
            // interface returns the same object.
            ioc.TryRegister<IUmtLoggingProvider>(() => new UmtLoggingProvider());
        }

        protected override void RegisterDownloadService(SimpleIoc ioc) => ioc.TryRegister<IDownloadService, DownloadServiceStub>();

        protected override void RegisterAnalyticsService(SimpleIoc ioc) => ioc.TryRegister<IAnalyticsService, MeldaRixAnalyticsServiceStub>();

        protected override void RegisterErrorReportingService(SimpleIoc ioc) => ioc.TryRegister<IErrorReportingService, ErrorReportingServiceStub>();

        protected override void RegisterReportingService(SimpleIoc ioc) => ioc.TryRegister<IReportingService, ReportingServiceStub>();

        protected override void RegisterCoreAppService(SimpleIoc ioc)
        {
            // The static path is set before the provider is registered, so the provider picks it
            // up when it is created.
            SettingsProvider.SubFolderPath = GetToolName();
            ioc.TryRegister<ISettingsProvider, SettingsProvider>();
            ioc.TryRegister<ICryptoService, CryptoServiceStub>();
            ioc.TryRegister<IEncryptionProvider, EncryptionProvider>();
            ioc.TryRegister<ICredentialStorageProvider, CredentialStorageProvider>();
            ioc.TryRegister<ICapabilityCacheService, CapabilityCacheService>();

            // The connection service never reports a change, so the client is put online here.
            var client = new MeldaRixDataClient("https://" + GetDefaultApiControlPlane() + "/", Configuration.Default(), ioc.GetInstance<IConnectionService>()) { IsOnline = true };
            // One client object is registered under both interfaces, so either resolve returns the
            // same instance and the same IsOnline state.
            ioc.TryRegister<IMeldaRixDataClient>(() => client);
            ioc.TryRegister<IMeldaRixClient>(() => client);

            var appService = new AppService();
            // Likewise, one AppService serves both IAppService and ICoreAppService.
            ioc.TryRegister<IAppService>(() => appService);
            ioc.TryRegister<ICoreAppService>(() => appService);

            ioc.TryRegister<IMeldaRixApiWrapper, MeldaRixRestApiWrapper>();
            // These factories resolve their dependencies only when first requested. Everything
            // they ask for has to be registered by then, or GetInstance throws.
            ioc.TryRegister<IMeldaRixDataService>(() => new MeldaRixDataService(ioc.GetInstance<IAppService>(), ioc.GetInstance<IUmtLoggingProvider>()));
            ioc.TryRegister<IMeldaRixDataProvider>(() => new MeldaRixDataProvider(ioc.GetInstance<IMeldaRixApiWrapper>(), ioc.GetInstance<IUmtLoggingProvider>()));
            ioc.TryRegister<IUserManagementActionService>(() => new UserManagementActionService(ioc.GetInstance<IAppService>(), ioc.GetInstance<IUmtLoggingProvider>(),
                ioc.GetInstance<IMeldaRixDataService>(), ioc.GetInstance<IMeldaRixDataProvider>()));
            // The delegate is passed instead of the value so that ProxyService reads the client's
            // current Configuration each time it calls it.
            ioc.TryRegister<IProxyService>(() => new ProxyService(ioc.GetInstance<IAppService>(), () => client.Configuration));
        }
    }
}
