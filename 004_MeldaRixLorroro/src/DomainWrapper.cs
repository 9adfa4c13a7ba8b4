/*
 * Wraps one Active Directory domain, connected once in the constructor with either pass-through or
 * explicit credentials. It exposes the organizational units and containers directly under the
 * domain root as Nodes, and the groups in the root container as Groups. Each load clears and
 * disposes the previous list, searches one level down, converts results through
 * ToOrganizationalUnit or ToGroup, and sends per-result failures to _ErrorHandler while continuing
 * with the rest. The async variants run on a pool task, report each item through IProgress and
 * check the cancellation token between results; the two search methods build LDAP filters from
 * ActiveDirectoryConstants and user text escaped by EscapeLdapValue, and only report matches
 * rather than storing them. Dispose releases both lists and drops the domain, so members that read
 * it fail afterwards.
 */
namespace MeldaRix.Lorroro
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    #endregion

    /// <summary>
    /// Object Model/Access Layer for AD Domains.
    /// </summary>
    public sealed class DomainWrapper : INode, IADObject, IDisposable
    {
        #region FIELDS

        /// <summary>
        /// Obtained in the constructor; ID, DisplayName and every load or search read it, and
        /// Dispose sets it to null.
        /// </summary>
        private Domain _domain;
        /// <summary>
        /// LDAP path of the domain root entry, read once in the constructor only to derive DN.
        /// </summary>
        private readonly string _ldapPath;
        /// <summary>
        /// Supplies the domain name and the user name and password given to each DirectoryContext,
        /// PrincipalContext and DirectoryEntry built here, and is handed on to every
        /// OrganizationalUnit and Group created.
        /// </summary>
        private IDomainCredentialProvider _credProvider;
        /// <summary>
        /// OUs and containers found by the last node load; the wrapper owns them and disposes them
        /// in ClearNodes.
        /// </summary>
        private readonly List<OrganizationalUnit> _nodes = new List<OrganizationalUnit>();
        /// <summary>
        /// Groups found by the last group load, owned and disposed the same way through
        /// ClearGroups.
        /// </summary>
        private readonly List<Group> _groups = new List<Group>();

        /// <summary>
        /// Cached by the Profiler setter so each trace point costs one bool check.
        /// </summary>
        private bool _hasProfiler;
        private IDiagnosticProfiler _profiler;

        #endregion

        #region CTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainWrapper"/> class.
        /// </summary>
        /// <param name="credProvider">
        /// The cred provider.
        /// </param>
        /// <param name="profiler">The profiler.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <code>credProvider</code> is null.
        /// </exception>
        /// <exception cref="Exception">
        /// Thrown if <c>DirectoryContext</c> can not connect or gets an invalid domain.
        /// </exception>
        public DomainWrapper(IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null)
        {
            // Assigned through the property first so _hasProfiler is already set when the
            // connection events below are recorded.
            Profiler = profiler;
            if (Profiler != null) Profiler.AddEvent("DomainWrapper.ctor__Begin");

            // Null Parameter Validation.
            if (credProvider == null) throw new ArgumentNullException(nameof(credProvider));
            _credProvider = credProvider;

            // With pass-through the context carries only the domain name, so the process's own
            // Windows identity is used; otherwise the provider's user name and password go into
            // the context.
            if (_credProvider.UsePassThrough)
            {
                var dirContext = new DirectoryContext(DirectoryContextType.Domain, _credProvider.DomainName);
                // Domain.GetDomain throws when no domain can be reached for the context, so a
                // failed connection ends the constructor with that exception.
                _domain = Domain.GetDomain(dirContext);
            }
            else
            {
                var dirContext = new DirectoryContext(DirectoryContextType.Domain, _credProvider.DomainName,
                    _credProvider.UserName, _credProvider.GetInsecurePassword());
                _domain = Domain.GetDomain(dirContext);
            }

            // Validate Domain
            if (_domain == null) throw new Exception("Null Domain returned from attempt to connect.");
            if (Profiler != null) Profiler.AddEvent("Connected to Domain: {0}", _domain.Name);
            // The name also serves as ID and DisplayName, so an empty one is rejected here.
            if (string.IsNullOrWhiteSpace(_domain.Name)) throw new Exception("Domain connected successfully but name is Null or WhiteSpace.");

            var de = _domain.GetDirectoryEntry();
            _ldapPath = de.Path;

            // DN is what the GetDnFromLdapPath extension returns for the root path; it later
            // serves as the parent DN of one-level OUs and as the container of FindGroupByID's
            // context.
            DN = _ldapPath.GetDnFromLdapPath();

            if (Profiler != null) Profiler.AddEvent("DomainWrapper.ctor__End");
        }

        #endregion

        #region INode Implementation

        /// <summary>
        /// Gets the internal unique id for the domain - currently the NetBIOS name.
        /// </summary>
        public string ID => _domain.Name;

        /// <summary>
        /// Gets the display name for the domain.
        /// </summary>
        public string DisplayName => _domain.Name;

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public string DN { get; private set; }

        /// <summary>
        /// Writes the message as a trace error, then the full exception text indented one level,
        /// then records the exception with the profiler when one is set; it never rethrows, so each
        /// caller decides whether to go on.
        /// </summary>
        private void _ErrorHandler(Exception ex)
        {
            Trace.TraceError(ex.Message);
            Trace.Indent();
            Trace.WriteLine(ex.ToString());
            Trace.Unindent();
            if (_hasProfiler) _profiler.AddEvent(ex);
        }

        /// <summary>
        /// Can be replaced after construction; the setter always refreshes _hasProfiler, so
        /// assigning null switches off every trace point.
        /// </summary>
        public IDiagnosticProfiler Profiler
        {
            get { return _profiler; }
            set
            {
                if (_profiler != value)
                {
                    _profiler = value;
                }
                _hasProfiler = _profiler != null;
            }
        }

        /// <summary>
        /// Returns the live list, so callers see items as a load adds them and an empty sequence
        /// right after ClearNodes.
        /// </summary>
        public IEnumerable<INode> Nodes => _nodes;

        /// <summary>
        /// Uses the domain DN as the parent because node loads search only one level below the
        /// domain root.
        /// </summary>
        private OrganizationalUnit ToOrganizationalUnit(SearchResult searchResult)
        {
            return new OrganizationalUnit(searchResult.GetGuid(), searchResult.GetName(), searchResult.Path, DN, _credProvider, Profiler);
        }

        /// <summary>
        /// Set by the loads and reset by ClearNodes.
        /// </summary>
        public bool AreNodesLoaded { get; set; }

        /// <summary>
        /// Disposes each OU before emptying the list, since the wrapper created them; every load
        /// calls this first, so a reload releases the previous set.
        /// </summary>
        public void ClearNodes()
        {
            if (_nodes != null)
            {
                _nodes.ForEach(n => n.Dispose());
                _nodes.Clear();
            }
            AreNodesLoaded = false;
        }

        /// <summary>
        /// Loads the OUs and containers directly under the domain root on a pool thread;
        /// cancellation is checked before the search and after each result, and
        /// OperationCanceledException is the only error passed to the caller.
        /// </summary>
        public async Task LoadNodesAsync(CancellationToken cancellationToken, IProgress<INode> progress)
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.LoadNodesAsync__Begin:  {0}", DisplayName);
            // Runs on the caller's thread before the task starts, so the old nodes are released
            // even when the token is already cancelled.
            ClearNodes();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The token is also given to Task.Run, so an already cancelled token stops the
                // task before it opens the directory.
                await Task.Run(
                    () =>
                    {
                        // The root entry is opened inside the task, so binding to the directory
                        // happens off the caller's thread.
                        using (var de = _domain.GetDirectoryEntry())
                        {
                            if (_hasProfiler) Profiler.AddEvent("DirectoryEntry:  {0}", de.Path);
                            cancellationToken.ThrowIfCancellationRequested();
                            using (var ds = new DirectorySearcher(de,
                                ActiveDirectoryConstants.NodeCategoryFilter,
                                ActiveDirectoryConstants.NodePropertiesToLoad,
                                SearchScope.OneLevel))
                            {
                                if (_hasProfiler) Profiler.AddEvent("DirectorySearcher:  {0}", ds);
                                // Uses the small async page size so the first results arrive
                                // quickly for progress reporting, and sorts by name so items are
                                // reported alphabetically.
                                ds.Configure(SearchScope.OneLevel,
                            ActiveDirectoryConstants.LdapPageSizeAsync,
                                    ActiveDirectoryConstants.ClientSearchTimeOut,
                            referralChasingAll: true, 
                                    sort: new SortOption(ActiveDirectoryConstants.NameProperty, SortDirection.Ascending));

                                if (_hasProfiler) Profiler.AddEvent("Searcher configured");
                                using (var results = ds.FindAll())
                                {
                                    if (_hasProfiler) Profiler.AddEvent("Node Results:");
                                    foreach (SearchResult sr in results)
                                    {
                                        // Declared outside the try so the error message can name
                                        // the path of the result that failed.
                                        var currentPath = "";
                                        try
                                        {
                                            currentPath = sr.Path;
                                            OrganizationalUnit ou = ToOrganizationalUnit(sr);
                                            _nodes.Add(ou);
                                            if (_hasProfiler) Profiler.AddEvent("  {0}", ou.DN);
                                            if (progress != null)
                                            {
                                                // Called on the worker thread; the IProgress
                                                // implementation passed in decides where its handler
                                                // runs.
                                                progress.Report(ou);
                                            }
                                        }
                                        catch (OperationCanceledException)
                                        {
                                            // Rethrown so cancellation is not logged and skipped
                                            // like an ordinary bad result.
                                            throw;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Per-result failures are wrapped with the result
                                            // path, logged and skipped, so one unreadable entry
                                            // does not stop the rest of the load.
                                            var ex2 =
                                                new Exception($"Error Processing Result: {currentPath}",
                                                    ex);
                                            if (_hasProfiler) Profiler.AddEvent(ex2);
                                            _ErrorHandler(ex2);
                                        }
                                        cancellationToken.ThrowIfCancellationRequested();
                                    }
                                    if (_hasProfiler)
                                        Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                                }
                            }
                        }
                    }, cancellationToken);
                // Reached only when the whole search completed, so a logged failure leaves
                // AreNodesLoaded false while any nodes already added stay in the list.
                AreNodesLoaded = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Errors other than cancellation are logged and swallowed; callers learn of them
                // only through AreNodesLoaded.
                _ErrorHandler(ex);
            }
            finally
            {
                // In finally so the list is trimmed whether the load finished, failed or was
                // cancelled.
                _nodes.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("DomainWrapper.LoadNodesAsync__End");
            }
        }

        /// <summary>
        /// Blocking form of LoadNodesAsync with the larger page size and no sort, progress or
        /// cancellation.
        /// </summary>
        public void LoadNodes()
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.LoadNodes__Begin:  {0}", DisplayName);
            ClearNodes();

            try
            {
                using (var de = _domain.GetDirectoryEntry())
                {
                    if (_hasProfiler) Profiler.AddEvent("DirectoryEntry: {0}", de.Path);
                    using (var ds = new DirectorySearcher(de,
                        ActiveDirectoryConstants.NodeCategoryFilter,
                        ActiveDirectoryConstants.NodePropertiesToLoad,
                        SearchScope.OneLevel))
                    {
                        // Unlike the async path, no sort or referral chasing is passed, so results
                        // come in the order the server returns them.
                        ds.Configure(SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSize,
                                        ActiveDirectoryConstants.ClientSearchTimeOut);
                        using (var results = ds.FindAll())
                        {
                            if (_hasProfiler) Profiler.AddEvent("Node Results:");
                            foreach (SearchResult sr in results)
                            {
                                string currentPath = "";
                                try
                                {
                                    currentPath = sr.Path;
                                    var ou = ToOrganizationalUnit(sr);
                                    _nodes.Add(ou);
                                    if (_hasProfiler) Profiler.AddEvent("  {0}", ou.DN);
                                }
                                catch (Exception ex)
                                {
                                    _ErrorHandler(new Exception($"Error Processing Result: {currentPath}",
                                        ex));
                                }
                            }
                            if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
            }
            finally
            {
                _nodes.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("DomainWrapper.LoadNodesAsync__End");
            }

            // Placed after the try, so the flag turns true even when the search failed and the
            // error was only logged.
            AreNodesLoaded = true;
        }

        #endregion

        #region INode Groups Implementation

        public IEnumerable<IGroup> Groups => _groups;

        /// <summary>
        /// Wraps the principal's underlying DirectoryEntry; if the underlying object is not a
        /// DirectoryEntry, the as cast hands null to the Group constructor.
        /// </summary>
        private Group ToGroup(GroupPrincipal gp)
        {
            var group = new Group(gp.GetUnderlyingObject() as DirectoryEntry, _credProvider, Profiler);
            return group;
        }

        public bool AreGroupsLoaded { get; set; }

        /// <summary>
        /// Mirrors ClearNodes, skipping null entries while disposing.
        /// </summary>
        public void ClearGroups()
        {
            if (_groups != null)
            {
                _groups.ForEach(g =>
                {
                    if (g != null) g.Dispose();
                });
                _groups.Clear();
            }
            AreGroupsLoaded = false;
        }

        /// <summary>
        /// Loads the groups in the domain root container through the AccountManagement API on a
        /// pool thread, reporting each one as it is wrapped.
        /// </summary>
        public async Task LoadGroupsAsync(CancellationToken cancellationToken, IProgress<IGroup> progress)
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.LoadGroupsAsync__Begin:  {0}", DisplayName);
            ClearGroups();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await Task.Run(
                    () =>
                    {

                        // The container DN is derived again from the domain root path here rather
                        // than taken from DN.
                        var dn = _domain.GetDirectoryEntry().Path.GetDnFromLdapPath();
                        if (_hasProfiler) Profiler.AddEvent("DN: {0}", dn);
                        // Scopes the search to that container and binds with the provider's user
                        // name and password.
                        using (
                            var pc = new PrincipalContext(ContextType.Domain,
                                _credProvider.DomainName,
                                dn,
                                _credProvider.UserName,
                                _credProvider.GetInsecurePassword()))
                        {
                            if (_hasProfiler)
                                Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
                            // An empty GroupPrincipal used as a query-by-example template sets no
                            // criteria, so the searcher matches every group in the context.
                            using (var gp = new GroupPrincipal(pc))
                            {
                                using (var ds = new PrincipalSearcher(gp))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    ds.Configure(SearchScope.OneLevel,
                                ActiveDirectoryConstants.LdapPageSizeAsync,
                                        ActiveDirectoryConstants.ClientSearchTimeOut,
                                        referralChasingAll: true,
                                        sort: new SortOption(ActiveDirectoryConstants.NameProperty, SortDirection.Ascending));

                                    if (_hasProfiler) Profiler.AddEvent("PrincipalSearcher Configured");
                                    using (var results = ds.FindAll())
                                    {
                                        if (_hasProfiler) Profiler.AddEvent("Group Results:");
                                        foreach (Principal pr in results)
                                        {
                                            // Declared outside the try so the error message can
                                            // name the group that failed.
                                            var currentPath = "";
                                            try
                                            {
                                                // Non-group principals give null from the as cast
                                                // and are skipped; the using disposes each principal
                                                // once it has been wrapped.
                                                using (var un = pr as GroupPrincipal)
                                                {

                                                    if (un != null)
                                                    {
                                                        currentPath = un.DistinguishedName;
                                                        Group userInfo = ToGroup(un);
                                                        _groups.Add(userInfo);
                                                        if (progress != null)
                                                        {
                                                            progress.Report(userInfo);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (OperationCanceledException)
                                            {
                                                throw;
                                            }
                                            catch (Exception ex)
                                            {
                                                _ErrorHandler(
                                                    new Exception($"Error Processing Result: {currentPath}",
                                                        ex));
                                            }
                                            // Checked after each result so cancellation stops the
                                            // load between items.
                                            cancellationToken.ThrowIfCancellationRequested();
                                        }
                                        if (_hasProfiler)
                                            Profiler.AddEvent("Done Processing Results:  {0:N0} Groups", _groups.Count);
                                    }
                                }
                            }
                        }
                    }, cancellationToken);
                AreGroupsLoaded = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
                // Unlike the node loads, failures here are logged and also rethrown, so the
                // awaiting caller sees them and AreGroupsLoaded stays false.
                throw;
            }
            finally
            {
                _groups.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadGroupsAsync__End");
            }
        }

        /// <summary>
        /// Blocking group load with the same context and search as LoadGroupsAsync, the larger page
        /// size and no progress or cancellation.
        /// </summary>
        public void LoadGroups()
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.LoadGroups__Begin:  {0}", DisplayName);
            ClearGroups();

            try
            {
                var dn = _domain.GetDirectoryEntry().Path.GetDnFromLdapPath();
                if (_hasProfiler) Profiler.AddEvent("DN: {0}", dn);
                using (
                    var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName,
                        dn,
                        _credProvider.UserName,
                        _credProvider.GetInsecurePassword())
                    )
                {
                    if (_hasProfiler) Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
                    using (var gp = new GroupPrincipal(pc))
                    {
                        using (var ds = new PrincipalSearcher(gp))
                        {
                            if (_hasProfiler) Profiler.AddEvent("PrincipalSearcher Created");
                            ds.Configure(SearchScope.OneLevel,
                                ActiveDirectoryConstants.LdapPageSize,
                                ActiveDirectoryConstants.ClientSearchTimeOut);
                            if (_hasProfiler) Profiler.AddEvent("PrincipalSearcher Configured");
                            using (var results = ds.FindAll())
                            {
                                if (_hasProfiler) Profiler.AddEvent("Group Results");
                                // The query is lazy: nothing is read or wrapped until AddRange
                                // enumerates it, which happens while results is still open. Cast
                                // throws if a result is not a GroupPrincipal, and Distinct drops
                                // duplicates by the principals' own equality.
                                var groups = from g in results.Cast<GroupPrincipal>().Where(g => g != null).Distinct()
                                             select ToGroup(g);
                                _groups.AddRange(groups);
                                if (_hasProfiler) Profiler.AddEvent("{0:N0} Groups Loaded - details not shown.", _groups.Count());
                                if (_hasProfiler) Profiler.AddEvent("Done Processing Results");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
            }

            // Outside the try, so the flag becomes true even after a logged failure.
            AreGroupsLoaded = true;
        }

        #endregion

        #region Get OU by ID

        /// <summary>
        /// Binds straight to one object by GUID, so it is found wherever it sits in the domain; a
        /// null, empty or blank id is rejected with ArgumentNullException.
        /// </summary>
        public OrganizationalUnit GetOUByID(string id)
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.GetOUByID:  ID = {0}", id ?? "");
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            OrganizationalUnit ou = null;
            // The GUID binding form lets the server resolve the object by its objectGUID instead
            // of by a path.
            var ldapString = $"LDAP://{_domain.Name}/<GUID={id}>";
            if (_hasProfiler) Profiler.AddEvent("LDAP Path:  {0}", ldapString);
            using (var ouEntry = new DirectoryEntry(ldapString, _credProvider.UserName, _credProvider.GetInsecurePassword()))
            {
                // Reading Name forces the bind, so an unknown GUID or rejected credentials surface
                // as an exception here, which this method does not catch.
                if (_hasProfiler) Profiler.AddEvent("DE:  {0}", ouEntry.Name);
                // The entry name is the relative name, so "OU=Sales" becomes "Sales"; every
                // occurrence of "OU=" is removed, and a name with another prefix such as "CN=" is
                // kept whole.
                var ouName = ouEntry.Name.Replace(@"OU=", string.Empty);
                // The domain DN is passed as the parent whatever depth the OU actually has.
                ou = new OrganizationalUnit(ouEntry.Guid.ToString(), ouName, ouEntry.Path, DN, _credProvider);
            }

            return ou;
        }

        #endregion

        #region Find Group By ID

        /// <summary>
        /// Returns null when nothing matches, otherwise wraps the match; FindByIdentity tries the
        /// id against several identity types such as name, SID or GUID and throws if more than one
        /// principal matches.
        /// </summary>
        public Group FindGroupByID(string id)
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.FindGroupByID:  ID = {0}", id ?? "");
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            Group group;
            using (var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName,
                DN,
                _credProvider.UserName, _credProvider.GetInsecurePassword()))
            {
                if (_hasProfiler) Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
                GroupPrincipal u = GroupPrincipal.FindByIdentity(pc, id);
                if (u == null)
                {
                    @group = null;
                }
                else
                {
                    group = ToGroup(u);
                }
            }
            return group;
        }

        #endregion

        #region Search Groups Async

        /// <summary>
        /// Searches the whole domain subtree for groups, optionally narrowed by name, and reports
        /// each as a Group through progress without storing it in Groups.
        /// </summary>
        public async Task SearchGroupsAsync(CancellationToken cancellation, IProgress<Group> progress,
            string filterText = null, SearchComparisonMethod option = SearchComparisonMethod.Contains)
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.SearchGroupsAsync__Begin:  {0}", DisplayName);
            
            cancellation.ThrowIfCancellationRequested();

            // Holds one conversion task per result so the method can wait for all of them after
            // the search ends; failures inside those tasks come out of Task.WhenAll.
            var groupLoadTasks = new List<Task>();

            try
            {
                await Task.Run(() =>
                {
                    cancellation.ThrowIfCancellationRequested();

                    // Declared outside the try so the error dump in the catch can tell whether the
                    // root entry was obtained.
                    DirectoryEntry de = null;

                    try
                    {
                        using (de = _domain.GetDirectoryEntry())
                        {
                            if (_hasProfiler) Profiler.AddEvent("DirectoryEntry:  {0}", de.Path);
                            cancellation.ThrowIfCancellationRequested();


                            // Each result is wrapped on its own pool task, so reports can arrive
                            // in any order and run concurrently. Because this async lambda is used
                            // as an Action, the call in the loop gets control back at the first
                            // await; the task has been added to groupLoadTasks by then, so the
                            // list is only changed on the enumerating thread.
                            Action<SearchResult, CancellationToken> recordAction = async (res, cancelToken) =>
                            {
                                var task = Task.Run(() =>
                                {
                                    cancelToken.ThrowIfCancellationRequested();

                                    Group g;
                                    using (var user = res.GetDirectoryEntry())
                                    {
                                        g = new Group(user, _credProvider, Profiler);
                                    }
                                    if (_hasProfiler) Profiler.AddEvent("  {0}", g.LdapPath);
                                    if (progress != null)
                                    {
                                        progress.Report(g);
                                    }
                                }, cancelToken);
                                try
                                {
                                    // Added before awaiting so Task.WhenAll below waits for it,
                                    // since no caller observes this lambda's own await.
                                    groupLoadTasks.Add(task);
                                    cancelToken.ThrowIfCancellationRequested();
                                    await task;
                                }
                                catch (OperationCanceledException) { }
                                catch (Exception)
                                {
                                    // The task is in groupLoadTasks, so Task.WhenAll below reports this failure.
                                }
                                return;
                            };

                            // With no filter text, every group in the domain is returned.
                            var filter = ActiveDirectoryConstants.GroupCategoryFilter;
                            if (!string.IsNullOrEmpty(filterText))
                            {
                                // Escaped text becomes a name pattern: for text a*b, StartsWith
                                // gives a\2ab* and Contains gives *a\2ab*, which
                                // BuildInclusiveFilter turns into
                                // (&(objectCategory=group)(name=*a\2ab*)).
                                switch (option)
                                {
                                    case SearchComparisonMethod.StartsWith:
                                        filter = $"{EscapeLdapValue(filterText)}*";
                                        break;
                                    case SearchComparisonMethod.Contains:
                                        filter = $"*{EscapeLdapValue(filterText)}*";
                                        break;
                                }

                                filter = ActiveDirectoryConstants.BuildInclusiveFilter(
                                    new List<Tuple<string, string>>
                                {
                                    new Tuple<string, string>(ActiveDirectoryConstants.CategoryProperty, ActiveDirectoryConstants.GroupCategoryName),
                                    new Tuple<string, string>(ActiveDirectoryConstants.NameProperty, filter)
                                });

                            }
                            using (
                                var ds = new DirectorySearcher(de,
                                    filter))
                            {
                                if (_hasProfiler) Profiler.AddEvent("DirectorySearcher:  {0}", ds);
                                // Subtree scope with a page size of 50, requesting only the group
                                // properties; referral chasing is also set directly on the
                                // searcher just after.
                                ds.Configure(SearchScope.Subtree,
                                    50,
                                    ActiveDirectoryConstants.ClientSearchTimeOut,
                                    referralChasingAll: true,
                                    properties: ActiveDirectoryConstants.GroupPropertiesToLoad);
                                ds.ReferralChasing = ReferralChasingOption.All;

                                if (_hasProfiler) Profiler.AddEvent("Searcher configured");
                                using (var results = ds.FindAll())
                                {
                                    if (_hasProfiler) Profiler.AddEvent("Node Results:");
                                    try
                                    {
                                        foreach (SearchResult sr in results)
                                        {
                                            // Checked before each result so cancellation stops the
                                            // enumeration between items.
                                            cancellation.ThrowIfCancellationRequested();
                                            var currentPath = "";
                                            try
                                            {
                                                currentPath = sr.Path;
                                                // Returns as soon as the conversion task has been
                                                // started, so failures inside the conversion are not
                                                // caught here.
                                                recordAction(sr, cancellation);
                                            }
                                            catch (OperationCanceledException)
                                            {
                                                throw;
                                            }
                                            catch (Exception ex)
                                            {
                                                var ex2 =
                                                    new Exception($"Error Processing Result: {currentPath}",
                                                        ex);
                                                if (_hasProfiler) Profiler.AddEvent(ex2);
                                                _ErrorHandler(ex2);
                                            }
                                        }
                                    }
                                    catch (COMException classNotRegistered)
                                    {
                                        // The COM exception is likely thrown as a result of directory access failure - LDAP, Network, System failure
                                        var cnrEx =
                                            new Exception(
                                                $"LDAP, Network, or System Error Enumerating Results:  {classNotRegistered.Message}",
                                                classNotRegistered);

                                        if (_hasProfiler) Profiler.AddEvent(cnrEx);
                                        _ErrorHandler(cnrEx);
                                    }
                                    // Logged only when a profiler is present; the count comes from
                                    // the node list, not from the groups reported.
                                    if (_hasProfiler)
                                        Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure of the search is logged, a state dump is written when
                        // a profiler is present, and the exception is rethrown out of the task and
                        // this method.
                        _ErrorHandler(ex);
                        if (_hasProfiler)
                        {
                            Profiler.AddEvent("* ERROR STATE DUMP:");
                            if (de == null)
                            {
                                Profiler.AddEvent("->  Domain Directory Entry is NULL");
                            }
                            else
                            {
                                Profiler.WriteErrorDump(de);
                            }
                        }
                        throw;
                    }
                }, cancellation);

                // Runs after the search task has finished, so every conversion task is already in
                // the list; if any failed, awaiting rethrows one of their exceptions to the
                // caller.
                await Task.WhenAll(groupLoadTasks);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            finally
            {
                if (_hasProfiler) Profiler.AddEvent("DomainWrapper.SearchGroupsAsync__End");
            }
        }

        /// <summary>
        /// Searches the whole domain subtree for organizational units, optionally by name, and
        /// reports each through progress without adding it to Nodes.
        /// </summary>
        public async Task SearchOrganizationalUnitsAsync(CancellationToken cancellation, IProgress<OrganizationalUnit> progress,
            string filterText = null, SearchComparisonMethod option = SearchComparisonMethod.Contains)
        {
            if (_hasProfiler) Profiler.AddEvent("DomainWrapper.SearchOrganizationalUnitsAsync__Begin:  {0}", DisplayName);
            cancellation.ThrowIfCancellationRequested();
            try
            {
                await Task.Run(() =>
                {
                    var filter = ActiveDirectoryConstants.OUCategoryFilter;
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        // StartsWith gives a trailing wildcard only; Contains and any other option
                        // give wildcards on both sides.
                        var name = option == SearchComparisonMethod.StartsWith ? $"{EscapeLdapValue(filterText)}*" : $"*{EscapeLdapValue(filterText)}*";
                        filter = ActiveDirectoryConstants.BuildInclusiveFilter(new List<Tuple<string, string>>
                        {
                            new Tuple<string, string>(ActiveDirectoryConstants.CategoryProperty, ActiveDirectoryConstants.OuCategoryName),
                            new Tuple<string, string>(ActiveDirectoryConstants.NameProperty, name)
                        });
                    }
                    using (var de = _domain.GetDirectoryEntry())
                    using (var ds = new DirectorySearcher(de, filter))
                    {
                        // Uses the regular page size of 500 and loads only the node properties.
                        ds.Configure(SearchScope.Subtree, ActiveDirectoryConstants.LdapPageSize, ActiveDirectoryConstants.ClientSearchTimeOut,
                            isAsync: true, properties: ActiveDirectoryConstants.NodePropertiesToLoad);
                        ds.ReferralChasing = ReferralChasingOption.All;
                        using (var results = ds.FindAll())
                        {
                            foreach (SearchResult sr in results)
                            {
                                // Outside the inner try, so cancellation leaves the loop and the
                                // method instead of being logged as a bad result.
                                cancellation.ThrowIfCancellationRequested();
                                try
                                {
                                    // Results can sit at any depth, so the parent DN comes from
                                    // each result's own path rather than from the domain DN as in
                                    // ToOrganizationalUnit.
                                    var ou = new OrganizationalUnit(sr.GetGuid(), sr.GetName(), sr.Path, sr.Path.GetDnFromLdapPath().GetParentDnFromDn(), _credProvider, Profiler);
                                    if (_hasProfiler) Profiler.AddEvent("  {0}", ou.DN);
                                    progress?.Report(ou);
                                }
                                catch (Exception ex)
                                {
                                    // A result that cannot be converted is logged and skipped; the
                                    // search itself is not caught, so its failures reach the
                                    // caller.
                                    _ErrorHandler(new Exception($"Error Processing Result: {sr.Path}", ex));
                                }
                            }
                        }
                    }
                }, cancellation);
            }
            finally
            {
                if (_hasProfiler) Profiler.AddEvent("DomainWrapper.SearchOrganizationalUnitsAsync__End");
            }
        }

        /// <summary>
        /// Replaces each character that has meaning in an LDAP filter value with a backslash and
        /// two hex digits, one character at a time, so the text is matched literally. For example
        /// (a*) becomes \28a\2a\29, and all other characters pass unchanged.
        /// </summary>
        private static string EscapeLdapValue(string value)
        {
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    // Backslash is escaped as well, so a backslash in the input is not read as the
                    // start of an escape sequence.
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes and clears both lists, then drops the provider and the domain; after this,
        /// members that read _domain, such as ID or any load, throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            ClearGroups();
            ClearNodes();
            _credProvider = null;
            _domain = null;
        }


        #endregion
    }
}
