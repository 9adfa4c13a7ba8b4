/*
 * Runs login tests against the GUI's shared UmtApp. Run starts a MeldaRixServiceStandIn on a free
 * port, seeded from seed.json. It points the MELDARIX_SERVICE_URL variable at that server and
 * keeps the Success flag of the latest LoginFinished event for each check to read. One test signs
 * in with the right password, checks the current user's fields and then checks that logout clears
 * the user and its credentials. The other test checks that a rejected token throws, reports false
 * and sets no current user.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRixServer;
using Xunit;

namespace MeldaRix.Tests
{
    /// <summary>
    /// xUnit runs classes that share this collection name one at a time, which matters because
    /// GuiStart.App and the environment variable are shared by the whole process.
    /// </summary>
    [Collection("MeldaRix service stand-in")]
    public class WindowsAppLoginTests
    {
        /// <summary>
        /// Starts the service stand-in, points the API client at it and hands the GUI's UmtApp to the
        /// check, with what its LoginFinished event last reported.
        /// </summary>
        private static async Task Run(Func<UmtApp, MeldaRixServiceStandIn, Func<bool?>, Task> check)
        {
            // Stays null until LoginFinished fires, so a check reading null knows no login result
            // was reported.
            bool? finished = null;
            EventHandler<LoginFinishedEventArgs> handler = (s, e) => finished = e.Success;
            using (var server = new MeldaRixServiceStandIn(LocalListener.FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")))
            {
                server.Start();
                Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", server.BaseUrl);
                GuiStart.App.LoginFinished += handler;
                try
                {
                    // The check reads the flag through a getter, so it sees the value at the
                    // moment it asks rather than the value when the check started.
                    await check(GuiStart.App, server, () => finished);
                }
                finally
                {
                    // The handler is removed and the variable cleared even when the check throws,
                    // so the next test starts with neither.
                    GuiStart.App.LoginFinished -= handler;
                    Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", null);
                }
            }
        }

        [Fact]
        public Task RightPasswordSignsInAndSetsCurrentUserAndLogoutClearsIt() => Run(async (app, server, finished) =>
        {
            await GuiStart.SignIn(server);

            Assert.True(finished());
            var user = Assert.IsAssignableFrom<ILocalUser>(app.AppService.CurrentUser);
            Assert.Equal("usr0001", app.AppService.CurrentUser.Id);
            Assert.Equal("admin@acme.test", app.AppService.CurrentUser.Email);
            Assert.Equal("acme", user.Subdomain);
            Assert.Equal("meldarix.com", user.AppControlPlane);
            Assert.Equal("meldarix.com", user.ApiControlPlane);
            Assert.NotNull(user.OAuthToken?.AccessToken);

            await app.LogoutCurrentUserAsync();
            Assert.Null(app.AppService.CurrentUser);
            // Logout must also drop the stored credentials for the token's URI, not just clear the
            // current user.
            Assert.False(((IMeldaRixClient)app.AppService.MeldaRixClient).HasCredentials(user.OAuthToken.GetUri()));
        });

        [Fact]
        public Task RejectedTokenRaisesLoginFinishedFalseAndLeavesNoCurrentUser() => Run(async (app, server, finished) =>
        {
            // Any exception type satisfies the assertion; only the event result and the empty user
            // are checked in detail.
            await Assert.ThrowsAnyAsync<Exception>(() => app.LoginAsync(new OAuthToken { AccessToken = "no-such-token", Subdomain = "acme", ApiControlPlane = "meldarix.com" }));

            Assert.False(finished());
            Assert.Null(app.AppService.CurrentUser);
        });
    }
}
