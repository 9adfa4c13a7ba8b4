/*
 * Loads the users of an Active Directory group, expanding nested groups, into a list the class
 * disposes when cleared. LoadUsers and LoadUsersAsync share one path: clear the old list, bind the
 * group's DirectoryEntry, pass it to the static LoadGroupMembersByDe, then wrap each returned
 * entry in a User. LoadGroupMembersByDe reads the member attribute in ranges and keeps user
 * entries. It recurses into groups using a shared set of visited GUIDs and records per-member
 * failures in an out flag instead of stopping. AreUsersLoaded and HasInternalUserLoadError
 * describe the last load, and ClearUsers resets both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.AD
{
    // http://blogs.msdn.com/b/dsadsi/archive/2007/09/18/recursively-enumerating-distribution-lists.aspx

    public sealed class Group : ADObject, IGroup, ICanHaveUsers
    {
        /// <summary>
        /// The async load adds items from a pool thread, so that path and the Users getter lock
        /// this list.
        /// </summary>
        private readonly List<User> _users = new List<User>();

        public Group(DirectoryEntry de, IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null)
            : base(de, credProvider, profiler)
        {
            // By default member values are requested 250 at a time and referrals are followed to
            // any server.
            MemberLoadRangeSize = 250u;
            MemberSearchScope = SearchScope.Subtree;
            ReferralChasing = ReferralChasingOption.All;
        }

        #region --- Users ---

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while a load is still
        /// adding users.
        /// </summary>
        public IEnumerable<IUser> Users { get { lock (_users) { return _users.ToList(); } } }

        public bool AreUsersLoaded { get; set; }

        public bool HasInternalUserLoadError { get; private set; }

        public async Task LoadUsersAsync(CancellationToken cancellationToken, IProgress<IUser> progress)
        {
            if (_hasProfiler)
            { Profiler.AddEvent("Group.LoadUsersAsync__Begin:  {0}", DisplayName); }
            // Old users are disposed and the flags reset before the cancellation check, so a call
            // cancelled at once still leaves the group empty and unloaded.
            ClearUsers();
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The directory work runs on a pool thread. The token given to Task.Run only keeps
                // the work from starting, while the checks inside LoadGroupMembersByDe stop the
                // member walk between items.
                await Task.Run(() =>
                {
                    using (var groupde = _GetDirectoryEntry())
                    {
                        bool hadErr;

                        // The group's own GUID seeds the visited set, so a nested group that lists
                        // this group again is not expanded.
                        var ancestorGroupsGuidHashSet = new HashSet<Guid> { groupde.Guid };
                        var usersde = LoadGroupMembersByDe(groupde, ReferralChasing, MemberLoadRangeSize, _CredProvider, cancellationToken, ancestorGroupsGuidHashSet, out hadErr, Profiler);
                        HasInternalUserLoadError = hadErr;

                        foreach (var de in usersde)
                        {
                            // Users are created with the last argument false here, whereas
                            // LoadUsers passes its loadUserDetails flag. Each user is reported to
                            // progress as soon as it is added.
                            var p = new User(de, _CredProvider, Profiler, false);
                            lock (_users) { _users.Add(p); }
                            if (progress != null)
                            { progress.Report(p); }
                        }

                        usersde.Clear();
                    }
                }, cancellationToken);

                // Set only after every member is wrapped. Both catch blocks below reset it, and
                // errors other than cancellation go to _ErrorHandler before being rethrown.
                AreUsersLoaded = true;
                if (_hasProfiler)
                { Profiler.AddEvent("Done Processing Results:  {0:N0} Users", _users.Count); }
            }
            catch (OperationCanceledException) { AreUsersLoaded = false; throw; }
            catch (Exception ex) { AreUsersLoaded = false; _ErrorHandler(ex); throw; }
            finally
            {
                lock (_users) { _users.TrimExcess(); }
                if (_hasProfiler)
                { Profiler.AddEvent("Group.LoadUsersAsync__End"); }
            }
        }

        public uint MemberLoadRangeSize { get; set; }

        public SearchScope MemberSearchScope { get; set; }

        public ReferralChasingOption ReferralChasing { get; set; }

        /// <summary>
        /// Synchronous twin of LoadUsersAsync that runs on the caller's thread, fills the list
        /// without the lock and passes loadUserDetails to each User.
        /// </summary>
        public void LoadUsers(CancellationToken cancellationToken, bool loadUserDetails = false)
        {
            if (_hasProfiler)
            { Profiler.AddEvent("Group.LoadUsers__Begin:  {0}", DisplayName); }
            ClearUsers();
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using (var groupde = _GetDirectoryEntry())
                {
                    bool hadErr;
                    var ancestorGroupsGuidHashSet = new HashSet<Guid> { groupde.Guid };
                    var usersde = LoadGroupMembersByDe(groupde, ReferralChasing, MemberLoadRangeSize, _CredProvider, cancellationToken, ancestorGroupsGuidHashSet, out hadErr, Profiler);
                    HasInternalUserLoadError = hadErr;

                    foreach (var de in usersde)
                    {
                        var p = new User(de, _CredProvider, Profiler, loadUserDetails);
                        _users.Add(p);
                    }

                    usersde.Clear();
                }

                AreUsersLoaded = true;
                if (_hasProfiler)
                { Profiler.AddEvent("Done Processing Results:  {0:N0} Users", _users.Count); }
            }
            catch (OperationCanceledException) { AreUsersLoaded = false; throw; }
            catch (Exception ex) { AreUsersLoaded = false; _ErrorHandler(ex); throw; }
            finally
            {
                _users.TrimExcess();
                if (_hasProfiler)
                { Profiler.AddEvent("Group.LoadUsers__End"); }
            }
        }

        /// <summary>
        /// Disposes each User before dropping it, then resets both flags, so HasUsers reports null
        /// until the next successful load.
        /// </summary>
        public void ClearUsers()
        {
            if (_users != null)
            {
                _users.ForEach(u => { u.Dispose(); });
                _users.Clear();
            }
            AreUsersLoaded = false;
            HasInternalUserLoadError = false;
        }

        /// <summary>
        /// Null while no load has completed; otherwise whether at least one user was found.
        /// </summary>
        public bool? HasUsers
        {
            get
            {
                if (!AreUsersLoaded)
                { return null; }
                else
                { return _users.Count > 0; }
            }
        }

        #endregion --- Users ---

        public override void Dispose()
        {
            if (_users != null)
            {
                _users.Clear();
            }
        }

        #region --- Common Members ---

        /// <summary>
        /// Returns distinct user entries under groupde, found directly or through nested groups.
        /// All recursive calls mutate and share ancestorGroupsGUIDHashSet, so it ends up holding
        /// every group expanded anywhere in the walk, not just the current chain. A failing member
        /// sets hasInternalLoadError and the walk continues, while cancellation propagates.
        /// </summary>
        public static IList<DirectoryEntry> LoadGroupMembersByDe(DirectoryEntry groupde, ReferralChasingOption referralChasing, uint rangeSize, IDomainCredentialProvider credProvider, CancellationToken cancellationToken, HashSet<Guid> ancestorGroupsGUIDHashSet, out bool hasInternalLoadError, IDiagnosticProfiler profiler = null)
        {
            if (groupde == null) { throw new ArgumentNullException("groupde"); }
            if (credProvider == null) { throw new ArgumentNullException("credProvider"); }
            bool hasProfiler = profiler != null;
            var usersDe = new List<DirectoryEntry>();
            hasInternalLoadError = false;
            // A base-scope search on the group returns only that object, so each FindOne fetches
            // one slice of its member attribute.
            using (var searcher = new DirectorySearcher(groupde, "(objectCategory=*)"))
            {
                searcher.DerefAlias     = DereferenceAlias.Always;
                searcher.CacheResults   = false;
                searcher.SearchScope    = SearchScope.Base;
                searcher.ReferralChasing = referralChasing;
                if (hasProfiler)
                {
                    profiler.AddEvent("  -  Group DE:  {0}", groupde.Path);
                    profiler.AddEvent("  -  Searcher:  {0}", searcher.ToString());
                    profiler.AddEvent("  -    Filter:  {0}", searcher.Filter);
                    profiler.AddEvent("  -     Scope:  {0}", searcher.SearchScope);
                    profiler.AddEvent("  - Referrals:  {0}", searcher.ReferralChasing);
                }
                // Range retrieval: with rangeSize 250 the requests are member;range=0-249, then
                // 250-499, and so on. When fewer values remain, the server names the attribute
                // with -* at the end, so the requested name is missing from the result; that
                // switches to the star step, which asks once for rangeLo-*.
                uint rangeLo = 0, rangeHi = rangeLo + (rangeSize - 1);
                var starStep = false;
                var isDone = false;
                while (!isDone)
                {
                    // Set at the top of the star pass, so that pass is always the last one.
                    isDone = starStep;
                    var rangeProp = starStep
                        ? $"member;range={rangeLo}-*"
                        : $"member;range={rangeLo}-{rangeHi}";
                    if (hasProfiler)
                    {
                        profiler.AddEvent("Loading Range:  {0}", rangeProp);
                    }
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add(rangeProp);
                    var res = searcher.FindOne();
                    if (res == null)
                    {
                        // if it's the first go around, this would mean the group has no members
                        if (hasProfiler)
                        {
                            profiler.AddEvent("!! NULL Searcher Result!");
                        }
                        isDone = true;
                        continue;
                    }
                    else if (!res.Properties.Contains(rangeProp))
                    {
                        // The bounds are not advanced here, so the next pass repeats rangeLo with
                        // -*. With 300 members, 0-249 comes back as asked, 250-499 comes back as
                        // 250-*, and the next request is member;range=250-*.
                        starStep = true;
                        continue;
                    }
                    // parse
                    var list = res.Properties[rangeProp];
                    foreach (string item in list)
                    {
                        if (hasProfiler)
                        { profiler.AddEvent(item); }
                        string path = "";
                        string clss = "";
                        try
                        {
                            // Each value is a DN, turned into an ADsPath on the provider's domain
                            // and bound with the provider's credentials.
                            path = item.GetLdapPathFromDn(credProvider.DomainName);
                            var memde = new DirectoryEntry(path, credProvider.UserName, credProvider.GetInsecurePassword());
                            memde.UsePropertyCache = true;
                            memde.Options.Referral = referralChasing;
                            // Reading SchemaClassName binds the entry, so a member that cannot be
                            // reached fails here and lands in the catch below.
                            clss = memde.SchemaClassName.ToLowerInvariant();

                            if (clss.Equals("user", StringComparison.Ordinal))
                            {
                                // Users are matched by GUID, so one reached through several groups
                                // appears once; each check scans the whole list.
                                if (!usersDe.Any(u => u.Guid == memde.Guid))
                                { usersDe.Add(memde); }
                            }
                            else if (clss.Equals("group", StringComparison.Ordinal))
                            {
                                // call this method on the de
                                // ** make sure we aren't stuck in a circular loop **

                                // filter groups already processed (or otherwise are deemed unfit for checking)
                                if (!memde.Guid.Equals(groupde.Guid) && !ancestorGroupsGUIDHashSet.Contains(memde.Guid))
                                {
                                    if (hasProfiler)
                                    { profiler.AddEvent("* Loading Nested group members ..."); }
                                    // Marked before recursing, so any later reference back to this
                                    // group, however deep, is skipped.
                                    ancestorGroupsGUIDHashSet.Add(memde.Guid);
                                    // The nested call reports its own error flag, which is
                                    // combined with any failure recorded earlier in this group.
                                    bool nestedErr;
                                    var nestedDe = LoadGroupMembersByDe(memde, referralChasing, rangeSize, credProvider, cancellationToken, ancestorGroupsGUIDHashSet, out nestedErr, profiler);
                                    // Nested users are appended only if their GUID is not already
                                    // in the list.
                                    usersDe.AddRange(nestedDe.Where(d => !usersDe.Any(u => u.Guid == d.Guid)).ToList());
                                    hasInternalLoadError |= nestedErr;
                                }
                                else
                                {
                                    if (hasProfiler)
                                    {
                                        profiler.AddEvent("* Skipping self-referenced member group.");
                                    }
                                }
                            }
                            else if (clss.Equals("container", StringComparison.Ordinal))
                            {
                                if (hasProfiler)
                                { profiler.AddEvent("Unhandled Member Object Type:  {0}", memde.SchemaClassName); }
                            }
                            else
                            {
                                if (hasProfiler)
                                {
                                    profiler.AddEvent("Unhandled Member Object Type:  {0}", memde.SchemaClassName);
                                }
                            }
                        }
                        catch (OperationCanceledException) { throw; }
                        catch (Exception ex)
                        {
                            // Records the failure and moves on to the next member instead of
                            // aborting the group.
                            hasInternalLoadError = true;
                            if (hasProfiler)
                            {
                                profiler.AddEvent(new Exception($"Error Processing Group Member:  {ex.Message}", ex));
                                profiler.AddEvent("  -> Details:");
                                profiler.AddEvent("     Path:      {0}", path);
                                profiler.AddEvent("     Class:     {0}", string.IsNullOrWhiteSpace(clss) ? "<NULL>" : clss);
                                profiler.AddEvent("     In Range:  {0}", rangeProp);
                                profiler.AddEvent("  -> End of Details <-");
                            }
                        }

                        // Checked after every member. The earlier OperationCanceledException catch
                        // keeps cancellation from being swallowed as a member error.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    
                    // Moves to the next window, so 0-249 becomes 250-499.
                    rangeLo = rangeHi + 1;
                    rangeHi = rangeLo + (rangeSize - 1);
                }
            }
            return usersDe;
        }

        #endregion --- Common Members ---
    }
}
