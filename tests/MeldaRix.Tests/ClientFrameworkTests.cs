using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.ViewModels.Services;
using Xunit;

namespace MeldaRix.Tests
{
    /// <summary>A service register as the programs write theirs, over the client framework's own services.</summary>
    public class TestServiceRegister : BaseServiceRegister
    {
        public override event EventHandler<EventArgs> NavigationServiceRegistered;
        protected override string GetVersionNumber() => "1.0";
        protected override string GetToolName() => "UMT";
        protected override string GetDefaultApiControlPlane() => "localhost";
        protected override void RegisterUIDispatcher(SimpleIoc ioc) => ioc.Register<IUIDispatcherService, DefaultUIDispatcherService>();
        protected override void RegisterConnectionService(SimpleIoc ioc) => ioc.Register<IConnectionService, ConnectionServiceStub>();
        protected override void RegisterClipboardService(SimpleIoc ioc) { }
        protected override void RegisterLoggingService(SimpleIoc ioc) => ioc.Register<Api.Client.Logging.ILogger, LoggerStub>();
        protected override void RegisterDownloadService(SimpleIoc ioc) { }
        protected override void RegisterAnalyticsService(SimpleIoc ioc) { }
        protected override void RegisterErrorReportingService(SimpleIoc ioc) { }
        protected override void RegisterReportingService(SimpleIoc ioc) => ioc.Register<IReportingService, ReportingServiceStub>();
        protected override void RegisterCoreAppService(SimpleIoc ioc)
        {
            ioc.Register<IAppService, AppService>();
            ioc.Register<ISettingsProvider, MemorySettings>();
            ioc.Register<ICryptoService, CryptoServiceStub>();
            ioc.Register<IEncryptionProvider, EncryptionProvider>();
            ioc.Register<ICredentialStorageProvider, CredentialStorageProvider>();
        }

        public static ViewModelLocator Install()
        {
            var locator = new ViewModelLocator(new TestServiceRegister());
            ViewModelLocator.SetLocatorProvider(() => locator);
            return locator;
        }
    }

    public class MemorySettings : Dictionary<string, object>, ISettingsProvider
    {
        public IEnumerable<string> Keys => base.Keys;
        public bool TryGetValue<T>(string key, out T value)
        {
            var found = base.TryGetValue(key, out object raw) && raw is T;
            value = found ? (T)raw : default(T);
            return found;
        }
        public void Add<T>(string key, T value) => this[key] = value;
        public new bool Remove(string key) => base.Remove(key);
        public void Save() { }
        public bool PauseTransfers { get; set; }
        public string LocalStorageRootDirectoryPath => System.IO.Path.GetTempPath();
    }

    [Collection("ServiceLocator")]
    public class ClientFrameworkTests
    {
        [Fact]
        public void LocatorBuiltFromServiceRegisterResolvesItsServices()
        {
            TestServiceRegister.Install();
            Assert.IsType<AppService>(ServiceLocator.Current.GetInstance<IAppService>());
            Assert.IsType<LocalUserService>(ServiceLocator.Current.GetInstance<ILocalUserService>());
            Assert.NotNull(ServiceLocator.Current.GetInstance<IActionService>());
            Assert.NotNull(Messenger.Current);
        }

        [Fact]
        public void CredentialsStoredAreReadBack()
        {
            TestServiceRegister.Install();
            var store = ServiceLocator.Current.GetInstance<ICredentialStorageProvider>();
            var id = store.StoreOAuthToken(new OAuthToken { AccessToken = "abc", Subdomain = "acme" });
            Assert.Equal("abc", store.GetOAuthToken(id).AccessToken);
            store.StoreOAuthToken(new OAuthToken { AccessToken = "def" }, id);
            Assert.Equal("def", store.GetOAuthToken(id).AccessToken);
            store.DeleteCredentialById(id);
            Assert.Null(store.GetOAuthToken(id));
        }

        [Fact]
        public void RelayCommandHonoursItsPredicate()
        {
            var allowed = false;
            var runs = 0;
            var command = new RelayCommand(() => runs++, () => allowed);
            Assert.False(command.CanExecute());
            command.Execute();
            Assert.Equal(0, runs);
            allowed = true;
            Assert.True(command.CanExecute());
            command.Execute();
            Assert.Equal(1, runs);
        }
    }
}
