using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.Windows.WPF;
using MeldaRixServer;
using Xunit;

namespace MeldaRix.Tests
{
    [Collection("MeldaRix service stand-in")]
    public class WindowsAppLoginTests
    {
        private sealed class Notifier : IMobileAppEventNotifer
        {
            public event EventHandler ApplicationLaunching, ApplicationActivated, ApplicationDeactivated, ApplicationClosing;
            public event EventHandler<ExceptionEventArgs> ApplicationUnhandledException;
        }

        private sealed class TestAppService : IAppService
        {
            public IMeldaRixClient Client;
            IMeldaRixClient ICoreAppService.MeldaRixClient => Client;
            IMeldaRixDataClient IAppService.MeldaRixClient => null;
            public IConnectionService ConnectionService => null;
            public ILogger LoggingService => null;
            public IReportingService ReportingService => null;
            public IUIDispatcherService DispatcherService => null;
            public IClipboardService ClipboardService => null;
            public IDownloadService DownloadService => null;
            public User CurrentUser { get; set; }
            public AppConfig Config { get; set; }
            public IMobileLocalStorageService LocalStorageService => null;
            public IItemService ItemService => null;
            public ILocalUserService LocalUserDataService => null;
            public ISettingsProvider Settings => null;
            public IMessageProxy MessageProxy => null;
            public IFileInfoService FileInfo => null;
            public SyncConfig SyncConfig { get; set; }
        }

        /// <summary>
        /// Starts the service stand-in, points the API client at it and signs in with a password grant.
        /// </summary>
        private static async Task Run(string password, Func<WindowsApp, TestAppService, Func<Task<bool>>, Task> check)
        {
            using (var server = new MeldaRixServiceStandIn(LocalListener.FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")))
            {
                server.Start();
                Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", server.BaseUrl);
                try
                {
                    var appService = new TestAppService { Client = new MeldaRixClient("https://secure.meldarix.com/sf/v3/") };
                    var app = new WindowsApp(appService, new Notifier(), new WPFAppConfig("id", "secret", null, false, "umt.exe", "UMT", "UMT", true));
                    await check(app, appService, async () => await app.LoginAsync(
                        await new OAuthService(appService.Client, "id", "secret").PasswordGrantAsync("admin@acme.test", password, "acme", "meldarix.com")));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", null);
                }
            }
        }

        [Fact]
        public Task RightPasswordSignsInAndSetsCurrentUserAndLogoutClearsIt() => Run("Passw0rd!", async (app, appService, login) =>
        {
            bool? finished = null;
            app.LoginFinished += (s, e) => finished = e.Success;

            Assert.True(await login());

            Assert.True(finished);
            var user = Assert.IsAssignableFrom<ILocalUser>(appService.CurrentUser);
            Assert.Equal("usr0001", appService.CurrentUser.Id);
            Assert.Equal("admin@acme.test", appService.CurrentUser.Email);
            Assert.Equal("acme", user.Subdomain);
            Assert.Equal("meldarix.com", user.AppControlPlane);
            Assert.Equal("meldarix.com", user.ApiControlPlane);
            Assert.NotNull(user.OAuthToken?.AccessToken);

            await app.LogoutCurrentUserAsync();
            Assert.Null(appService.CurrentUser);
            Assert.False(appService.Client.HasCredentials(user.OAuthToken.GetUri()));
        });

        [Fact]
        public Task WrongPasswordFailsAndLeavesNoCurrentUser() => Run("wrong", async (app, appService, login) =>
        {
            await Assert.ThrowsAsync<OAuthErrorException>(login);
            Assert.Null(appService.CurrentUser);
        });

        [Fact]
        public Task RejectedTokenRaisesLoginFinishedFalseAndLeavesNoCurrentUser() => Run("Passw0rd!", async (app, appService, login) =>
        {
            bool? finished = null;
            app.LoginFinished += (s, e) => finished = e.Success;

            await Assert.ThrowsAnyAsync<Exception>(() => app.LoginAsync(new OAuthToken { AccessToken = "no-such-token", Subdomain = "acme", ApiControlPlane = "meldarix.com" }));

            Assert.False(finished);
            Assert.Null(appService.CurrentUser);
        });
    }
}
