/*
 * Runs the client's core services against a MeldaRixServiceStandIn that is started fresh for each
 * test on a free local port, seeded from seed.json. Its base URL is published in
 * MELDARIX_SERVICE_URL for the length of the test. Tests that need an account sign in through
 * GuiStart.SignIn, which logs in both the UmtApp and the REST wrapper. They then read users,
 * groups, policies, UMT config and link-reset status through the registered providers. Other tests
 * cover the logger's daily log folder, analytics hits sent to a LocalListener, and proxy settings
 * exported to a file and imported back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using GalaSoft.MvvmLight.Ioc;
using JalvaRa.Network;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Lorroro;
using MeldaRixServer;
using Microsoft.Win32;
using Xunit;
using UmtConfiguration = MeldaRix.Client.Windows.Umt.Core.Configuration;
using Globals = MeldaRix.Client.Windows.Umt.Core.Globals;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;
using MeldaRixUserOptions = MeldaRix.Client.Windows.Umt.Core.MeldaRixUserOptions;

// The tests share process-wide state (service locator, registry, environment, default proxy).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeldaRix.Tests
{
    [Collection("MeldaRix service stand-in")]
    public class CoreServicesTests : IDisposable
    {
        private readonly MeldaRixServiceStandIn server;

        public CoreServicesTests()
        {
            server = new MeldaRixServiceStandIn(LocalListener.FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            server.Start();
            Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", server.BaseUrl);
        }

        public void Dispose()
        {
            GuiStart.App.LogoutCurrentUserAsync();
            Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", null);
            server.Dispose();
        }

        private static T Get<T>() => ServiceLocator.Current.GetInstance<T>();

        private Task SignIn(string password = "Passw0rd!") => GuiStart.SignIn(server, password);

        [Fact]
        public async Task SignInFillsCurrentUserInfoAndLogsInTheRestWrapper()
        {
            await SignIn();
            Assert.True(CurrentUserInfo.HasCurrentUserInfo);
            Assert.Equal("acc0001", CurrentUserInfo.AccountId);
            Assert.Equal("admin@acme.test", CurrentUserInfo.UserName);
            Assert.True(CurrentUserInfo.IsMasterAdmin);
            Assert.True(CurrentUserInfo.CanManagePolicies);
            Assert.True(Get<IMeldaRixApiWrapper>().IsLoggedIn);
            Assert.True(await Get<IMeldaRixDataService>().GetIsPbaEnabledAsync());
        }

        [Fact]
        public async Task DefaultUserOptionsTakeTheSignedInAccountsSubdomainAsCompanyName()
        {
            await SignIn();
            Assert.Equal("acme", CurrentUserInfo.Subdomain);
            // Mono has no System.DirectoryServices.AccountManagement, which the company-name default
            // names for its fallback, so the options themselves are built only on .NET Framework.
            if (Type.GetType("Mono.Runtime") == null)
                Assert.Equal("acme", (await MeldaRixUserOptions.DefaultUserOptions(false)).CompanyNameDefault);
        }

        [Fact]
        public async Task WrongPasswordFails()
        {
            // A rejected password must throw OAuthErrorException out of Login. A false return
            // would instead fail the assertion inside SignIn with a different exception type, and
            // ThrowsAsync accepts only the exact type.
            await Assert.ThrowsAsync<OAuthErrorException>(() => SignIn("wrong"));
            // The failed attempt must leave no user info behind.
            Assert.False(CurrentUserInfo.HasCurrentUserInfo);
        }

        [Fact]
        public async Task RefreshReadsUsersGroupsPoliciesAndConfig()
        {
            await SignIn();
            var provider = Get<IMeldaRixDataProvider>();
            await provider.RefreshAllAsync();

            Assert.True(provider.IsValid);
            // OrderBy makes the comparison independent of the order in which the provider lists
            // employees.
            Assert.Equal(new[] { "usr0001", "usr0002", "usr0003" }, provider.Employees.Select(u => u.UserId).OrderBy(i => i));
            Assert.Equal("usr0004", provider.Clients.Single().UserId);
            var linked = provider.LinkedUsers.Single();
            Assert.Equal("bob@acme.test", linked.PrimaryEmail);
            // Assert.Same means that the lookup by AD GUID must return the very object found in
            // LinkedUsers, not an equal copy.
            Assert.Same(linked, provider.FindUserMatchById("5D0C7B3E-2A41-4F6E-9B1A-0C8E4F2A7D11"));
            Assert.True(provider.TryFindMatchByEmail("robert@acme.test", out var bob) && bob == linked);
            var group = provider.Groups.Single();
            Assert.Equal("Sales", group.Name);
            // Group members are reported by email, not by user id.
            Assert.Equal(new[] { "bob@acme.test" }, group.MemberEmails);
            var data = Get<IMeldaRixDataService>();
            Assert.Equal("Default user access", data.DefaultUserAccessPolicy.Name);
            Assert.Equal("Default storage", data.GetPolicyName("pol-st1"));
            Assert.True(provider.UmtConfig.ContinueAfterProcessingFailure);
            // The seeded config has no domains yet, while ContinueAfterProcessingFailure already
            // reads true.
            Assert.Empty(provider.UmtConfig.Domains);
        }

        [Fact]
        public async Task SavedConfigIsReadBackAndLinkResetStatusIsUpdated()
        {
            await SignIn();
            var provider = Get<IMeldaRixDataProvider>();
            var cfg = new UmtConfig { AllowDisables = true, Domains = new[] { new DomainConfig { DomainName = "acme.local", UserName = "svc",
                Rules = new[] { new RuleDto { RuleID = "r1", RuleType = "grouprule", Name = "Sales", SourceObjectId = "g1", SourceObjectType = "group", CanCreate = true } } } } };
            // The config is saved as JSON and then re-read through the provider, so the checks
            // below see the round-tripped copy, not cfg.
            provider.SaveUmtConfig(cfg.ToJson());
            provider.RefreshUmtConfig();

            Assert.True(provider.UmtConfig.AllowDisables);
            // GetRules selects rules by domain name; the single rule saved under acme.local comes
            // back with its name.
            Assert.Equal("Sales", provider.UmtConfig.GetRules("acme.local").Single().Name);

            Assert.False(provider.GetLinkResetModeStatus().IsEnabled);
            provider.UpdateLinkResetModeStatus(true);
            var status = provider.GetLinkResetModeStatus();
            Assert.True(status.IsEnabled);
            // Turning link-reset mode on stamps the status with the name of the machine that made
            // the change.
            Assert.Equal(Environment.MachineName, status.UpdatedFromMachineName);
        }

        [Fact]
        public void LoggerWritesMessagesEntriesAndExceptionsToTheDailyLogFolder()
        {
            var logger = Get<IUmtLoggingProvider>();
            logger.Report("hello log");
            logger.Report(new GenericConfigChangeLogEntry("Rule added", "Rule Sales added"));
            logger.Report(new InvalidOperationException("boom"), "while testing");
            // Log folders live under LogsPath. The umt.log in the current folder collects plain
            // messages, the entry text, and exceptions; an exception is logged with its context
            // after [ERR], then its type and message.
            Assert.StartsWith(UmtConfiguration.LogsPath, logger.CurrentLogFolderPath);
            var text = File.ReadAllText(Path.Combine(logger.CurrentLogFolderPath, "umt.log"));
            Assert.Contains("hello log", text);
            Assert.Contains("Rule Sales added", text);
            Assert.Contains("[ERR] while testing", text);
            Assert.Contains("InvalidOperationException: boom", text);
        }

        [Fact]
        public void AnalyticsReportsArriveAtTheConfiguredEndpoint()
        {
            // Both hives lose this key in the finally block, whatever the calls below left under
            // it.
            const string vendorRootKey = @"Software\Obrotro";
            using (var listener = new LocalListener())
            {
                Environment.SetEnvironmentVariable("UMT_ANALYTICS_ENDPOINT", listener.Url);
                // Only folders that were absent before the test are recorded, so the finally block
                // removes what this test created and nothing more.
                var created = new[] { UmtConfiguration.AppDataDirectory, UmtConfiguration.JobsPath }.Where(d => !Directory.Exists(d)).ToList();
                try
                {
                    UmtConfiguration.CreateEntropyRegSetting();
                    UmtConfiguration.CreateAnalyticsIdRegistryValue();
                    UmtConfiguration.Initialize("umt-ui", "1.0");
                    // Initialize sends a hit with sc=start, and WaitFor skips any other hit that
                    // arrives first.
                    Assert.Equal("start", HttpUtility.ParseQueryString(WaitFor(listener, "sc"))["sc"]);
                    Analytics.ReportAnalyticsEvent(EventCategory.Account, EventAction.Account_Login, "label", 3);
                    // The event hit carries the category and action as their enum names and the
                    // value as text.
                    var hit = HttpUtility.ParseQueryString(WaitFor(listener, "ea"));
                    Assert.Equal("Account", hit["ec"]);
                    Assert.Equal("Account_Login", hit["ea"]);
                    Assert.Equal("3", hit["ev"]);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("UMT_ANALYTICS_ENDPOINT", null);
                    Registry.LocalMachine.DeleteSubKeyTree(vendorRootKey, false);
                    Registry.CurrentUser.DeleteSubKeyTree(vendorRootKey, false);
                    foreach (var d in created.Where(Directory.Exists))
                        Directory.Delete(d, true);
                }
            }
        }

        /// <summary>
        /// Takes bodies in arrival order until one has the field, dropping the others. Each wait is
        /// bounded by NextBody's 10-second timeout, and its failed assertion ends the loop if the
        /// hit never comes. For example, waiting for ea discards an earlier body that holds only
        /// sc.
        /// </summary>
        private static string WaitFor(LocalListener listener, string field)
        {
            while (true)
            {
                var body = listener.NextBody();
                if (HttpUtility.ParseQueryString(body)[field] != null)
                    return body;
            }
        }

        [Fact]
        public void ProxySettingsAreExportedAndImported()
        {
            var pc = new ProxyConfiguration { UseProxyServer = true, ProxyServerAddress = "http://proxy.acme.test:8080", BypassProxyOnLocalAddresses = true,
                BypassProxyForAddresses = { "*.acme.local" }, ProxyCredentials = new NetworkCredential("px", "pw", "ACME") };
            // The same protector is passed to export and import, and the password check shows that
            // it came back readable.
            var protector = UmtConfiguration.GetProtectedDataProvider();
            var service = Get<IProxyService>();
            var file = Path.GetTempFileName();
            var defaultFile = ProxyHelpers.GetDefaultProxyExportFilePath();
            var dir = Path.GetDirectoryName(defaultFile);
            // This is recorded before the test so that the finally block deletes the default
            // export folder only when this test created it.
            var createdDir = !Directory.Exists(dir);
            try
            {
                service.ExportProxySettings(pc, file, protector);
                Assert.True(service.ProxyExportFileExists(file));
                var back = service.ImportProxySettings(file, protector);
                Assert.Equal("http://proxy.acme.test:8080", back.ProxyServerAddress);
                Assert.Equal(pc.BypassProxyForAddresses, back.BypassProxyForAddresses);
                Assert.Equal("pw", back.ProxyCredentials.Password);

                Directory.CreateDirectory(dir);
                // This export is called with a null path once the default folder exists, and the
                // finally block deletes the default file afterwards.
                ProxyHelpers.ExportProxySettings(pc, null, protector);
                var proxy = ProxyHelpers.ImportedProxy;
                // A URL outside the bypass list goes to the proxy address, with a trailing slash
                // added by Uri normalisation. A host matching *.acme.local is bypassed.
                Assert.Equal(new Uri("http://proxy.acme.test:8080/"), proxy.GetProxy(new Uri("http://acme.meldarix.com/rest/")));
                Assert.True(proxy.IsBypassed(new Uri("http://files.acme.local/")));
                Assert.Equal("px", proxy.Credentials.GetCredential(new Uri("http://proxy.acme.test:8080/"), "Basic").UserName);
            }
            finally
            {
                File.Delete(file);
                File.Delete(defaultFile);
                if (createdDir && Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
