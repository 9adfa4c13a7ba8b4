/*
 * Runs the program's rule engine end to end against a MeldaRixServiceStandIn HTTP server on a free
 * local port. Env.Start starts that server and points MELDARIX_SERVICE_URL at it, which
 * MeldaRixRestApiWrapper.SendApiCall reads on every call. It then signs in and builds the data
 * provider and action factory. FakeUser and FakeGroup supply directory users and groups to
 * UsersRule and GroupRule, Simulate turns rules into a queue of planned actions, and Commit runs
 * that queue. Assertions read the server's State under a lock on it. Env.Dispose undoes the
 * sign-in, the variable and the server, so each test starts from the same data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Core.Services.ErrorReporting;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Actions;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Lorroro;
using MeldaRixServer;
using Microsoft.Win32;
using Serilog.Events;
using Xunit;
using MeldaRixUserOptions = MeldaRix.Client.Windows.Umt.Core.MeldaRixUserOptions;
using SfadiGroup = MeldaRix.Client.Windows.Umt.Core.Models.SfadiGroup;

namespace MeldaRix.Tests
{
    /// <summary>The stand-in's collection runs alone: it sets process-wide state (service URL, service locator).</summary>
    [CollectionDefinition("MeldaRix service stand-in", DisableParallelization = true)]
    public class StandInCollection { }

    /// <summary>
    /// Tests in this collection run one at a time, because each Env.Start overwrites the same
    /// environment variable and the located services.
    /// </summary>
    [Collection("MeldaRix service stand-in")]
    public class RulesEngineTests
    {
        /// <summary>
        /// The simulation test plans UpdateUser for Bob and UpdateGroup for Sales rather than
        /// creates, so these are the ids the service's data already links to.
        /// </summary>
        const string BobGuid = "5d0c7b3e-2a41-4f6e-9b1a-0c8e4f2a7d11", SalesGuid = "9a3f1c52-7e0b-4d2a-8c61-3b5e9d0f4a22";

        /// <summary>
        /// A fixed directory user: always loaded, never in error, enabled unless a test changes it,
        /// company "Acme". UserPrincipalName reuses the email and DisplayName joins first and last
        /// name.
        /// </summary>
        sealed class FakeUser : IUser
        {
            public FakeUser(string id, string email, string first, string last) { ID = id; Email = email; FirstName = first; LastName = last; }
            public string ID { get; }
            public string DisplayName => FirstName + " " + LastName;
            public IDiagnosticProfiler Profiler { get; set; }
            public void Dispose() { }
            public bool IsLoaded => true;
            public void Load() { }
            public Task LoadAsync() => Task.CompletedTask;
            public void Unload() { }
            public Task UnloadAsync() => Task.CompletedTask;
            public Exception LastError => null;
            public string FirstName { get; }
            public string LastName { get; }
            public string Email { get; }
            public bool? IsEnabled { get; set; } = true;
            public string SamAccountName => null;
            public string UserPrincipalName => Email;
            public string Company => "Acme";
        }

        /// <summary>
        /// A directory group whose member list a test can edit after rules are built. Users and
        /// HasUsers read Members live, so a later simulation sees the change.
        /// </summary>
        sealed class FakeGroup : IGroup
        {
            public FakeGroup(string id, string name, params IUser[] users) { ID = id; DisplayName = name; Members = users.ToList(); }
            public List<IUser> Members;
            /// <summary>
            /// When set, LoadUsers throws it, which is how a rule is made to fail. LoadUsersAsync
            /// ignores it.
            /// </summary>
            public Exception LoadError;
            public string ID { get; }
            public string DisplayName { get; }
            public IDiagnosticProfiler Profiler { get; set; }
            public void Dispose() { }
            public bool AreUsersLoaded { get; set; }
            public void ClearUsers() { }
            public bool HasInternalUserLoadError => false;
            public IEnumerable<IUser> Users => Members;
            public bool? HasUsers => Members.Count > 0;
            public void LoadUsers(CancellationToken cancellationToken, bool loadUserDetails = false) { if (LoadError != null) throw LoadError; }
            public Task LoadUsersAsync(CancellationToken cancellationToken, IProgress<IUser> progress) => Task.CompletedTask;
        }

        /// <summary>
        /// Keeps every report in memory so tests can inspect what actions logged. The string and
        /// exception overloads wrap their input in a log entry and pass it to Report(ILogEntry), so
        /// every report lands in Entries.
        /// </summary>
        sealed class TestLog : IUmtLoggingProvider
        {
            public readonly List<ILogEntry> Entries = new List<ILogEntry>();
            public string LogsRootFolderPath { get; set; }
            public string CurrentLogFolderPath => LogsRootFolderPath;
            public string DailyLogFolderName => "";
            public bool LogToConsole { get; set; }
            public IErrorReportingService ErrorReportingService { get; set; }
            /// <summary>
            /// The lock keeps Entries consistent if reports arrive from more than one thread.
            /// </summary>
            public void Report(ILogEntry entry) { lock (Entries) Entries.Add(entry); }
            public void Report(string message, LogEventLevel level = LogEventLevel.Information) => Report(new MessageLogEntry(message, level));
            public void Report(Exception ex, string message = null, bool isfatal = false) => Report(new ErrorLogEntry(ex, message, isfatal));
        }

        /// <summary>The stand-in service, and the program's data provider, data service and action service over it.</summary>
        sealed class Env : IDisposable
        {
            public MeldaRixServiceStandIn Server;
            public TestLog Log;
            public MeldaRixDataProvider Provider;
            public UserManagementActionFactory Factory;

            public static async Task<Env> Start()
            {
                // The server is seeded from seed.json next to the test binaries, so every Env
                // starts with the same users, groups and config.
                var port = LocalListener.FreePort();
                var e = new Env { Server = new MeldaRixServiceStandIn(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")) };
                e.Server.Start();
                // This must be set before signing in. SendApiCall replaces the host with this URL
                // and keeps only the path, so sign-in and every later call reach this server.
                Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", e.Server.BaseUrl);
                await GuiStart.SignIn(e.Server);
                // Services are read from the locator only after sign-in.
                var ioc = ServiceLocator.Current;
                // Each Env gets its own temp log folder named by a new GUID, and Dispose deletes
                // it with its contents.
                e.Log = new TestLog { LogsRootFolderPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "umt-" + Guid.NewGuid().ToString("N"))).FullName };
                e.Provider = (MeldaRixDataProvider)ioc.GetInstance<Client.Windows.Umt.Core.Services.IMeldaRixDataProvider>();
                // Loads the provider's copy of the server data before any rule runs. Tests that
                // change State directly must call this again, or the simulation plans against
                // stale data.
                await e.Provider.RefreshAllAsync();
                // The action service logs to TestLog rather than the located logging provider, so
                // action results end up in Log.Entries, where the failure test looks for them.
                e.Factory = new UserManagementActionFactory(new UserManagementActionService(ioc.GetInstance<IAppService>(), e.Log, ioc.GetInstance<IMeldaRixDataService>(), e.Provider));
                return e;
            }

            /// <summary>
            /// Returns null when no user has that email, as the link-reset test expects for Erin.
            /// </summary>
            public UserRecord User(string email) { lock (Server.State) return Server.State.UserByEmail(email); }

            public GroupRecord Group(string name) { lock (Server.State) return Server.State.Groups.Single(g => g.Name == name); }

            /// <summary>
            /// Maps member ids to emails and sorts them, so assertions can compare against fixed
            /// arrays whatever order the server stores them in.
            /// </summary>
            public string[] Members(string group) { lock (Server.State) return Group(group).MemberIds.Select(id => Server.State.User(id).Email).OrderBy(m => m).ToArray(); }

            /// <summary>
            /// Signs out, clears the variable so nothing later is redirected, stops the server,
            /// then removes the log folder.
            /// </summary>
            public void Dispose()
            {
                GuiStart.App.LogoutCurrentUserAsync();
                Environment.SetEnvironmentVariable("MELDARIX_SERVICE_URL", null);
                Server.Dispose();
                Directory.Delete(Log.LogsRootFolderPath, true);
            }
        }

        /// <summary>
        /// Every rule gets these user options unless a test passes its own. The flag sets
        /// NotifyOnCreate, which the ordering test uses to tell two rules apart.
        /// </summary>
        static MeldaRixUserOptions Options(bool notify = false) =>
            new MeldaRixUserOptions { NotifyOnCreate = notify, CompanyNameDefault = "Acme", UserAccessPolicy = "pol-ua1", StoragePolicy = "pol-st1" };

        /// <summary>
        /// A user rule on account "acc0001" that may both create and update users. Its name comes
        /// from the group and its ProcessingOrder from order.
        /// </summary>
        static UsersRule<FakeGroup> UsersRule(FakeGroup source, int order, MeldaRixUserOptions options = null) =>
            new UsersRule<FakeGroup>("acc0001", source) { Name = source.DisplayName, ProcessingOrder = order, CanCreate = true, CanUpdate = true, UserOptions = options ?? Options() };

        /// <summary>
        /// Takes the source before the account id, the reverse of the UsersRule constructor.
        /// </summary>
        static GroupRule<FakeGroup> GroupRule(FakeGroup source) =>
            new GroupRule<FakeGroup>(source, "acc0001") { Name = source.DisplayName, CanCreate = true, CanUpdate = true };

        static readonly FakeUser Bob = new FakeUser(BobGuid, "bob@acme.test", "Bob", "Renamed");
        static readonly FakeUser Carol = new FakeUser("c0000000-0000-0000-0000-00000000000c", "carol@acme.test", "Carol", "Unlinked");
        static readonly FakeUser Erin = new FakeUser("e0000000-0000-0000-0000-00000000000e", "erin@acme.test", "Erin", "New");
        static readonly FakeUser NoEmail = new FakeUser("f0000000-0000-0000-0000-00000000000f", " ", "No", "Email");

        /// <summary>
        /// Only plans. The returned context holds the queued Actions and the DesiredUsers and
        /// DesiredGroups it derived, and nothing is written to the server until Commit.
        /// </summary>
        static async Task<RuleProcessingContext> Simulate(Env env, bool allowDisables, bool continueAfterFailure, params IRule[] rules)
        {
            var rpc = new RuleProcessingContext(env.Provider, env.Factory, allowDisables, continueAfterFailure, env.Log);
            rpc.Rules.AddRange(rules);
            await rpc.ProcessRulesAsync(CancellationToken.None);
            return rpc;
        }

        static string[] Plan(RuleProcessingContextBase rpc) => rpc.Actions.Select(a => a.Type + ":" + a.SafeName).ToArray();

        /// <summary>Runs the queued actions the way the GUI commits them, feeding failures back to the context.</summary>
        static async Task<UmtSyncRunResult> Commit(RuleProcessingContextBase rpc)
        {
            // Starts as a success. The fixed user name is read back in the round-trip test.
            var res = new UmtSyncRunResult("Commit-Now") { ID = Guid.NewGuid().ToString(), StartTime = DateTime.Now, Mode = "Commit", MeldaRixUserName = "admin@acme.test", Success = true };
            while (rpc.Actions.Count > 0)
            {
                // Dequeue drains the context, so after Commit rpc.Actions is empty even if the
                // loop stopped early.
                var a = rpc.Actions.Dequeue();
                // An action whose prerequisite failed ends the commit. The error is recorded and
                // the actions still queued are not run. In the failure test, this stops the Sales
                // update that needed Erin.
                if (a.HasFailedPrerequisite)
                {
                    res.Success = false;
                    res.AddError(new ActionPrerequesiteFailedException(a));
                    break;
                }
                await a.ExecuteAsync();
                if (a.Failed)
                {
                    res.Success = false;
                    res.AddError(a.Result.Exception);
                    // Lets the context react to the failure. The failure test expects a later
                    // action to report a failed prerequisite after this.
                    rpc.HandleFailedAction(a);
                }
                // Committed actions feed the result's counts. The round trip expects 1 user
                // created, 2 updated, 1 group created and 1 updated.
                if (a.HasBeenCommitted) res.RecordSuccessfulAction(a);
            }
            res.EndTime = DateTime.Now;
            return res;
        }

        /// <summary>
        /// A new instance on each call, so one test's edits to Members never reach another. NoEmail
        /// is included to show it gets no action.
        /// </summary>
        static FakeGroup Staff() => new FakeGroup("0a000000-0000-0000-0000-0000000000a0", "Staff", Bob, Carol, Erin, NoEmail);

        [Fact]
        public async Task SimulationPlansCreatesUpdatesLinksDisablesAndGroupChanges()
        {
            using (var env = await Env.Start())
            {
                // A linked employee whose directory id appears in no rule. After a refresh, with
                // disables allowed, it should be planned for DisableUser.
                lock (env.Server.State) env.Server.State.Users.Add(new UserRecord { Id = "usr0009", Email = "gone@acme.test", FirstName = "Gone", LastName = "Away", IsEmployee = true, ADGuid = "99999999-0000-0000-0000-000000000000", Roles = { "Employee" } });
                await env.Provider.RefreshAllAsync();
                // The group named " " gets no action. Engineering is created, and Sales is updated
                // because its id is already linked.
                var rpc = await Simulate(env, true, false,
                    UsersRule(Staff(), 1),
                    GroupRule(new FakeGroup(SalesGuid, "Sales", Bob, Carol, Erin)),
                    GroupRule(new FakeGroup("0b000000-0000-0000-0000-0000000000b0", "Engineering", Carol, Erin)),
                    GroupRule(new FakeGroup("0c000000-0000-0000-0000-0000000000c0", " ", Carol)));

                // Disables are sorted last and group actions after user actions. OrderBy and
                // ThenBy are stable, so the rest keep queue order.
                Assert.Equal(new[]
                {
                    "UpdateUser:bob@acme.test", "UpdateUser:carol@acme.test", "CreateUser:erin@acme.test",
                    "UpdateGroup:Sales", "CreateGroup:Engineering", "DisableUser:gone@acme.test"
                }, Plan(rpc).OrderBy(a => a.StartsWith("Disable")).ThenBy(a => a.Contains("Group")).ToArray());
                // DesiredUsers is keyed by directory id. NoEmail's id is absent because its email
                // is blank.
                Assert.Equal(new[] { BobGuid, Carol.ID, Erin.ID }, rpc.DesiredUsers.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "Engineering", "Sales" }, rpc.DesiredGroups.Select(g => g.Name).OrderBy(n => n));
                var update = rpc.Actions.OfType<UpdateUserAction>().ToDictionary(a => a.SafeName);
                // Bob differs only by last name ("Renamed"), so policies stay unchanged. Carol
                // exists by email but is unlinked, so she is linked.
                Assert.True(update["bob@acme.test"].Changes.LastNameChanged);
                Assert.False(update["bob@acme.test"].Changes.PoliciesChanged);
                Assert.True(update["carol@acme.test"].Changes.LinkExisting);
                var sales = rpc.Actions.OfType<UpdateGroupAction>().Single().Changes;
                // Bob is already a Sales member, so only Carol and Erin are added and nobody is
                // removed.
                Assert.Equal(new[] { "carol@acme.test", "erin@acme.test" }, sales.AddMemberEmails.OrderBy(m => m));
                Assert.Empty(sales.RemoveMemberEmails);
                var sim = Path.Combine(env.Log.LogsRootFolderPath, "umt_job.sim");
                await SimulationFileWriter.WriteSimulationAsync(rpc, sim);
                var text = File.ReadAllText(sim);
                // Carriage returns are stripped so the check holds on any line ending. The file
                // nests sections with three-space indents.
                Assert.Contains("   CreateUser:\n   {\n      erin@acme.test: Primary Email: [ erin@acme.test ]", text.Replace("\r", ""));
                Assert.Contains("   Engineering:\n   {\n      carol@acme.test\n      erin@acme.test\n   }", text.Replace("\r", ""));
            }
        }

        /// <summary>
        /// Needs no server: the delta is computed from two group snapshots and an email list.
        /// </summary>
        [Fact]
        public void GroupDeltaMatchesMemberEmailsWhateverTheirCase()
        {
            SfadiGroup Group(params string[] emails) { var g = new SfadiGroup { GroupId = "grp1", Name = "Sales" }; g.MemberEmails.AddRange(emails); return g; }
            var delta = new SfadiGroupDelta(Group("Bob@Acme.test", "erin@acme.test"), Group("bob@acme.test"), new[] { "Bob@Acme.test", "Erin@Acme.test" });
            Assert.Equal(new[] { "erin@acme.test" }, delta.AddMemberEmails);
            Assert.Empty(delta.RemoveMemberEmails);
            Assert.Equal("grp1", delta.GroupID);
        }

        [Fact]
        public async Task CommitWritesTheServiceStateAndTheResultIsReadBackAsTheDashboardDoes()
        {
            using (var env = await Env.Start())
            {
                var sales = new FakeGroup(SalesGuid, "Sales", Bob, Carol, Erin);
                var rules = new IRule[] { UsersRule(Staff(), 1), GroupRule(sales), GroupRule(new FakeGroup("0b000000-0000-0000-0000-0000000000b0", "Engineering", Carol, Erin)) };
                var result = await Commit(await Simulate(env, true, false, rules));

                Assert.True(result.Success, string.Join("; ", result.Errors.Select(e => e.Message)));
                // Erin was created carrying her directory id, and Carol's existing account now has
                // hers.
                Assert.Equal(Erin.ID, env.User("erin@acme.test").ADGuid);
                Assert.Equal("Renamed", env.User("bob@acme.test").LastName);
                Assert.Equal(Carol.ID, env.User("carol@acme.test").ADGuid);
                Assert.Equal(new[] { "bob@acme.test", "carol@acme.test", "erin@acme.test" }, env.Members("Sales"));
                Assert.Equal(new[] { "carol@acme.test", "erin@acme.test" }, env.Members("Engineering"));
                Assert.Equal("0b000000-0000-0000-0000-0000000000b0", env.Group("Engineering").ADGuid);

                // Committed state is stable: a fresh simulation over it plans nothing, and an AD removal is mirrored.
                await env.Provider.RefreshAllAsync();
                // After a refresh the committed data already matches the rules, so a second
                // simulation queues nothing.
                Assert.Empty(Plan(await Simulate(env, true, false, rules)));
                // The rules still hold this same FakeGroup, so the next simulation sees Carol gone
                // and plans her removal.
                sales.Members.Remove(Carol);
                await env.Provider.RefreshAllAsync();
                var again = await Simulate(env, true, false, rules);
                Assert.Equal(new[] { "carol@acme.test" }, again.Actions.OfType<UpdateGroupAction>().Single().Changes.RemoveMemberEmails);
                Assert.Equal(new[] { "Remove members: [ carol@acme.test ]" }, again.Actions.OfType<UpdateGroupAction>().Single().ChangeDescriptions);
                await Commit(again);
                Assert.Equal(new[] { "bob@acme.test", "erin@acme.test" }, env.Members("Sales"));

                // The result is written to the located logging provider's log folder, where
                // Configuration.LoadResults finds it. It is deleted once read.
                var file = Path.Combine(ServiceLocator.Current.GetInstance<IUmtLoggingProvider>().CurrentLogFolderPath, result.ResultsFileName);
                result.SaveJson(file);
                var loaded = Configuration.LoadResults().Keys.Single(r => r.ID == result.ID);
                File.Delete(file);
                // Erin created; Bob and Carol updated; Engineering created; Sales updated.
                Assert.Equal((true, 1, 2, 1, 1, "admin@acme.test"), (loaded.Success, loaded.UsersCreated, loaded.UsersUpdated, loaded.GroupsCreated, loaded.GroupsUpdated, loaded.MeldaRixUserName));
            }
        }

        [Fact]
        public async Task FailedActionIsRecordedAndStopsTheActionsThatDependOnIt()
        {
            using (var env = await Env.Start())
            {
                // Disables are off here, so no DisableUser is planned.
                var rpc = await Simulate(env, false, false, UsersRule(Staff(), 1), GroupRule(new FakeGroup(SalesGuid, "Sales", Bob, Erin)));
                // Added after planning, so Erin's CreateUser still runs and fails on the duplicate
                // email at commit.
                lock (env.Server.State) env.Server.State.Users.Add(new UserRecord { Id = "usr0010", Email = "erin@acme.test", FirstName = "Erin", LastName = "Other" });

                var result = await Commit(rpc);

                // Exactly one failed action is logged, and it is Erin's create.
                var erin = Assert.Single(env.Log.Entries.OfType<IMeldaRixActionLogEntry>(), e => e.Action.Failed).Action;
                Assert.Equal(UserManagementActionType.CreateUser, erin.Type);
                Assert.Contains("Email Address already exists in MeldaRix: erin@acme.test", erin.Errors);
                Assert.False(result.Success);
                Assert.Contains(result.Errors, e => e.Message.Contains("prerequisite"));
                // Actions that did not depend on Erin still committed: Carol is linked, while
                // Sales keeps only Bob because its update was stopped.
                Assert.Equal(Carol.ID, env.User("carol@acme.test").ADGuid);
                Assert.Equal(new[] { "bob@acme.test" }, env.Members("Sales"));
            }
        }

        [Fact]
        public async Task ContinueAfterProcessingFailureDecidesWhetherAFailingRuleStopsTheRun()
        {
            using (var env = await Env.Start())
            {
                // The seeded config allows continuing, but the first run passes false explicitly.
                Assert.True(env.Provider.UmtConfig.ContinueAfterProcessingFailure);
                var broken = new FakeGroup("0d000000-0000-0000-0000-0000000000d0", "Broken", Bob) { LoadError = new InvalidOperationException("AD down") };
                // With false, Broken's load error ends the run. The original exception comes back
                // wrapped as the inner exception.
                var ex = await Assert.ThrowsAnyAsync<Exception>(() => Simulate(env, true, false, UsersRule(broken, 1), UsersRule(Staff(), 2)));
                Assert.IsType<InvalidOperationException>(ex.InnerException);

                // With true, the failed rule is flagged and Staff is still processed. The test
                // expects no DisableUser then, although disables are allowed.
                var rpc = await Simulate(env, true, env.Provider.UmtConfig.ContinueAfterProcessingFailure, UsersRule(broken, 1), UsersRule(Staff(), 2));
                Assert.True(rpc.HasUserRuleProcessingError);
                Assert.Contains("CreateUser:erin@acme.test", Plan(rpc));
                Assert.DoesNotContain(rpc.Actions, a => a.Type == UserManagementActionType.DisableUser);
            }
        }

        [Fact]
        public async Task RulesRunInProcessingOrderAndInvalidRulesAndObjectsAreSkipped()
        {
            using (var env = await Env.Start())
            {
                // Both rules cover Erin. Second has the lower ProcessingOrder, so it runs first,
                // its options (notify true) win, and only one CreateUser is planned.
                var first = UsersRule(new FakeGroup("01000000-0000-0000-0000-000000000001", "First", Erin), 2, Options(false));
                var second = UsersRule(new FakeGroup("02000000-0000-0000-0000-000000000002", "Second", Erin), 1, Options(true));
                // Order 0 would run first, but a rule without UserOptions is invalid and skipped.
                var noOptions = UsersRule(Staff(), 0);
                noOptions.UserOptions = null;
                // This constructor takes an id, an account and a name but no source, so the rule
                // fails only on SourceObject.
                var noSource = new UsersRule<FakeGroup>("r-none", "acc0001", "No source") { ProcessingOrder = 0, CanCreate = true, CanUpdate = true, UserOptions = Options() };
                var rpc = await Simulate(env, false, false, first, noOptions, noSource, second);

                Assert.False(noOptions.IsValid);
                Assert.Contains("UserOptions", noOptions.InvalidFields);
                Assert.Equal(new[] { "SourceObject" }, noSource.InvalidFields);
                var create = Assert.IsType<CreateUserAction>(Assert.Single(rpc.Actions));
                Assert.Equal("Second", create.SourceRuleDescription);
                Assert.True(Assert.Single(rpc.DesiredUsers.Values).NotifyOnCreate);
            }
        }

        [Fact]
        public async Task LinkResetRelinksUsersAndGroupsByEmailAndName()
        {
            using (var env = await Env.Start())
            {
                var newBob = new FakeUser("b0b00000-0000-0000-0000-00000000b0b0", "bob@acme.test", "Bob", "Linked");
                // A second AD account with the same email gets no second relink; it is recorded as a failure.
                var twinBob = new FakeUser("b0b00000-0000-0000-0000-00000000b0b1", "bob@acme.test", "Bob", "Twin");
                // This context relinks existing accounts by email and groups by name instead of
                // planning creates or updates.
                var rpc = new AdLinkResetRuleProcessingContext(env.Provider, env.Factory, env.Log);
                rpc.Rules.AddRange(new IRule[] { UsersRule(new FakeGroup("0e000000-0000-0000-0000-0000000000e0", "Staff", newBob, twinBob, Erin), 1), GroupRule(new FakeGroup("5a1e5000-0000-0000-0000-000000005a1e", "sales", newBob)) });
                await rpc.ProcessRulesAsync(CancellationToken.None);

                // The rule's group "sales" relinks the server group "Sales", so the name match
                // ignores case. Erin has no account, so nothing is planned for her.
                Assert.Equal(new[] { "ResetUserLink:bob@acme.test", "ResetUserLink:Sales" }, Plan(rpc));
                Assert.Single(rpc.Failures);
                Assert.True((await Commit(rpc)).Success);
                Assert.Equal(newBob.ID, env.User("bob@acme.test").ADGuid);
                Assert.Equal("5a1e5000-0000-0000-0000-000000005a1e", env.Group("Sales").ADGuid);
                // Link reset never creates users.
                Assert.Null(env.User("erin@acme.test"));
            }
        }

        [Fact]
        public async Task ConfigAndJobFileRoundTripWithProtectedCredentials()
        {
            using (var env = await Env.Start())
            {
                var rules = new IRule[] { UsersRule(Staff(), 3), GroupRule(new FakeGroup(SalesGuid, "Sales")) };
                var cfg = env.Provider.UmtConfig;
                cfg.AllowDisables = true;
                // Rules are stored as DTOs under the domain, then saved to the server and read
                // back through a refresh.
                cfg.SaveDomain("acme.local", "ACME\\admin", rules.Select(r => r.ToDto()));
                env.Provider.SaveUmtConfig(cfg.ToJson());
                env.Provider.RefreshUmtConfig();
                var back = env.Provider.UmtConfig;
                Assert.True(back.AllowDisables);
                var dtos = back.GetRules("acme.local").ToArray();
                Assert.Equal(new[] { "userrule", "grouprule" }, dtos.Select(d => d.RuleType));
                // Order, source type and user options survive the round trip.
                Assert.Equal((3, "group", "Acme", "pol-ua1"), (dtos[0].ProcessingOrder.Value, dtos[0].SourceObjectType, dtos[0].UserOptions.CompanyNameDefault, dtos[0].UserOptions.UserAccessPolicy));
                Assert.Equal(SalesGuid, dtos[1].SourceObjectId);

                var file = Path.Combine(env.Log.LogsRootFolderPath, "job.dat");
                var pw = new SecureString();
                foreach (var c in "Secr3t") pw.AppendChar(c);
                var job = new SfadiSyncJob
                {
                    JobID = "nightly", AllowDisables = true, Rules = dtos,
                    DomainCreds = new DomainCredentials { DomainName = "acme.local", UserName = "ACME\\svc", Password = pw },
                    MeldaRixCreds = new MeldaRixCredentials { Subdomain = "acme", AuthToken = new OAuthToken { AccessToken = "at-123", Subdomain = "acme" } }
                };
                // The same entropy bytes must be used to save and to load the job file.
                var entropy = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
                using (var p = new ProtectedDataProvider(entropy)) new SfadiSyncJobDto(job, p).Save(file);
                var raw = File.ReadAllBytes(file);
                // The token must not be readable in the file as UTF-16 or UTF-8 text.
                Assert.DoesNotContain("at-123", System.Text.Encoding.Unicode.GetString(raw) + System.Text.Encoding.UTF8.GetString(raw));
                using (var p = new ProtectedDataProvider(entropy))
                {
                    var loaded = SfadiSyncJob.Load(file, p);
                    Assert.Equal(("nightly", true, "ACME\\svc", "at-123"), (loaded.JobID, loaded.AllowDisables, loaded.DomainCreds.UserName, loaded.MeldaRixCreds.AuthToken.AccessToken));
                    // NetworkCredential turns the loaded SecureString back into a plain string for
                    // comparison.
                    Assert.Equal("Secr3t", new NetworkCredential("", loaded.DomainCreds.Password).Password);
                    Assert.Equal(dtos.Select(d => d.RuleID), SfadiSyncJob.GetRuleIDList(file, p));
                }
                // A provider built from other entropy cannot load the file.
                using (var other = new ProtectedDataProvider(new byte[32]))
                    Assert.ThrowsAny<Exception>(() => SfadiSyncJob.Load(file, other));
            }
        }

        [Fact]
        public async Task LinkResetModeComesFromTheLocalSettingElseFromTheGlobalStatus()
        {
            using (var env = await Env.Start())
            {
                const string key = @"Software\Obrotro\MeldaRix\UMT";
                try
                {
                    // With no local value the mode comes from the global status. The seeded status
                    // names the machine that last set it.
                    Registry.CurrentUser.CreateSubKey(key).DeleteValue("EnableADLinkReset", false);
                    Assert.Equal(AdLinkResetMode.Off, AdLinkResetModeHelper.EvaluateAdLinkResetMode(env.Provider, out var global));
                    Assert.Equal("ADMIN-PC", global.UpdatedFromMachineName);
                    // Turning the global status on makes this machine follow it, and rules can
                    // then no longer be edited here.
                    env.Provider.UpdateLinkResetModeStatus(true);
                    Assert.Equal(AdLinkResetMode.OnGlobalMaster, AdLinkResetModeHelper.EvaluateAdLinkResetMode(env.Provider, out global));
                    Assert.False(AdLinkResetModeHelper.CanModifyRules(AdLinkResetMode.OnGlobalMaster));

                    // Any local value takes precedence, and the global status is then not read at
                    // all.
                    Registry.CurrentUser.CreateSubKey(key).SetValue("EnableADLinkReset", "false");
                    Assert.Equal(AdLinkResetMode.OnLocalMasterWithErrorCorrection, AdLinkResetModeHelper.EvaluateAdLinkResetMode(env.Provider, out global));
                    Assert.Null(global);
                    Registry.CurrentUser.CreateSubKey(key).SetValue("EnableADLinkReset", "True");
                    Assert.Equal(AdLinkResetMode.OnLocalMaster, AdLinkResetModeHelper.EvaluateAdLinkResetMode(env.Provider, out global));
                }
                finally
                {
                    // Removes the value again, even after a failure, so the user's registry is
                    // left without it.
                    Registry.CurrentUser.CreateSubKey(key).DeleteValue("EnableADLinkReset", false);
                }
            }
        }
    }
}
