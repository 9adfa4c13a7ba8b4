using MeldaRix.Client.Windows.AD.Enums;
using MeldaRix.Client.Windows.AD.Helpers;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.AD
{

    /// <summary>
    /// Acts as a root node whose Nodes are the OUs one level below the domain object and whose ID
    /// and DisplayName are both the domain name.
    /// </summary>
    public sealed class DomainWrapper : INode, IADObject, System.IDisposable
    {
        /// <summary>
        /// Set once by the constructor and cleared only by Dispose; most members dereference it, so
        /// the wrapper cannot be used after Dispose.
        /// </summary>
        private Domain _domain;
        /// <summary>
        /// LDAP path of the domain root entry, captured at construction; DN is derived from it.
        /// </summary>
        private readonly string _ldapPath;
        /// <summary>
        /// Supplies the domain name, user name, password and pass-through choice; the principal
        /// contexts and the GUID binding below always pass its user name and password, whatever
        /// UsePassThrough says.
        /// </summary>
        private IDomainCredentialProvider _credProvider;
        /// <summary>
        /// Mirrors whether _profiler is non-null and is recomputed by the Profiler setter; the load
        /// methods test this flag, while the search methods use the null-conditional operator on
        /// Profiler instead.
        /// </summary>
        private bool _hasProfiler;
        private IDiagnosticProfiler _profiler;
        /// <summary>
        /// OUs owned by this wrapper: ClearNodes disposes them, so any item handed out through
        /// Nodes is disposed on the next load, clear or Dispose.
        /// </summary>
        private readonly List<OrganizationalUnit> _nodes = new List<OrganizationalUnit>();
        /// <summary>
        /// Groups owned by this wrapper, with the same ownership rule as _nodes but managed by
        /// ClearGroups.
        /// </summary>
        private readonly List<Group> _groups = new List<Group>();


        /// <summary>
        /// Binds to the domain named by the credential provider and derives DN. Throws
        /// ArgumentNullException for a null provider, and a plain Exception when the bound domain
        /// is null or its name is blank.
        /// </summary>
        public DomainWrapper(IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null)
        {
            // Assigned before the null check so the begin event is recorded even when construction
            // then fails; the setter also updates _hasProfiler.
            Profiler = profiler;
            if (Profiler != null)
            {
                Profiler.AddEvent("DomainWrapper.ctor__Begin");
            }

            if (credProvider == null)
            {
                throw new ArgumentNullException("credProvider");
            }
            _credProvider = credProvider;

            // With pass-through, the context is built from the domain name alone, so the bind uses
            // the current process's security context; otherwise the stored user name and password
            // are passed.
            if (_credProvider.UsePassThrough)
            {
                var context = new DirectoryContext(DirectoryContextType.Domain, _credProvider.DomainName);
                // GetDomain throws when the domain cannot be reached, so a connection failure ends
                // the constructor with that exception.
                this._domain = Domain.GetDomain(context);
            }
            else
            {
                var context = new DirectoryContext(DirectoryContextType.Domain, _credProvider.DomainName, _credProvider.UserName, _credProvider.GetInsecurePassword());
                this._domain = Domain.GetDomain(context);
            }

            if (_domain == null)
            {
                throw new Exception("Null Domain returned from attempt to connect.");
            }
            if (Profiler != null)
            {
                Profiler.AddEvent("Connected to Domain: {0}", _domain.Name);
            }
            // A blank name would leave ID and DisplayName empty, so it is rejected here.
            if (string.IsNullOrWhiteSpace(_domain.Name))
            {
                throw new Exception("Domain connected successfully but name is Null or WhiteSpace.");
            }

            // Create the initial LDAP path for interacting with the Active Directory.
            var de = _domain.GetDirectoryEntry();
            // DN holds the distinguished-name part of this path as extracted by the
            // GetDnFromLdapPath helper, and later serves as the container for principal contexts
            // and as the DN given to OUs.
            _ldapPath = de.Path;
            DN = _ldapPath.GetDnFromLdapPath();

            if (Profiler != null)
            {
                Profiler.AddEvent("DomainWrapper.ctor__End");
            }
        }

        #region << Internal Helpers >>        

        /// <summary>
        /// Writes the message as a trace error and then the full exception text indented one level,
        /// and forwards the exception to the profiler when one is set. It never rethrows, so each
        /// caller decides whether to continue or throw.
        /// </summary>
        void _ErrorHandler(Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ex.Message);
            System.Diagnostics.Trace.Indent();
            System.Diagnostics.Trace.WriteLine(ex.ToString());
            System.Diagnostics.Trace.Unindent();
            if (this._hasProfiler)
            {
                _profiler.AddEvent(ex);
            }            
        }


        #endregion << Internal Helpers >>

        #region << INode Implementation >>

        /// <summary>
        /// ID and DisplayName both return the domain name, which the constructor has already
        /// checked is not blank.
        /// </summary>
        public string ID { get { return this._domain.Name; } }

        public string DisplayName { get { return this._domain.Name; } }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public string DN { get; private set; }

        public IDiagnosticProfiler Profiler
        {
            get
            {
                return _profiler;
            }
            set
            {
                // Only a different reference is stored, but _hasProfiler is recomputed on every
                // set, so assigning null switches off every flag-guarded trace.
                if (_profiler != value)
                {
                    _profiler = value;
                }

                _hasProfiler = _profiler != null;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so it reflects clears and loads as they happen,
        /// including the partial contents left by a failed or cancelled load.
        /// </summary>
        public IEnumerable<INode> Nodes
        {
            get
            {
                return _nodes;
            }
        }

        /// <summary>
        /// Builds an OU from one search result, using the result helpers for its GUID and name, its
        /// LDAP path, the domain's DN, the shared credential provider and the current profiler.
        /// </summary>
        private OrganizationalUnit ToOrganizationalUnit(SearchResult searchResult)
        {
            var result = new OrganizationalUnit
            (
                searchResult.GetGuid(),
                searchResult.GetName(),
                searchResult.Path,
                DN,
                _credProvider,
                Profiler
            );

            return result;
        }

        /// <summary>
        /// Public setter, so callers can reset or force the flag independently of the list
        /// contents.
        /// </summary>
        public bool AreNodesLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Disposes every OU before emptying the list, then marks the nodes as not loaded.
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
        /// Replaces the OU list with the OUs found one level under the domain root, sorted by name.
        /// On cancellation it rethrows and leaves AreNodesLoaded false, keeping any OUs already
        /// added; any other failure outside a single result is logged and swallowed, which also
        /// leaves the flag false.
        /// </summary>
        public async Task LoadNodesAsync(CancellationToken cancellationToken, IProgress<INode> progress)
        {

            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.LoadNodesAsync__Begin:  {0}", this.DisplayName);
            }

            // Clearing first means the list is empty and the flag false even when the token is
            // already cancelled on the next line.
            ClearNodes();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Passing the token to Task.Run lets an early cancellation skip the delegate
                // entirely; the directory calls inside block, so they run on the thread pool.
                await Task.Run(() =>
                {
                    // A fresh root entry is obtained for each load and disposed along with the
                    // searcher and results.
                    using (var domainEntry = this._domain.GetDirectoryEntry())
                    {
                        if (_hasProfiler)
                        {
                            Profiler.AddEvent("DirectoryEntry:  {0}", domainEntry.Path);
                        }
                        cancellationToken.ThrowIfCancellationRequested();

                        // OneLevel scope returns only direct children of the domain object that
                        // match the node filter, loading only the node property list.
                        using (var dirSearcher = new DirectorySearcher(domainEntry, ActiveDirectoryConstants.NodeCategoryFilter, ActiveDirectoryConstants.NodePropertiesToLoad, SearchScope.OneLevel))
                        {
                            if (_hasProfiler)
                            {
                                Profiler.AddEvent("DirectorySearcher:  {0}", dirSearcher);
                            }

                            // The async loader uses the async page size and an ascending sort on
                            // name, so OUs are added and reported in name order.
                            AdSearchExtensions.Configure(dirSearcher, SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSizeAsync, ActiveDirectoryConstants.ClientSearchTimeOut, true, new SortOption("name", SortDirection.Ascending));

                            if (_hasProfiler)
                            {
                                Profiler.AddEvent("Searcher configured");
                            }

                            // The result collection holds an unmanaged search handle, which
                            // disposing it releases.
                            using (var results = dirSearcher.FindAll())
                            {
                                if (_hasProfiler)
                                {
                                    Profiler.AddEvent("Node Results:");
                                }

                                foreach (SearchResult r in results)
                                {
                                    // Starts empty so the error message still has a value when
                                    // reading Path itself throws.
                                    string path = "";
                                    try
                                    {
                                        path = r.Path;
                                        var ou = this.ToOrganizationalUnit(r);
                                        _nodes.Add(ou);
                                        if (_hasProfiler)
                                        {
                                            Profiler.AddEvent("  {0}", ou.DN);
                                        }

                                        if (progress != null)
                                        {
                                            progress.Report(ou);
                                        }

                                    }
                                    catch (OperationCanceledException) //Task manager cancellation.
                                    {
                                        // Rethrown unchanged so a cancellation raised during item
                                        // work, for example from the progress callback, is not
                                        // wrapped and logged as a per-result error.
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other failure is wrapped with the result's path and
                                        // logged, and the loop goes on with the next result.
                                        var errEx = new Exception(string.Format("Error Processing Result: {0}", path), ex);
                                        if (_hasProfiler)
                                        {
                                            Profiler.AddEvent(errEx);
                                        }
                                        _ErrorHandler(errEx);
                                    }

                                    // Checked after each result, so cancellation stops between OUs
                                    // and keeps those already added.
                                    cancellationToken.ThrowIfCancellationRequested();
                                }

                                if (_hasProfiler)
                                {
                                    Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                                }

                            }

                        }

                    }

                }, cancellationToken);

                // Reached only when the task completes without throwing.
                this.AreNodesLoaded = true;
            }
            catch (OperationCanceledException) //Task manager cancellation.
            {
                // Cancellation propagates to the caller; the flag stays false.
                throw;
            }
            catch (Exception ex)
            {
                // Bind or search failures are logged but not rethrown, so the caller's task
                // completes normally with AreNodesLoaded still false.
                _ErrorHandler(ex);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, shrinking the list's capacity
                // to its count.
                _nodes.TrimExcess();
                if (_hasProfiler)
                {
                    Profiler.AddEvent("DomainWrapper.LoadNodesAsync__End");
                }
            }
        }

        /// <summary>
        /// Synchronous counterpart with no progress, no cancellation, no sort and the normal page
        /// size. Because the catch swallows errors and the flag is set after the finally,
        /// AreNodesLoaded ends up true even when the search failed.
        /// </summary>
        public void LoadNodes()
        {
            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.LoadNodes__Begin:  {0}", DisplayName);
            }

            ClearNodes();

            try
            {
                using (var domainEntry = this._domain.GetDirectoryEntry())
                {
                    if (_hasProfiler)
                    {
                        Profiler.AddEvent("DirectoryEntry: {0}", domainEntry.Path);
                    }

                    using (var dirSearcher = new DirectorySearcher(domainEntry, ActiveDirectoryConstants.NodeCategoryFilter, ActiveDirectoryConstants.NodePropertiesToLoad, SearchScope.OneLevel))
                    {
                        // Configured without the async page size or a sort, so results arrive in
                        // server order.
                        AdSearchExtensions.Configure(dirSearcher, SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSize, ActiveDirectoryConstants.ClientSearchTimeOut);

                        using (var results = dirSearcher.FindAll())
                        {
                            if (_hasProfiler)
                            {
                                Profiler.AddEvent("Node Results:");
                            }

                            foreach (SearchResult r in results)
                            {
                                string path = "";
                                try
                                {
                                    path = r.Path;
                                    var ou = this.ToOrganizationalUnit(r);
                                    _nodes.Add(ou);
                                    if (_hasProfiler)
                                    {
                                        Profiler.AddEvent("  {0}", ou.DN);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A bad result is wrapped with its path and logged, and the
                                    // loop continues.
                                    _ErrorHandler(new Exception(string.Format("Error Processing Result: {0}", path), ex));
                                }
                            }

                            if (_hasProfiler)
                            {
                                Profiler.AddEvent("Done Processing Results:  {0:N0} Nodes", _nodes.Count);
                            }

                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // Swallowed: the caller sees no exception and only the trace and profiler record
                // the failure.
                _ErrorHandler(ex);
            }
            finally
            {
                _nodes.TrimExcess();
                if (_hasProfiler)
                {
                    Profiler.AddEvent("DomainWrapper.LoadNodesAsync__End");
                }
            }
            // Set unconditionally once the try block has finished or its error has been logged.
            AreNodesLoaded = true;
        }



        #endregion INode Implementation

        #region  << Groups >>

        /// <summary>
        /// Returns the live list, with the same partial-contents caveat as Nodes.
        /// </summary>
        public IEnumerable<IGroup> Groups
        {
            get
            {
                return this._groups;
            }
        }

        /// <summary>
        /// Wraps the principal's underlying object; the as-cast gives null when that object is not
        /// a DirectoryEntry, and Group then receives null.
        /// </summary>
        private Group ToGroup(GroupPrincipal gp)
        {
            var result = new Group
            (
                gp.GetUnderlyingObject() as DirectoryEntry,
                _credProvider,
                Profiler
            );

            return result;
        }

        public bool AreGroupsLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Skips null entries while disposing, then empties the list and resets the flag.
        /// </summary>
        public void ClearGroups()
        {
            if (_groups != null)
            {
                _groups.ForEach(g => { if (g != null) { g.Dispose(); } });
                _groups.Clear();
            }
            this.AreGroupsLoaded = false;
        }

        /// <summary>
        /// Replaces the group list with the groups from a one-level principal search under the
        /// domain DN. Unlike LoadNodesAsync, a non-cancellation failure is logged and then
        /// rethrown, so the returned task faults; AreGroupsLoaded becomes true only on full
        /// success.
        /// </summary>
        public async Task LoadGroupsAsync(CancellationToken cancellationToken, IProgress<IGroup> progress)
        {

            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.LoadGroupsAsync__Begin:  {0}", DisplayName);
            }

            // Clears before the cancellation check, as in LoadNodesAsync.
            ClearGroups();
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await Task.Run(() =>
                 {
                     // Recomputes the DN from a new root entry rather than reading the cached DN
                     // property.
                     var dn = _domain.GetDirectoryEntry().Path.GetDnFromLdapPath();

                     if (_hasProfiler)
                     {
                         Profiler.AddEvent("DN: {0}", dn);
                     }

                     // The context is rooted at the domain DN and always binds with the stored
                     // user name and password.
                     using (var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName, dn, _credProvider.UserName, _credProvider.GetInsecurePassword()))
                     {
                         if (_hasProfiler)
                         {
                             Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
                         }

                         // An empty GroupPrincipal acts as a query-by-example filter that matches
                         // any group in the context.
                         using (var group = new GroupPrincipal(pc))
                         {
                             using (var searcher = new PrincipalSearcher(group))
                             {
                                 cancellationToken.ThrowIfCancellationRequested();

                                 // The shared Configure helper is applied to the PrincipalSearcher
                                 // with one-level scope, the async page size and a name sort, as
                                 // in the node loader.
                                 AdSearchExtensions.Configure(searcher, SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSizeAsync, ActiveDirectoryConstants.ClientSearchTimeOut, true, new SortOption("name", SortDirection.Ascending));
                                 if (_hasProfiler)
                                 {
                                     Profiler.AddEvent("PrincipalSearcher Configured");
                                 }

                                 using (var results = searcher.FindAll())
                                 {
                                     if (_hasProfiler)
                                     {
                                         Profiler.AddEvent("Group Results:");
                                     }

                                     // Results come back as Principal objects; the as-cast skips
                                     // anything that is not a GroupPrincipal, and the using
                                     // disposes each principal after it has been wrapped.
                                     foreach (var r in results)
                                     {
                                         var path = "";
                                         try
                                         {
                                             using (var currentGroup = r as GroupPrincipal)
                                             {
                                                 if (currentGroup != null)
                                                 {
                                                     // The distinguished name is captured before
                                                     // wrapping, so a failure in ToGroup is logged with
                                                     // it.
                                                     path = currentGroup.DistinguishedName;
                                                     var g = this.ToGroup(currentGroup);
                                                     _groups.Add(g);
                                                     if (progress != null)
                                                     {
                                                         progress.Report(g);
                                                     }
                                                 }
                                             }

                                         }
                                         catch (OperationCanceledException) //Task manager cancellation.
                                         {
                                             throw;
                                         }
                                         catch (Exception ex)
                                         {
                                             _ErrorHandler(new Exception(string.Format("Error Processing Result: {0}", path), ex));
                                         }

                                         // Checked after each result, so cancellation keeps the
                                         // groups already added.
                                         cancellationToken.ThrowIfCancellationRequested();
                                     }

                                     if (_hasProfiler)
                                     {
                                         Profiler.AddEvent("Done Processing Results:  {0:N0} Groups", _groups.Count);
                                     }
                                 }
                             }
                         }
                     }

                 }, cancellationToken);

                // Reached only when the whole task completes without throwing.
                AreGroupsLoaded = true;
            }
            catch (OperationCanceledException) //Task manager cancellation.
            {
                throw;
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
                // Rethrown after logging, so callers must handle failures of the async group load.
                throw;
            }
            finally
            {
                // Runs on every exit path, trimming capacity to the loaded count.
                _groups.TrimExcess();

                if (_hasProfiler)
                {
                    Profiler.AddEvent("OU.LoadGroupsAsync__End");
                }
            }
        }

        /// <summary>
        /// Synchronous group load with no per-result error handling: any failure, including one
        /// while wrapping a single group, ends the load and is logged and swallowed, and
        /// AreGroupsLoaded is still set to true afterwards.
        /// </summary>
        public void LoadGroups()
        {
            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.LoadGroups__Begin:  {0}", DisplayName);
            }

            ClearGroups();

            try
            {
                var dn = _domain.GetDirectoryEntry().Path.GetDnFromLdapPath();

                if (_hasProfiler)
                {
                    Profiler.AddEvent("DN: {0}", dn);
                }

                using (var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName, dn, _credProvider.UserName, _credProvider.GetInsecurePassword()))
                {
                    if (_hasProfiler)
                    {
                        Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
                    }
                    using (var group = new GroupPrincipal(pc))
                    {
                        using (var searcher = new PrincipalSearcher(group))
                        {
                            if (_hasProfiler)
                            {
                                Profiler.AddEvent("PrincipalSearcher Created");
                            }
                            // Uses the normal page size and no sort.
                            AdSearchExtensions.Configure(searcher, SearchScope.OneLevel, ActiveDirectoryConstants.LdapPageSize, ActiveDirectoryConstants.ClientSearchTimeOut);
                            
                            if (_hasProfiler)
                            {
                                Profiler.AddEvent("PrincipalSearcher Configured");
                            }
                            using (var results = searcher.FindAll())
                            {
                                if (_hasProfiler)
                                {
                                    Profiler.AddEvent("Group Results");
                                }
                                // Cast expects every result to be a GroupPrincipal; nulls are then
                                // filtered, Distinct relies on the principals' own equality, and
                                // Select is lazy, so ToGroup runs only while AddRange enumerates,
                                // with the results collection still open.
                                var g = results.Cast<GroupPrincipal>().Where(o => o != null).Distinct().Select(ToGroup);
                                this._groups.AddRange(g);
                                if (_hasProfiler)
                                {
                                    Profiler.AddEvent("{0:N0} Groups Loaded - details not shown.", _groups.Count());
                                }
                                if (_hasProfiler)
                                {
                                    Profiler.AddEvent("Done Processing Results");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorHandler(ex);
            }
            // Set whether or not the try block succeeded.
            AreGroupsLoaded = true;
        }

        /// <summary>
        /// Returns the first group whose account name equals the argument, or null when none
        /// matches; a null or blank name throws ArgumentNullException.
        /// </summary>
        public Principal FindGroupPrincipalBySamAccountName(string samAccountName)
        {
            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.FindGroupPrincipalBySamAccountName:  SamAccountName = {0}", samAccountName ?? "");
            }

            // The check comes after the trace event, so even a rejected value is recorded, with
            // null shown as empty.
            if (string.IsNullOrWhiteSpace(samAccountName))
            {
                throw new ArgumentNullException("samAccountName");
            }

            // Not disposed here: the principal returned goes on using its context.
            var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName, DN, _credProvider.UserName, _credProvider.GetInsecurePassword());
            if (_hasProfiler)
            {
                Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
            }

            var filter = new GroupPrincipal(pc);
            filter.SamAccountName = samAccountName; //ex: Group-12345

            // Only the searcher is disposed; the filter principal and the context remain alive
            // together with the returned principal.
            using (var searcher = new PrincipalSearcher(filter))
            {
                return searcher.FindOne();
            }
        }

        /// <summary>
        /// Same lookup as FindGroupPrincipalBySamAccountName, using a UserPrincipal filter so only
        /// user accounts match; it returns the first match or null.
        /// </summary>
        public Principal FindUserPrincipalBySamAccountName(string samAccountName)
        {
            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.FindUserPrincipalBySamAccountName:  SamAccountName = {0}", samAccountName ?? "");
            }

            if (string.IsNullOrWhiteSpace(samAccountName))
            {
                throw new ArgumentNullException("samAccountName");
            }

            // Not disposed here: the principal returned goes on using its context.
            var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName, DN, _credProvider.UserName, _credProvider.GetInsecurePassword());
            if (_hasProfiler)
            {
                Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
            }

            var filter = new UserPrincipal(pc);
            filter.SamAccountName = samAccountName; //ex: User-12345

            // FindOne returns null when no user matches.
            using (var searcher = new PrincipalSearcher(filter))
            {
                return searcher.FindOne();
            }
        }

        /// <summary>
        /// Binds directly to an object by its GUID instead of searching. The id must be a GUID
        /// string the server accepts in a GUID binding; a null or blank id throws
        /// ArgumentNullException.
        /// </summary>
        public OrganizationalUnit GetOUByID(string id)
        {
            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.GetOUByID:  ID = {0}", id ?? "");
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id");
            }

            OrganizationalUnit desiredOU = null;

            // The domain name sits in the server position of the path, and the GUID goes into the
            // angle-bracket binding form.
            string path = string.Format("LDAP://{0}/<GUID={1}>", _domain.Name, id);
            if (_hasProfiler)
            {
                Profiler.AddEvent("LDAP Path:  {0}", path);
            }

            // The entry binds lazily; reading Name below performs the bind, so an unknown or
            // malformed id surfaces there as an exception rather than as a null result.
            using (var de = new DirectoryEntry(path, _credProvider.UserName, _credProvider.GetInsecurePassword()))
            {
                if (_hasProfiler)
                {
                    Profiler.AddEvent("DE:  {0}", de.Name);
                }

                // An entry named OU=Sales gives Sales; Replace removes every occurrence of the
                // text, not only the leading prefix.
                string name = de.Name.Replace("OU=", string.Empty);
                // The OU receives this domain's DN and no profiler.
                desiredOU = new OrganizationalUnit(de.Guid.ToString(), name, de.Path, this.DN, _credProvider, null);
            }

            return desiredOU;
        }

        /// <summary>
        /// FindByIdentity accepts any identity form the framework recognises, such as a GUID, SID,
        /// distinguished name or account name. It returns null when nothing matches and throws when
        /// several objects match.
        /// </summary>
        public Group FindGroupByID(string id)
        {
            if (_hasProfiler)
            {
                Profiler.AddEvent("DomainWrapper.FindGroupByID:  ID = {0}", id ?? "");
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id");
            }

            using (var pc = new PrincipalContext(ContextType.Domain, _credProvider.DomainName, DN, _credProvider.UserName, _credProvider.GetInsecurePassword()))
            {
                if (_hasProfiler)
                {
                    Profiler.AddEvent("PrincipalContext - Container:  {0}", pc.Container);
                }

                var group = GroupPrincipal.FindByIdentity(pc, id);
                // ToGroup runs before the context is disposed, while the principal can still be
                // used.
                return group == null ? null : ToGroup(group);
            }
        }

        /// <summary>
        /// Streams every group in the domain subtree whose name matches filterText to progress,
        /// building each Group on its own thread-pool task; the cached Groups list is not touched.
        /// A null or empty filterText falls back to the plain group filter.
        /// </summary>
        public async Task SearchGroupsAsync(CancellationToken cancellation, IProgress<Group> progress, string filterText = null, SearchComparisonMethod option = SearchComparisonMethod.Contains)
        {
            Profiler?.AddEvent(string.Format("{0}.{1}__Begin:  {2}", nameof(DomainWrapper), nameof(SearchGroupsAsync), this.DisplayName));
            cancellation.ThrowIfCancellationRequested();
            // Holds one load task per dispatched result, so the method can wait for all of them
            // once enumeration ends.
            var groupLoadTasks = new List<Task>();
            try
            {
                await Task.Run(() =>
                {
                    cancellation.ThrowIfCancellationRequested();
                    // Declared outside the try so the error dump below can tell whether the root
                    // entry was ever obtained.
                    DirectoryEntry domainEntry = null;
                    try
                    {
                        using (domainEntry = this._domain.GetDirectoryEntry())
                        {
                            Profiler?.AddEvent("DirectoryEntry:  {0}", domainEntry.Path);
                            cancellation.ThrowIfCancellationRequested();

                            var filter = ActiveDirectoryConstants.GroupCategoryFilter;
                            if (!string.IsNullOrEmpty(filterText))
                            {
                                // Builds an AND clause of the group category and a name condition
                                // whose wildcard placement depends on option, which defaults to
                                // Contains.
                                filter = LdapQueryHelper.BuildCompoundClause(
                                             Enums.LdapOperator.And,
                                             new List<Tuple<string, string>> {
                                                 new Tuple<string, string>("objectCategory", "group"),
                                                 new Tuple<string, string>("name", LdapQueryHelper.BuildWildcardValueString(filterText, option)),
                                             }
                                         );
                            }
                            
                            using (var dirSearcher = new DirectorySearcher(
                                domainEntry,
                                filter
                            ))
                            {
                                Profiler?.AddEvent("DirectorySearcher:  {0}", dirSearcher);

                                // Subtree scope covers the whole domain below the root, with the
                                // normal page size, no sort and the group property list.
                                AdSearchExtensions.Configure(dirSearcher, SearchScope.Subtree, ActiveDirectoryConstants.LdapPageSize, ActiveDirectoryConstants.ClientSearchTimeOut, true, null, ActiveDirectoryConstants.GroupPropertiesToLoad);
                                // Referrals are always chased, so results the server refers to
                                // other naming contexts are followed as well.
                                dirSearcher.ReferralChasing = ReferralChasingOption.All;
                                Profiler?.AddEvent("Searcher configured");

                                using (var results = dirSearcher.FindAll())
                                {
                                    Profiler?.AddEvent("Node Results:");
                                    try
                                    {
                                        foreach (SearchResult res in results)
                                        {
                                            cancellation.ThrowIfCancellationRequested();
                                            var path = "";
                                            try
                                            {
                                                path = res.Path;

                                                // Local async void helper. It starts the load task,
                                                // then adds it to groupLoadTasks synchronously
                                                // before its first await, so the task is already in
                                                // the list when the loop moves on. Its own catches
                                                // log failures, because an async void method returns
                                                // no task a caller could observe.
                                                async void addGroupAsync(SearchResult result, CancellationToken cancelToken) {
                                                    var loadTask = Task.Run(() =>
                                                    {
                                                        cancelToken.ThrowIfCancellationRequested();
                                                        Group g;
                                                        // The result's entry is disposed as soon as the
                                                        // Group is built; reporting happens afterwards.
                                                        using (var o = result.GetDirectoryEntry())
                                                        {
                                                            g = new Group(o, _credProvider, Profiler);
                                                        }
                                                        Profiler?.AddEvent("  {0}", g.LdapPath);
                                                        progress?.Report(g);                                                    
                                                    }, cancelToken);

                                                    try
                                                    {
                                                        // When cancellation has been requested, this throws
                                                        // before the Add, the empty catch swallows it, and
                                                        // the loop's check on the next result then cancels
                                                        // the search.
                                                        cancelToken.ThrowIfCancellationRequested();
                                                        groupLoadTasks.Add(loadTask);
                                                        await loadTask;
                                                    }
                                                    catch (OperationCanceledException)
                                                    {
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        _ErrorHandler(ex);
                                                    }
                                                }

                                                // Called without awaiting, so results are dispatched
                                                // one after another while their loads run
                                                // concurrently.
                                                addGroupAsync(res, cancellation);                                            
                                            }
                                            
                                            catch (OperationCanceledException) //Task manager cancellation.
                                            {
                                                // Cancellation leaves the loop; tasks already
                                                // started stay in the list.
                                                throw;
                                            }
                                            catch (Exception ex)
                                            {
                                                var newEx = new Exception(string.Format("Error Processing Result: {0}", path), ex);
                                                this.Profiler?.AddEvent(newEx);
                                                _ErrorHandler(newEx);
                                            }
                                        }
                                    }
                                    catch (COMException ex)
                                    {
                                        // A COM error during enumeration ends the loop but is only
                                        // logged, so the method still waits for the loads already
                                        // started and completes normally.
                                        var newEx = new Exception(string.Format("LDAP, Network, or System Error Enumerating Results:  {0}", ex.Message), ex);
                                        Profiler?.AddEvent(newEx);
                                        _ErrorHandler(newEx);
                                    }
                                    
                                    // Counts started load tasks, that is, dispatched results, not
                                    // groups that were built successfully.
                                    Profiler?.AddEvent("Done Processing Results: {0} Groups Found ", groupLoadTasks.Count);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException) //Task manager cancellation.
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged, the root entry is dumped to the profiler
                        // when one was obtained, and the exception is rethrown so the outer task
                        // faults.
                        _ErrorHandler(ex);
                        Profiler?.AddEvent("* ERROR STATE DUMP:");
                        if (domainEntry == null)
                        {
                            Profiler?.AddEvent("->  Domain Directory Entry is NULL");
                        }
                        else
                        {
                            Profiler?.WriteErrorDump(domainEntry);
                        }
                        throw;
                    }

                }, cancellation);

                // Waits for every per-result task. A task that faulted has already been logged by
                // the helper, and its exception is thrown again here, which faults the returned
                // task.
                await Task.WhenAll(groupLoadTasks);
            }
            finally
            {
                // Runs whether the search succeeded, failed or was cancelled.
                Profiler?.AddEvent(string.Format("{0}.{1}__End:  {2}", nameof(DomainWrapper), nameof(SearchGroupsAsync), this.DisplayName));
            }
        }

        /// <summary>
        /// Follows the same flow as SearchGroupsAsync for organizational units: it builds the OU
        /// filter, searches the whole subtree with referrals chased, and creates and reports each
        /// OU on its own task without touching the cached Nodes list.
        /// </summary>
        public async Task SearchOrganizationalUnitsAsync(CancellationToken cancellation, IProgress<OrganizationalUnit> progress, string filterText = null, SearchComparisonMethod option = SearchComparisonMethod.Contains)
        {
            Profiler?.AddEvent(string.Format("{0}.{1}__Begin:  {2}", nameof(DomainWrapper), nameof(SearchOrganizationalUnitsAsync), this.DisplayName));
            cancellation.ThrowIfCancellationRequested();

            var loadTasks = new List<Task>();

            try
            {
                await Task.Run(() =>
                {
                    cancellation.ThrowIfCancellationRequested();
                    DirectoryEntry domainEntry = null;
                    try
                    {
                        using (domainEntry = this._domain.GetDirectoryEntry())
                        {
                            Profiler?.AddEvent("DirectoryEntry:  {0}", domainEntry.Path);
                            cancellation.ThrowIfCancellationRequested();

                            // Without filterText, every object matching the OU category filter is
                            // returned.
                            var filter = ActiveDirectoryConstants.OUCategoryFilter;
                            if (!string.IsNullOrEmpty(filterText))
                            {                            
                                // Builds an AND clause of the OU category and a name condition
                                // whose wildcard placement comes from option.
                                filter = LdapQueryHelper.BuildCompoundClause(
                                             Enums.LdapOperator.And,
                                             new List<Tuple<string, string>> {
                                                 new Tuple<string, string>("objectCategory", "organizationalUnit"),
                                                 new Tuple<string, string>("name", LdapQueryHelper.BuildWildcardValueString(filterText, option)),
                                             }
                                         );
                            }

                            using (var dirSearcher = new DirectorySearcher(
                                domainEntry,                            
                                filter
                            ))
                            {                            
                                Profiler?.AddEvent("DirectorySearcher:  {0}", dirSearcher);

                                // Uses the same scope, paging, timeout and property list as the
                                // group search.
                                AdSearchExtensions.Configure(dirSearcher, SearchScope.Subtree, ActiveDirectoryConstants.LdapPageSize, ActiveDirectoryConstants.ClientSearchTimeOut, true, null, ActiveDirectoryConstants.GroupPropertiesToLoad);
                                dirSearcher.ReferralChasing = ReferralChasingOption.All;
                                Profiler?.AddEvent("Searcher configured");

                                using (var results = dirSearcher.FindAll())
                                {
                                    Profiler?.AddEvent("Node Results:");
                                    try
                                    {
                                        foreach (SearchResult res in results)
                                        {
                                            cancellation.ThrowIfCancellationRequested();
                                            var path = "";
                                            try
                                            {
                                                path = res.Path;

                                                // Local async void helper with the same synchronous
                                                // add-before-await order and error logging as
                                                // addGroupAsync.
                                                async void createOUAsync(SearchResult result, CancellationToken cancelToken) {
                                                    var loadTask = Task.Run(() =>
                                                    {
                                                        cancelToken.ThrowIfCancellationRequested();
                                                        OrganizationalUnit ou;
                                                        using (var o = result.GetDirectoryEntry())
                                                        {
                                                            // Reads the name attribute directly; an entry
                                                            // without it throws inside the task, and the
                                                            // helper's catch logs the exception.
                                                            var n = o.Properties["name"].Value.ToString();
                                                            // Unlike ToOrganizationalUnit, the DN passed here is
                                                            // the OU's own, derived from its path.
                                                            var d = o.Path.GetDnFromLdapPath();
                                                            ou = new OrganizationalUnit(o.Guid.ToString(), n, o.Path, d, _credProvider, Profiler);
                                                        }
                                                        Profiler?.AddEvent("  {0}", ou.LdapPath);
                                                        progress?.Report(ou);                                                    
                                                    }, cancelToken);

                                                    try
                                                    {
                                                        cancelToken.ThrowIfCancellationRequested();
                                                        loadTasks.Add(loadTask);
                                                        await loadTask;
                                                    }
                                                    catch (OperationCanceledException)
                                                    {
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        _ErrorHandler(ex);
                                                    }
                                                }

                                                // Dispatched without awaiting; loads run
                                                // concurrently while enumeration continues.
                                                createOUAsync(res, cancellation);
                                                
                                            }

                                            catch (OperationCanceledException) //Task manager cancellation.
                                            {
                                                throw;
                                            }
                                            catch (Exception ex)
                                            {
                                                var newEx = new Exception(string.Format("Error Processing Result: {0}", path), ex);
                                                this.Profiler?.AddEvent(newEx);
                                                _ErrorHandler(newEx);
                                            }
                                        }
                                    }
                                    catch (COMException ex)
                                    {
                                        // Enumeration errors are logged, and the loads already
                                        // started are still awaited.
                                        var newEx = new Exception(string.Format("LDAP, Network, or System Error Enumerating Results:  {0}", ex.Message), ex);
                                        Profiler?.AddEvent(newEx);
                                        _ErrorHandler(newEx);                                    
                                    }                                
                                    
                                    // Counts started load tasks, as in the group search.
                                    Profiler?.AddEvent("Done Processing Results: {0} Groups Found ", loadTasks.Count);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException) //Task manager cancellation.
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure, dumps the root entry when one was obtained, and
                        // rethrows so the outer task faults.
                        _ErrorHandler(ex);
                        Profiler?.AddEvent("* ERROR STATE DUMP:");
                        if (domainEntry == null)
                        {
                            Profiler?.AddEvent("->  Domain Directory Entry is NULL");
                        }
                        else
                        {
                            Profiler?.WriteErrorDump(domainEntry);                            
                        }
                        throw;
                    }

                }, cancellation);

                // Waits for every OU task; an exception from a faulted task is thrown again here.
                await Task.WhenAll(loadTasks);
            }
            finally
            {
                Profiler?.AddEvent(string.Format("{0}.{1}__End:  {2}", nameof(DomainWrapper), nameof(SearchGroupsAsync), this.DisplayName));
            }
        }

        #endregion  << Groups >>
                

        /// <summary>
        /// Disposes the items of both lists through the clear methods and drops the domain and
        /// credential references; afterwards any member that dereferences _domain or _credProvider
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            this.ClearGroups();
            this.ClearNodes();
            this._credProvider = null;
            this._domain = null;
        }
    }
}
