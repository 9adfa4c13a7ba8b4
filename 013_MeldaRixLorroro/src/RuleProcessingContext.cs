/*
 * Turns the active sync rules into a queue of MeldaRix sync actions and a record of desired users
 * and groups. Users come first: each user rule adds its valid source users to DesiredUsers, keyed
 * by lower-cased ADGuid, and merges duplicates through the quota resolver. ProcessUserActions then
 * compares each desired user with the provider's copy and queues create or update actions. Group
 * rules run after that, so AllUsers already holds the desired users they look up. Last, disable
 * actions may be queued for linked users no rule produced. Every step writes to shared base-class
 * collections, which Reset clears at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Lorroro.Core.Resources;
using MeldaRix.Lorroro.Extensions;
using MeldaRix.Lorroro.Quotas;

namespace MeldaRix.Lorroro
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Business Logic")]
    public sealed class RuleProcessingContext : RuleProcessingContextBase
    {
        /// <summary>
        /// Matches a desired group against the provider's existing groups when deciding between a
        /// create and an update.
        /// </summary>
        private static readonly IEqualityComparer<SfadiGroup> _SfadiGroupComparer = new SfadiADGroupEqualityComparer();

        /// <summary>
        /// When true, ProcessRemovals runs at the end of ProcessRulesAsync, but only if no user
        /// rule reported a load error.
        /// </summary>
        private readonly bool _allowDisables;
        /// <summary>
        /// When true, an exception from one rule goes to the profiler and the loop moves to the
        /// next rule. When false, it is wrapped with the rule name and rethrown, which ends the
        /// whole run.
        /// </summary>
        private readonly bool _continueAfterFailure;
        /// <summary>
        /// One resolver handles both quota conflicts: two rules yielding the same user, and a
        /// desired user against the existing MeldaRix user.
        /// </summary>
        private readonly QuotaBiggestWinsConflictResolver _quotaResolver = new QuotaBiggestWinsConflictResolver();

        public RuleProcessingContext(IMeldaRixDataProvider sfprov,
                                     IEnumerable<IRule> rules,
                                     bool allowDisables,
                                     bool continueAfterFailure,
                                     IDiagnosticProfiler profiler = null)
            : base(sfprov, rules, profiler)
        {
            _allowDisables = allowDisables;
            _continueAfterFailure = continueAfterFailure;
        }

        /// <summary>
        /// Null unless at least one group rule is active. It starts as a copy of the provider's
        /// users, and each user rule appends the desired users, so group rules can fill member IDs
        /// and emails from it.
        /// </summary>
        private List<SfadiUser> AllUsers { get; set; }

        /// <summary>
        /// The number of Conflicts encountered during a Sync Operation.
        /// </summary>
        public int ConflictCount { get; private set; }

        /// <summary>
        /// Clears this class's run state after the base state, so one context can run
        /// ProcessRulesAsync more than once. Clear empties the list object itself before the
        /// reference is dropped.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (AllUsers != null)
            {
                AllUsers.Clear();
                AllUsers = null;
            }

            ConflictCount = 0;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Business Logic")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Business Logic")]
        public override async Task ProcessRulesAsync(CancellationToken cancellationToken,
                                                     IProgress<MeldaRixBaseObject> desiredStateProgress = null,
                                                     bool excludeConflicts = true)
        {
            if (_hasProfiler) Profiler.AddEvent("ProcessRulesAsync__Begin:");

            // Results of any earlier run are dropped before the rules are read again.
            Reset();

            cancellationToken.ThrowIfCancellationRequested();

            // Null, invalid and inactive rules are dropped here. A rule that passes neither type
            // check below is ignored.
            IRule[] validRules = Rules.Where(r => r != null && r.IsValid && r.IsActive).ToArray();
            IUsersRule[] validUserRules = validRules.Where(r => SyncHelper.IsIUsersRule(r)).Cast<IUsersRule>().ToArray();
            IGroupRule[] groupRules = validRules.Where(r => SyncHelper.IsIGroupRule(r)).Cast<IGroupRule>().ToArray();

            if (groupRules.Any())
            {
                // Copying into a new list means later AddRange calls grow this list, not the
                // provider's Users collection.
                AllUsers = new List<SfadiUser>(_meldaRixDataProvider.Users);
            }

            for (int i = 0; i < validUserRules.Length; ++i)
            {
                cancellationToken.ThrowIfCancellationRequested();

                IUsersRule urule = validUserRules[i];
                if (urule == null) continue;

                string msg = string.Format("  Processing Rule:  {0}", urule.Name);
                if (LogProcessingDetails) Configuration.LogInformationAsync(msg);
                if (_hasProfiler) Profiler.AddEvent(msg);

                try
                {
                    await ProcessDesiredStateAsync(urule, cancellationToken, desiredStateProgress);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Setting this flag also stops removals later in the run, so a failed user
                    // load cannot make users look absent and get disabled.
                    HasUserRuleProcessingError = true;
                    if (_hasProfiler) Profiler.AddEvent(ex);
                    if (_continueAfterFailure)
                    {
                        if (_hasProfiler) Profiler.AddEvent("   Continuing after failure ...");
                    }
                    else
                    {
                        // This throw skips ProcessUserActions, all group rules and removals, so
                        // nothing is queued for the rules that already succeeded.
                        throw new Exception(string.Format("  Failed to process Rule:  {0}", urule.Name), ex);
                    }
                }
                finally
                {
                    // Runs after both success and failure. Any count above zero is logged as a
                    // warning and counts as a user-load error, which blocks removals just like a
                    // thrown exception.
                    int unknown = this.GetUnknownDisabledStateCount();
                    if (unknown > 0)
                    {
                        HasUserRuleProcessingError = true;
                        string warn = string.Format(string.Format("    WARNING:  {0}", AppResources.CannotReadSecurityWarningMessage), unknown);
                        Configuration.LogInformationAsync(warn);
                        if (_hasProfiler) Profiler.AddEvent(warn);
                    }
                }

                if (_hasProfiler) Profiler.AddEvent("");
            }

            // Runs once, after every user rule, so a user that several rules produced is compared
            // with MeldaRix only once, with its quota already merged.
            ProcessUserActions(cancellationToken, excludeConflicts);

            foreach (IGroupRule grule in groupRules)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (grule == null) continue;

                string msg = string.Format("  Processing Rule:  {0}", grule.Name);
                if (LogProcessingDetails) Configuration.LogInformationAsync(msg);
                if (_hasProfiler) Profiler.AddEvent(msg);

                try
                {
                    await ProcessDesiredStateAsync(grule, cancellationToken, desiredStateProgress);
                }
                catch (Exception ex)
                {
                    if (_hasProfiler) Profiler.AddEvent(ex);
                    if (_continueAfterFailure)
                    {
                        if (_hasProfiler) Profiler.AddEvent("   Continuing after failure ...");
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to process Rule:  {0}", grule.Name), ex);
                    }
                }

                if (_hasProfiler) Profiler.AddEvent("");
            }

            if (_allowDisables)
            {
                // Even one bad user load skips every disable, because DesiredUsers may be
                // incomplete.
                if (HasUserRuleProcessingError)
                {
                    Configuration.LogInformationAsync("    Skipping Removals due to User load failures.");
                }
                else
                {
                    ProcessRemovals(cancellationToken);
                }
            }

            // Taken after all group rules, so it lists every valid desired group, including groups
            // that needed no action.
            DesiredGroups = new ReadOnlyCollection<SfadiGroup>(_desiredGroups.ToArray());

            if (_hasProfiler) Profiler.AddEvent("ProcessRulesAsync__End:");
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Business Logic")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Business Logic")]
        private async Task ProcessDesiredStateAsync(IUsersRule rule,
                                                    CancellationToken cancellationToken,
                                                    IProgress<MeldaRixBaseObject> desiredStateProgress = null)
        {
            if (rule == null) throw new ArgumentNullException("rule");

            if (LogProcessingDetails)
            {
                Configuration.LogInformationAsync(string.Format("    Process Desired State:  {0}", rule.Name));
            }
            if (_hasProfiler) Profiler.AddEvent("ProcessDesiredStateAsync_Begin:  {0}", rule.Name);

            cancellationToken.ThrowIfCancellationRequested();

            // Verify Zone ID, if specified.
            if (!string.IsNullOrWhiteSpace(rule.UserOptions.ZoneID))
            {
                MeldaRixZoneDto zone = _meldaRixDataProvider.GetZoneById(rule.UserOptions.ZoneID);
                if (zone == null)
                {
                    throw new Exception(string.Format("Zone ID [ {0} ] Unknown - NULL Zone returned by MeldaRix Data Provider.", rule.UserOptions.ZoneID));
                }
                else if (!zone.IsAvailable)
                {
                    throw new Exception(string.Format("Zone ID [ {0} ] is NOT AVAILABLE.", rule.UserOptions.ZoneID));
                }
            }

            IEnumerable<IUser> users = await rule.GetSourceObjectsAsync(cancellationToken);
            // This assignment only adds to the flag, so a failure from an earlier rule is kept.
            HasUserRuleProcessingError |= rule.SourceObject is ICanHaveUsers ? ((ICanHaveUsers)rule.SourceObject).HasInternalUserLoadError : false;
            foreach (IUser u in users)
            {
                // A user with a load problem still marks the run as failed, but it is still synced
                // below if its data passes validation.
                if (!u.IsLoaded || u.LastError != null) HasUserRuleProcessingError = true;

                // Users with a blank email, first name or last name are skipped without any error.
                if (u.IsValidForMeldaRix())
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Create sync ready account
                    SfadiUser suer = u.ToSfadiUser(rule.AccountId,
                                                   rule.UserOptions,
                                                   rule.CanChangeQuota,
                                                   rule.QuotaSettings,
                                                   _meldaRixDataProvider.CanSetQuotaLimit);
                    // Create needs a known enabled state, and update only needs a known state. For
                    // example, with IsDisabled = true, CanCreate is false while CanUpdate follows
                    // rule.CanUpdate. With IsDisabled null, both are false.
                    suer.CanCreate = rule.CanCreate && suer.IsDisabled.HasValue && !suer.IsDisabled.Value;
                    suer.CanUpdate = rule.CanUpdate && suer.IsDisabled.HasValue;

                    // Lower-casing makes GUID strings that differ only in case share one entry.
                    // ProcessRemovals uses the same key when it checks whether a linked user is
                    // still desired.
                    string key = suer.ADGuid.ToLowerInvariant();

                    SfadiUser match = _meldaRixDataProvider.FindUserMatchById(key, true, suer.HasQuotaBeenSet);
                    // Copies the existing MeldaRix ID onto the new object, so group member filling
                    // can find it by ID before ProcessUserActions runs.
                    if (match != null) suer.UserID = match.UserID;

                    SfadiUser search;
                    // The first rule to produce a user keeps its object. A later rule only changes
                    // that object's quota, through the resolver, and progress is reported once per
                    // user.
                    if (DesiredUsers.TryGetValue(key, out search) && search != null)
                    {
                        // We already have this user, resolve the quota conflict.
                        search.SetCustomQuotaLimit(_quotaResolver.Resolve(suer, search));
                    }
                    else
                    {
                        DesiredUsers.Add(key, suer);
                        if (desiredStateProgress != null) desiredStateProgress.Report(suer);
                    }
                }
            }

            // Appends every value in DesiredUsers, including those from earlier rules, so group
            // rules can resolve members that are not in MeldaRix yet. This is skipped when no
            // group rule is active.
            if (AllUsers != null) AllUsers.AddRange(DesiredUsers.Values);

            if (_hasProfiler) Profiler.AddEvent("ProcessDesiredStateAsync_End:  {0}", rule.Name);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Business Logic")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Business Logic")]
        private async Task ProcessDesiredStateAsync(IGroupRule rule,
                                                    CancellationToken cancellationToken,
                                                    IProgress<MeldaRixBaseObject> desiredStateProgress = null)
        {
            if (rule == null) throw new ArgumentNullException("rule");

            if (LogProcessingDetails)
            {
                Configuration.LogInformationAsync(string.Format("    Process Desired State:  {0}", rule.Name));
            }
            if (_hasProfiler) Profiler.AddEvent("ProcessDesiredStateAsync_Begin:  {0}", rule.Name);

            cancellationToken.ThrowIfCancellationRequested();

            // Unlike the user path, this source fetch gets no cancellation token, so cancellation
            // is checked only before and after it.
            IGroup group = await rule.GetSourceObjectAsync();

            // A null group, or one with a blank DisplayName, gives a null desiredGroup, so nothing
            // is recorded or queued for this rule.
            SfadiGroup desiredGroup = group != null && group.IsValidForMeldaRix()
                ? group.ToSfadiGroup(rule.AccountId)
                : null;

            cancellationToken.ThrowIfCancellationRequested();

            if (desiredGroup != null)
            {
                // The group is recorded before the create or update decision, so it appears in
                // DesiredGroups even when no action is queued.
                _desiredGroups.Add(desiredGroup);

                // AllUsers is non-null here, because this method only runs when group rules exist.
                // The returned users are the members that get linked to any group action below.
                var filled = desiredGroup.FillMeldaRixIDs(AllUsers);
                cancellationToken.ThrowIfCancellationRequested();

                desiredGroup.FillEmailsFromAd(AllUsers);

                if (desiredStateProgress != null) desiredStateProgress.Report(desiredGroup);

                // A linear search over the provider's groups, using the static comparer.
                SfadiGroup match = _meldaRixDataProvider.Groups.FirstOrDefault(x => _SfadiGroupComparer.Equals(x, desiredGroup));

                if (match == null)
                {
                    if (rule.CanCreate)
                    {
                        SfadiSyncAction action = SyncActionHelpers.GetCreateGroupAction(desiredGroup, 250);
                        Actions.Enqueue(action);

                        // Each filled member is linked to the group action, so a user's action
                        // list also covers its group changes.
                        foreach (SfadiUser u in filled)
                        {
                            if (_usersToActions.ContainsKey(u))
                            {
                                _usersToActions[u].Add(action);
                            }
                            else
                            {
                                _usersToActions.Add(u, new List<SfadiSyncAction>() { action });
                            }
                        }
                    }
                }
                else
                {
                    if (rule.CanUpdate)
                    {
                        // Copying the existing GroupId makes the update act on the matched
                        // MeldaRix group.
                        desiredGroup.GroupId = match.GroupId;

                        // Gives the delta the primary emails of every user in AllUsers whose state
                        // is known to be enabled.
                        string[] unchanged = AllUsers.Where(u => u.IsDisabled.HasValue && !u.IsDisabled.Value).Select(u => u.PrimaryEmail).ToArray();
                        SfadiGroupDelta delta = new SfadiGroupDelta(desiredGroup, match, unchanged);
                        // An update is queued only when the delta finds a difference, so a group
                        // already in the desired state gets no action.
                        if (delta.HasChanges)
                        {
                            SfadiSyncAction action = SyncActionHelpers.GetUpdateGroupAction(desiredGroup, delta, 250);
                            Actions.Enqueue(action);

                            foreach (SfadiUser u in filled)
                            {
                                if (_usersToActions.ContainsKey(u))
                                {
                                    _usersToActions[u].Add(action);
                                }
                                else
                                {
                                    _usersToActions.Add(u, new List<SfadiSyncAction>() { action });
                                }
                            }
                        }
                    }
                }
            }

            if (_hasProfiler) Profiler.AddEvent("ProcessDesiredStateAsync_End:  {0}", rule.Name);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Business Logic")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Business Logic")]
        private void ProcessUserActions(CancellationToken cancellationToken, bool excludeConflicts = true)
        {
            if (LogProcessingDetails)
            {
                Configuration.LogInformationAsync(string.Format("    {0}", "Processing User Actions ..."));
            }

            // The caller forwards the excludeConflicts parameter of ProcessRulesAsync, so users
            // with conflicts are included only when it is false.
            IEnumerable<SfadiUser> suers = !excludeConflicts
                ? (IEnumerable<SfadiUser>)DesiredUsers.Values
                : DesiredUsers.Values.Where(u => !u.HasConflicts);

            foreach (SfadiUser u in suers)
            {
                cancellationToken.ThrowIfCancellationRequested();

                SfadiSyncAction action = null;
                try
                {
                    // Unlike the earlier ID lookup, this also tries email, so a user with no
                    // linked ID can still match an existing account.
                    SfadiUser match = _meldaRixDataProvider.FindUserMatchByIdOrEmail(u);

                    if (match == null)
                    {
                        // With no match and creation not allowed, the user gets no action and no
                        // failure entry.
                        if (u.CanCreate)
                        {
                            action = SyncActionHelpers.GetCreateUserAction(u, _meldaRixDataProvider.CanSelectUserZone);
                        }
                    }
                    else
                    {
                        if (u.CanUpdate)
                        {
                            // The ID and resolved quota are set on the desired user before the
                            // delta is built, so the delta compares against the merged quota.
                            u.UserID = match.UserID;
                            u.SetCustomQuotaLimit(_quotaResolver.Resolve(u, match));

                            SfadiUserDelta delta = new SfadiUserDelta(u, match);
                            if (delta.HasChanges)
                            {
                                action = SyncActionHelpers.GetUpdateUserAction(u, delta);
                            }
                        }
                    }

                    if (action != null)
                    {
                        Actions.Enqueue(action);
                        // The action-to-user map lets a queued user action be traced back to its
                        // SfadiUser.
                        _actionsToUsers.Add(action, u);

                        if (_usersToActions.ContainsKey(u))
                        {
                            _usersToActions[u].Add(action);
                        }
                        else
                        {
                            _usersToActions.Add(u, new List<SfadiSyncAction>() { action });
                        }

                        if (LogProcessingDetails && action.Log.Length > 0)
                        {
                            Configuration.LogInformationAsync(string.Format("      {0}", action.Log));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // A failure for one user is recorded against that user, and the loop goes on
                    // with the rest.
                    Failures.Add(u, ex);
                }
            }
        }

        private void ProcessRemovals(CancellationToken cancellationToken)
        {
            if (LogProcessingDetails)
            {
                Configuration.LogInformationAsync("  Processing Removals");
            }

            // Only linked users are candidates for a disable action.
            foreach (SfadiUser u in _meldaRixDataProvider.LinkedUsers)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Master admins are never disabled.
                    if (u.IsMasterAdmin)
                        continue;

                    // A null disabled state counts as enabled here, so such a user can still be
                    // disabled if no rule produced it.
                    if ((u.IsDisabled ?? false))
                        continue;

                    // Uses the same lower-cased ADGuid key as the user rules. Any linked user no
                    // active user rule produced in this run gets a disable action.
                    if(!DesiredUsers.ContainsKey(u.ADGuid.ToLowerInvariant()))
                    {
                        SfadiSyncAction action = SyncActionHelpers.GetDisableUserAction(u);
                        // SyncActionHelpers may return null, and then nothing is queued or mapped.
                        if (action != null)
                        {
                            Actions.Enqueue(action);
                            _actionsToUsers.Add(action, u);

                            if (_usersToActions.ContainsKey(u))
                            {
                                _usersToActions[u].Add(action);
                            }
                            else
                            {
                                _usersToActions.Add(u, new List<SfadiSyncAction>() { action });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Failures.Add(u, ex);
                }
            }
        }
    }
}
