/*
 * Models a directory container that loads three child collections on demand: sub-containers
 * (nodes), groups and users, each with a clear method, a synchronous load and an asynchronous
 * load. Every load first clears its collection, which disposes the old items and resets the
 * matching loaded flag, then fills the private list again. Nodes come from a one-level
 * DirectorySearcher over this container's entry, groups from a PrincipalSearcher bound to the
 * container DN with the provider's credentials, and users from walking the entry's direct
 * children. The async variants run similar work inside Task.Run, check the cancellation token
 * between items and report each new item through IProgress. Errors on a single item are logged or
 * handled so the rest of the batch still loads, and Dispose clears all three collections.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace MeldaRix.Lorroro
{
    public sealed class OrganizationalUnit
        : ADObject, INode, ICanHaveUsers
    {
        /// <summary>
        /// Turns a search result into a child unit, passing this unit's DN as the child's parent DN
        /// and sharing the same credential provider and profiler. The lambda reads DN each time it
        /// runs, so changing DN before a load changes the parent DN the children get.
        /// </summary>
        private readonly Func<SearchResult, OrganizationalUnit> _nodeConversionFunc;
        /// <summary>
        /// Wraps a group's underlying DirectoryEntry in a Group that shares this unit's credentials
        /// and profiler.
        /// </summary>
        private readonly Func<DirectoryEntry, Group> _groupConversionFunc;

        /// <summary>
        /// Owned by this instance: ClearNodes disposes every entry before emptying the list, and
        /// each LoadNodes call starts with ClearNodes.
        /// </summary>
        private readonly List<OrganizationalUnit> _nodes = new List<OrganizationalUnit>();
        private readonly List<Group> _groups = new List<Group>();
        private readonly List<User> _users = new List<User>();

        /// <summary>
        /// DN is derived from ldapPath by GetDnFromLdapPath, so the two start in agreement.
        /// ReferralChasing defaults to All and is applied only to the child entries that
        /// LoadOuUsers walks.
        /// </summary>
        public OrganizationalUnit(string id, string displayname, string ldapPath, string parentDn, IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null) : base(id, displayname, parentDn, credProvider, profiler)
        {
            LdapPath = ldapPath;
            DN = ldapPath.GetDnFromLdapPath();
            ReferralChasing = ReferralChasingOption.All;
            _nodeConversionFunc = x => new OrganizationalUnit(x.GetGuid(), x.GetName(), x.Path, DN, _CredProvider, Profiler);
            _groupConversionFunc = groupDe => new Group(groupDe, _CredProvider, Profiler);
        }

        /// <summary>
        /// Settable, and read when the loads run: LoadGroups binds its PrincipalContext container
        /// to it, and nodes loaded afterwards get it as their parent DN.
        /// </summary>
        public string DN { get; set; }

        public ReferralChasingOption ReferralChasing { get; set; }

        #region Nodes

        /// <summary>
        /// True only after a node load finishes without an outer exception. ClearNodes resets it,
        /// and so does the start of every load.
        /// </summary>
        public bool AreNodesLoaded { get; set; }
        /// <summary>
        /// Exposes the live list rather than a copy, so its contents change on the next load or
        /// clear.
        /// </summary>
        public IEnumerable<INode> Nodes { get { return _nodes; } }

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
        /// Clears first, so a canceled or failed load leaves AreNodesLoaded false, with _nodes
        /// empty or partly filled. The one-level search uses the node category filter and the
        /// name-ascending sort. Each result is converted, added and reported to progress in the
        /// order it arrives.
        /// </summary>
        public  async Task LoadNodesAsync(CancellationToken cancellationToken, IProgress<INode> progress)
        {
            if (_hasProfiler) Profiler.AddEvent("OU.LoadNodesAsync__Begin:  {0}", DisplayName);

            ClearNodes();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await Task.Run(() =>
                {
                    using (var deNodesOu = _GetDirectoryEntry())
                    {
                        // A null entry returns from the lambda without an exception, so the load
                        // still counts as finished and AreNodesLoaded becomes true with no nodes.
                        if (deNodesOu == null)
                        {
                            if(_hasProfiler) Profiler.AddEvent("NULL Directory Entry");
                            return;
                        }
                        cancellationToken.ThrowIfCancellationRequested();

                        using (var ouSearcher = new DirectorySearcher(deNodesOu,
                            ActiveDirectoryConstants.NodeCategoryFilter, ActiveDirectoryConstants.NodePropertiesToLoad,
                            SearchScope.OneLevel))
                        {
                            ouSearcher.Configure(SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSize,
                                ActiveDirectoryConstants.ClientSearchTimeOut, true,
                                new SortOption("name", SortDirection.Ascending));

                            using (var results = ouSearcher.FindAll())
                            {
                                if (_hasProfiler) Profiler.AddEvent("Node Results:");
                                foreach (SearchResult result in results)
                                {
                                    // Declared outside the try so the error message can name the
                                    // failing result. It stays empty if reading Path itself
                                    // throws.
                                    string strResultPath = "";
                                    try
                                    {
                                        strResultPath = result.Path;
                                        var ou = _nodeConversionFunc.Invoke(result);
                                        _nodes.Add(ou);
                                        if (_hasProfiler) Profiler.AddEvent("  {0}", ou.DN);
                                        if (progress != null) progress.Report(ou);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // Cancellation is rethrown before the general catch so the
                                        // per-result handler does not swallow it.
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        _ErrorHandler(new Exception(string.Format("Error Processing Result: {0}", strResultPath), ex));
                                    }
                                    // Checked after every result, so cancellation stops the load
                                    // between results. Nodes already added stay in _nodes.
                                    cancellationToken.ThrowIfCancellationRequested();
                                }
                                if (_hasProfiler)
                                    Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                            }
                        }
                    }
                }, cancellationToken);

                // Reached only when Task.Run completes without throwing.
                AreNodesLoaded = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other failures go to the error handler and are not rethrown, so callers see a
                // completed task with AreNodesLoaded false.
                _ErrorHandler(ex);
            }
            finally
            {
                // Runs on success, cancellation and failure alike, shrinking the list's capacity
                // to its count.
                _nodes.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadNodesAsync__End");
            }
        }

        /// <summary>
        /// Synchronous form of LoadNodesAsync, with no cancellation token and no progress
        /// reporting. Its Configure call passes no sort option, so results keep the server's order
        /// instead of being sorted by name.
        /// </summary>
        public void LoadNodes()
        {
            if (_hasProfiler) Profiler.AddEvent("OU.LoadNodes__Begin: {0}", DisplayName);

            ClearNodes();

            try
            {
                using (var deNodesOu = _GetDirectoryEntry())
                {
                    if (deNodesOu == null)
                    {
                        if (_hasProfiler) Profiler.AddEvent("NULL Directory Entry");
                        return;
                    }

                    using (var ouSearcher = new DirectorySearcher(deNodesOu,
                        ActiveDirectoryConstants.NodeCategoryFilter,
                        ActiveDirectoryConstants.NodePropertiesToLoad,
                        SearchScope.OneLevel))
                    {
                        ouSearcher.Configure(SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSize,
                            ActiveDirectoryConstants.ClientSearchTimeOut);

                        var results = ouSearcher.FindAll();

                        if (_hasProfiler) Profiler.AddEvent("Node Results:");
                        foreach (SearchResult result in results)
                        {
                            string strResultPath = "";

                            try
                            {
                                strResultPath = result.Path;
                                var ou = _nodeConversionFunc.Invoke(result);
                                _nodes.Add(ou);
                                if (_hasProfiler) Profiler.AddEvent("  {0}", ou.DN);
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                _ErrorHandler(new Exception(string.Format("Error Processing Result: {0}", strResultPath), ex));
                            }
                        }
                        // The results collection is disposed explicitly once the loop has walked
                        // every result.
                        results.Dispose();

                        if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                    }
                }

                AreNodesLoaded = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
            }
            finally
            {
                _nodes.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadNodesAsync__End");
            }
        }


        #endregion Nodes

        #region Groups

        /// <summary>
        /// True only after a group load completes. ClearGroups resets it.
        /// </summary>
        public bool AreGroupsLoaded { get; set; }
        public IEnumerable<IGroup> Groups { get { return _groups; } }

        /// <summary>
        /// Unlike the node and user lists, this one skips null entries when disposing.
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
        /// Binds a PrincipalContext to the domain, using DN as the container and the provider's
        /// plain-text password. A GroupPrincipal with no properties set serves as a
        /// query-by-example that matches groups, and the search covers one level. Every error,
        /// including one while connecting, goes to _ErrorHandler and is not rethrown.
        /// </summary>
        public void LoadGroups()
        {
            if (_hasProfiler) Profiler.AddEvent("OU.LoadGroups__Begin:  {0}", DisplayName);

            ClearGroups();

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Domain, _CredProvider.DomainName, DN,
                    _CredProvider.UserName, _CredProvider.GetInsecurePassword()))
                {
                    if (_hasProfiler)
                        Profiler.AddEvent("PrincipalContext - Container:  {0}",
                            principalContext.Container);

                    using (var groupPrincipal = new GroupPrincipal(principalContext))
                    {
                        using (var principalSearcher = new PrincipalSearcher(groupPrincipal))
                        {
                            principalSearcher.Configure(SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSize,
                                ActiveDirectoryConstants.ClientSearchTimeOut);

                            using (var results = principalSearcher.FindAll())
                            {
                                if (_hasProfiler) Profiler.AddEvent("Group Results:");

                                // Drops nulls, removes duplicates by GroupPrincipal equality and
                                // materializes the results, so the count is known before
                                // conversion.
                                var groupResults = results
                                        .Cast<GroupPrincipal>()
                                        .Where(g => g != null)
                                        .Distinct()
                                        .ToArray();
                                // Presizing the list to the result count avoids growing it during
                                // the loop. For example, 40 results give a capacity of 40.
                                _groups.Capacity = groupResults.Count();
                                foreach (var g in groupResults)
                                {
                                    string strResultPath = g.DistinguishedName;

                                    try
                                    {
                                        // The "as" cast passes null to the conversion if the
                                        // underlying object is not a DirectoryEntry.
                                        var groupAd = _groupConversionFunc.Invoke(g.GetUnderlyingObject() as DirectoryEntry);

                                        _groups.Add(groupAd);
                                    }
                                    catch (Exception ex)
                                    {
                                        _ErrorHandler(new Exception(string.Format("Error Processing Result: {0}", strResultPath),
                                            ex));
                                    }
                                }
                                if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Groups", _groups.Count);
                            }
                        }
                    }
                }
                // Set even when some groups failed conversion, since those failures are handled
                // per item.
                AreGroupsLoaded = true;
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
            }
            finally
            {
                _groups.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadGroups__End");
            }
        }

        /// <summary>
        /// Unlike LoadGroups, it enumerates results lazily and uses the "as" cast instead of Cast.
        /// It also uses the async page size and sorts by name.
        /// </summary>
        public async Task LoadGroupsAsync(CancellationToken cancellationToken, IProgress<IGroup> progress)
        {
            if (_hasProfiler) Profiler.AddEvent("OU.LoadGroupsAsync__Begin:  {0}", DisplayName);

            ClearGroups();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await Task.Run(() =>
                {
                    using (var principalContext = new PrincipalContext(ContextType.Domain, _CredProvider.DomainName, DN,
                        _CredProvider.UserName, _CredProvider.GetInsecurePassword()))
                    {
                        if (_hasProfiler)
                            Profiler.AddEvent("PrincipalContext - Container:  {0}",
                                principalContext.Container);

                        using (var groupPrincipal = new GroupPrincipal(principalContext))
                        {
                            using (var principalSearcher = new PrincipalSearcher(groupPrincipal))
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                principalSearcher.Configure(SearchScope.OneLevel,
                                    ActiveDirectoryConstants.LdapPageSizeAsync,
                                    ActiveDirectoryConstants.ClientSearchTimeOut, true,
                                    new SortOption("name", SortDirection.Ascending));
                                using (var results = principalSearcher.FindAll())
                                {
                                    if (_hasProfiler) Profiler.AddEvent("Group Results:");
                                    // Non-group principals are skipped, but the token is still
                                    // checked after each one, so cancellation can stop the loop on
                                    // any item.
                                    foreach (var p in results)
                                    {
                                        string strResultPath = "";
                                        try
                                        {
                                            var g = p as GroupPrincipal;
                                            if (g != null)
                                            {
                                                strResultPath = g.DistinguishedName;

                                                var groupAd = _groupConversionFunc.Invoke(g.GetUnderlyingObject() as DirectoryEntry);
                                                _groups.Add(groupAd);
                                                // Progress gets each group right after it is added,
                                                // so a consumer can show groups before the load
                                                // finishes.
                                                if (progress != null) progress.Report(groupAd);
                                            }
                                            cancellationToken.ThrowIfCancellationRequested();
                                        }
                                        catch (OperationCanceledException)
                                        {
                                            // The token check inside the try throws
                                            // OperationCanceledException, which is rethrown here
                                            // instead of being reported as a per-item error.
                                            throw;
                                        }
                                        catch (Exception ex)
                                        {
                                            _ErrorHandler(
                                                new Exception(string.Format("Error Processing Result: {0}", strResultPath),
                                                    ex));
                                        }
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
            }
            finally
            {
                _groups.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadGroupsAsync__End");
            }
        }


        #endregion Groups

        #region Users

        public bool AreUsersLoaded { get; set; }
        /// <summary>
        /// Set when any child entry fails to load, and by LoadUsers when the whole load fails. The
        /// outer catch of LoadUsersAsync does not set it. ClearUsers resets it.
        /// </summary>
        public bool HasInternalUserLoadError { get; private set; }

        /// <summary>
        /// Three-valued: null until a load completes, then false for zero users and true otherwise.
        /// For example, a loaded unit with 3 users gives true.
        /// </summary>
        public bool? HasUsers { get { return AreUsersLoaded ? (bool?)(_users.Count > 0) : null; } }
        public IEnumerable<IUser> Users { get { return _users; } }

        /// <summary>
        /// Clears both the loaded flag and the error flag, so a later reload starts with no
        /// leftover error state.
        /// </summary>
        public void ClearUsers()
        {
            if (_users != null)
            {
                _users.ForEach(u => u.Dispose());
                _users.Clear();
            }
            AreUsersLoaded = false;
            HasInternalUserLoadError = false;
        }

        /// <summary>
        /// Runs LoadOuUsers on the thread pool with loadUserDetails left false. Unlike the node and
        /// group loads, non-cancellation errors are passed to _ErrorHandler and then rethrown, so
        /// the returned task faults.
        /// </summary>
        public async Task LoadUsersAsync(CancellationToken cancellationToken, IProgress<IUser> progress = null)
        {
            if (_hasProfiler) Profiler.AddEvent("OU.LoadUsersAsync__Begin:  {0}", DisplayName);

            ClearUsers();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await Task.Run(() =>
                {
                    LoadOuUsers(cancellationToken, false, progress);
                }, cancellationToken);

                AreUsersLoaded = true;
                if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Users", _users.Count);
            }
            catch (OperationCanceledException)
            {
                AreUsersLoaded = false;
                throw;
            }
            catch (Exception ex)
            {
                AreUsersLoaded = false;
                _ErrorHandler(ex);
                throw;
            }
            finally
            {
                _users.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadUsersAsync__End");
            }
        }

        /// <summary>
        /// Synchronous form that can pass loadUserDetails on to each User. It still honors the
        /// token inside LoadOuUsers, and it rethrows failures after marking
        /// HasInternalUserLoadError.
        /// </summary>
        public void LoadUsers(CancellationToken cancellationToken, bool loadUserDetails = false)
        {
            if (_hasProfiler) Profiler.AddEvent("OU.LoadUsers__Begin:  {0}", DisplayName);

            ClearUsers();

            try
            {
                LoadOuUsers(cancellationToken, loadUserDetails);

                AreUsersLoaded = true;
                if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Users", _users.Count);
            }
            catch (OperationCanceledException)
            {
                AreUsersLoaded = false;
                throw;
            }
            catch (Exception ex)
            {
                AreUsersLoaded = false;
                HasInternalUserLoadError = true;
                _ErrorHandler(ex);
                throw;
            }
            finally
            {
                _users.TrimExcess();
                if (_hasProfiler) Profiler.AddEvent("OU.LoadUsers__End");
            }
        }

        /// <summary>
        /// Walks the entry's direct children instead of running a search. Each child gets the
        /// referral option, and only children whose schema class is user, compared without regard
        /// to case, become User objects. Each enumerated child entry is disposed in the finally
        /// once it has been handled.
        /// </summary>
        private void LoadOuUsers(CancellationToken cancellationToken, bool loadUserDetails = false, IProgress<IUser> progress = null)
        {
            using (var deOu = _GetDirectoryEntry())
            {
                foreach (DirectoryEntry de in deOu.Children)
                {
                    try
                    {
                        de.Options.Referral = ReferralChasing;

                        if (de.SchemaClassName.Equals("user", StringComparison.OrdinalIgnoreCase))
                        {
                            var u = new User(de, _CredProvider, Profiler, loadUserDetails);
                            _users.Add(u);
                            if (progress != null) progress.Report(u);
                            // The token is checked only after a user is added, so a run of
                            // non-user children is not interrupted.
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A failing child only sets the flag and, when a profiler exists, logs an
                        // event. It does not reach _ErrorHandler, and the loop moves on to the
                        // next child.
                        HasInternalUserLoadError = true;
                        if (_hasProfiler)
                            Profiler.AddEvent(new Exception(string.Format("Error Processing Group Member:  {0}", ex.Message),
                                ex));
                    }
                    finally
                    {
                        if (de != null) de.Dispose();
                    }
                }
            }
        }
        #endregion Users


        /// <summary>
        /// Disposes every loaded node, group and user through the three clear methods, leaving all
        /// loaded flags false.
        /// </summary>
        public override void Dispose()
        {
            ClearNodes();
            ClearGroups();
            ClearUsers();
        }
    }
}
