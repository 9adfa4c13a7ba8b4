using System;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Ui.Services;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Client.Windows.WPF.ViewModels;
using MeldaRix.Lorroro;
using MeldaRixServer;
using Xunit;
using Globals = MeldaRix.Client.Windows.Umt.Core.Globals;

namespace MeldaRix.Tests
{
    /// <summary>
    /// The GUI's services, set up once for the test run as App's InitApp does: the program's service
    /// register, the registered AppService with its sync config, and the UmtApp over it.
    /// </summary>
    public static class GuiStart
    {
        private sealed class Notifier : IMobileAppEventNotifer
        {
            public event EventHandler ApplicationLaunching, ApplicationActivated, ApplicationDeactivated, ApplicationClosing;
            public event EventHandler<ExceptionEventArgs> ApplicationUnhandledException;
        }

        /// <summary>
        /// Lazy runs this setup at most once, on the first read of App, so every test that touches
        /// App shares the same UmtApp and locator.
        /// </summary>
        private static readonly Lazy<UmtApp> app = new Lazy<UmtApp>(() =>
        {
            var locator = new ViewModelLocator(new UmtUiServiceRegister(), new WindowsClientViewModelProvider());
            // The provider is set before the next line resolves IAppService through
            // ServiceLocator.Current, so the instance comes from the locator built just above.
            ViewModelLocator.SetLocatorProvider(() => locator);
            var appService = ServiceLocator.Current.GetInstance<IAppService>();
            appService.SyncConfig = new SyncConfig(1);
            return new UmtApp(appService, new Notifier(), new WPFAppConfig(Globals.MeldaRixOAuthClientId, Globals.MeldaRixOAuthClientSecret,
                ConnectorGroups.KnownConnectors, false, "umt.exe", "UMT", "MeldaRix UMT - GUI", true));
        });

        public static UmtApp App => app.Value;

        /// <summary>Signs in to the stand-in as App does: password grant, then the API session id handed to the REST wrapper.</summary>
        public static async Task SignIn(MeldaRixServiceStandIn server, string password = "Passw0rd!")
        {
            // Login's result is asserted, so a false return fails here with an assertion error. A
            // rejected password instead surfaces as whatever exception Login throws, and
            // CoreServicesTests expects that to be OAuthErrorException.
            Assert.True(await App.Login(SFEnvironment.Environments[0], "acme", "admin@acme.test", password));
            var session = ((IMeldaRixClient)App.AppService.MeldaRixClient).Sessions.Get().Execute();
            ServiceLocator.Current.GetInstance<IMeldaRixApiWrapper>().Login(new Uri(server.BaseUrl).Authority, session.Id);
        }
    }

    /// <summary>
    /// Tests in the same named collection run one after another, since they share the process-wide
    /// service locator.
    /// </summary>
    [Collection("ServiceLocator")]
    public class ClientFrameworkTests
    {
        [Fact]
        public void GuiStartRegistersTheProgramsServices()
        {
            Assert.IsType<AppService>(GuiStart.App.AppService);
            // Assert.Same requires the app's service and the one the locator hands out to be a
            // single object, not two registrations.
            Assert.Same(GuiStart.App.AppService, ServiceLocator.Current.GetInstance<IAppService>());
            Assert.IsType<LocalUserService>(ServiceLocator.Current.GetInstance<ILocalUserService>());
            Assert.NotNull(ServiceLocator.Current.GetInstance<IActionService>());
            Assert.NotNull(Messenger.Current);
        }

        [Fact]
        public void CredentialsStoredAreReadBack()
        {
            // Reading App forces the one-time setup, which registers the credential store resolved
            // on the next line.
            _ = GuiStart.App;
            var store = ServiceLocator.Current.GetInstance<ICredentialStorageProvider>();
            var id = store.StoreOAuthToken(new OAuthToken { AccessToken = "abc", Subdomain = "acme" });
            Assert.Equal("abc", store.GetOAuthToken(id).AccessToken);
            // Storing with an existing id overwrites that entry: the second token, which has no
            // subdomain, replaces the first under the same id.
            store.StoreOAuthToken(new OAuthToken { AccessToken = "def" }, id);
            Assert.Equal("def", store.GetOAuthToken(id).AccessToken);
            store.DeleteCredentialById(id);
            // After deletion the store answers null for the id instead of throwing.
            Assert.Null(store.GetOAuthToken(id));
        }

        [Fact]
        public void RelayCommandHonoursItsPredicate()
        {
            var allowed = false;
            var runs = 0;
            var command = new RelayCommand(() => runs++, () => allowed);
            Assert.False(command.CanExecute());
            // Execute is called while the predicate is false, and the run count staying 0 shows
            // that the command checks the predicate itself.
            command.Execute();
            Assert.Equal(0, runs);
            allowed = true;
            Assert.True(command.CanExecute());
            command.Execute();
            Assert.Equal(1, runs);
        }
    }
}
