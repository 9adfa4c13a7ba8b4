/*
 * Builds a reset-mode sync plan that only relinks existing MeldaRix users and groups to their AD
 * objects and never creates any. ProcessRulesAsync resets state, then runs the user rules before
 * the group rules. The user pass matches AD users to MeldaRix users by email and collects them in
 * DesiredUsers, keyed by lowercased AD ID. It then queues one link-reset action for each user
 * whose stored ADGuid differs, and records per-user failures. The group pass matches each rule's
 * AD group by display name to exactly one MeldaRix group and queues a reset when the GUID differs.
 * A rule-level error stops the run and is wrapped in an exception naming the rule.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Linq;

    /// <summary>
    /// Results are written into state from RuleProcessingContextBase: DesiredUsers, DesiredGroups,
    /// Actions, Failures, the user/action maps and the user error flag.
    /// </summary>
    public class AdLinkResetRuleProcessingContext : RuleProcessingContextBase
    {
        public AdLinkResetRuleProcessingContext(IMeldaRixDataProvider sfprov, IEnumerable<IRule> rules, IDiagnosticProfiler profiler = null) : base(sfprov, rules, profiler) { }

        /// <summary>
        /// The two passes run one after another, users first, and desiredStateProgress reports each
        /// user or group as it enters the desired state.
        /// </summary>
        public override async System.Threading.Tasks.Task ProcessRulesAsync(CancellationToken cancellationToken
                                                                            , IProgress<MeldaRixBaseObject> desiredStateProgress = null
                                                                            , bool excludeConflicts = true)
        {
            Profiler?.AddEvent("ProcessRulesAsync_Begin:");
            // Reset runs before the first cancellation check, so it happens even when the token is
            // already cancelled.
            Reset();
            cancellationToken.ThrowIfCancellationRequested();

            await ProcessUsersAsync(cancellationToken, desiredStateProgress);
            await ProcessGroupsAsync(cancellationToken, desiredStateProgress);

            Profiler?.AddEvent("ProcessRulesAsync_End:");
        }

        private async System.Threading.Tasks.Task ProcessUsersAsync(CancellationToken cancellationToken, IProgress<MeldaRixBaseObject> desiredStateProgress = null)
        {
            Profiler?.AddEvent("ProcessUsersAsync_Begin:");
            // User rules must be active, valid and updatable; the array snapshot fixes the rule
            // order, and that order decides which rule claims a user first.
            var userRules = Rules.OfType<IUsersRule>().Where(r => r.IsActive && r.IsValid && r.CanUpdate).ToArray();

            foreach (var rule in userRules)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var msg = $"  Processing Rule:  {rule.Name}";
                if (LogProcessingDetails)
                {
                    Configuration.LogInformationAsync(msg);
                }
                Profiler?.AddEvent(msg);

                try
                {
                    msg = $"    Loading AD Users for Rule:  {rule.Name}";
                    if (LogProcessingDetails)
                    {
                        Configuration.LogInformationAsync(msg);
                    }
                    Profiler?.AddEvent(msg);

                    var userResults = await rule.GetSourceObjectsAsync(cancellationToken);
                    // Accumulated across rules, so an earlier rule's load error flag is kept.
                    HasUserRuleProcessingError |= (rule.SourceObject as ICanHaveUsers)?.HasInternalUserLoadError ?? false;

                    foreach (var u in userResults)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // An unloaded or errored source user only raises the error flag; that user
                        // still goes on to validation and matching.
                        if (!u.IsLoaded || (u.LastError != null))
                        {
                            HasUserRuleProcessingError = true;
                        }

                        if (!Validation.IsValidForMeldaRix(u))
                        {
                            continue;
                        }

                        LorroroUser meldaRixUser;
                        // Users with no MeldaRix account at the same email are skipped, since
                        // reset mode can only relink existing accounts.
                        if (!_meldaRixDataProvider.TryFindMatchByEmail(u.Email, out meldaRixUser))
                        {
                            continue;
                        }

                        // Lowercasing makes AD IDs that differ only in case, such as ABC-1 and
                        // abc-1, share one entry; this key later becomes the new ADGuid.
                        var key = u.ID.ToLowerInvariant();

                        // Setup merged DesiredUser
                        var mergedUser = meldaRixUser;
                        mergedUser.UserID = meldaRixUser.UserID;


                        // Check if we have a desiredUser in the dictionary, if so, skip as we might have it in an earlier rule
                        LorroroUser desiredUser;
                        // First rule wins: a user already stored by an earlier rule is neither
                        // replaced nor reported again.
                        if (!DesiredUsers.TryGetValue(key, out desiredUser) || desiredUser == null)
                        {
                            DesiredUsers.Add(key, mergedUser);

                            desiredStateProgress?.Report(mergedUser);
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // Any error other than cancellation sets the flag and stops the whole run,
                    // wrapped with the rule name; cancellation passes through unwrapped.
                    HasUserRuleProcessingError = true;
                    Profiler?.AddEvent(ex);
                    throw new Exception("  Failed to process Rule:  " + rule.Name, ex);
                }
                finally
                {
                    // The blank event separates rules in the profiler trace and is written on
                    // success and failure alike.
                    Profiler?.AddEvent("");
                }
            }

            // This second phase starts only after every user rule has loaded, and it turns the
            // merged DesiredUsers into link-reset actions.
            foreach (var pair in DesiredUsers)
            {
                var desiredGuid = pair.Key;
                var desiredUser = pair.Value;

                Profiler?.AddEvent("  Generating Re-Link Action for User: " + desiredUser.PrimaryEmail);

                try
                {
                    // The user is already linked when the stored ADGuid matches the AD ID ignoring
                    // case, so no action is queued.
                    if (desiredGuid.Equals(desiredUser.ADGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // The AD ID key is the new link: key abc-1 with stored ADGuid xyz queues an
                    // UpdateUser call that sets ADGuid to abc-1.
                    var action = desiredUser.GetResetUserLinkAction(desiredGuid);

                    // NOTE - different parts of UMT assume only 1 action per user, in reset mode, we can safely expect
                    //        just a single action, else something not communicated properly.
                    if (_usersToActions.ContainsKey(desiredUser))
                    {
                        // This throw is caught just below, so a duplicate becomes a per-user
                        // failure and does not stop the run.
                        throw new Exception(
                            $"Action already queued for user with email address: {desiredUser}.  Only one action allowed per user when in AD Link reset mode.");
                    }
                    // Both maps and the queue are filled together, so each action can be traced to
                    // its user and each user to its action.
                    _actionsToUsers.Add(action, desiredUser);
                    _usersToActions.Add(desiredUser, new List<LorroroSyncAction> { action });
                    Actions.Enqueue(action);
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    // Per-user failures are recorded and the loop moves on to the next user,
                    // unlike the rule-level errors above.
                    Failures.Add(desiredUser, e);
                }

            }

            Profiler?.AddEvent("ProcessUsersAsync_End:");
        }

        private async System.Threading.Tasks.Task ProcessGroupsAsync(CancellationToken cancellationToken, IProgress<MeldaRixBaseObject> desiredStateProgress = null)
        {
            Profiler?.AddEvent("ProcessGroupsAsync_Begin:");
            // Group rules are filtered on validity and updatability only, without the IsActive
            // check used for user rules.
            var groupRules = Rules.OfType<IGroupRule>().Where(r => r.IsValid && r.CanUpdate).ToArray();

            foreach (var rule in groupRules)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var msg = $"  Processing Rule:  {rule.Name}";
                if (LogProcessingDetails)
                {
                    Configuration.LogInformationAsync(msg);
                }
                Profiler?.AddEvent(msg);

                try
                {
                    msg = $"    Loading AD Group for Rule:  {rule.Name}";
                    if (LogProcessingDetails)
                    {
                        Configuration.LogInformationAsync(msg);
                    }
                    Profiler?.AddEvent(msg);

                    var group = await rule.GetSourceObjectAsync(); 

                    cancellationToken.ThrowIfCancellationRequested();

                    // A group whose members failed to load stops the run through the catch below
                    // instead of being skipped.
                    if (group.HasInternalUserLoadError)
                    {
                        throw new Exception("Unable to load group from AD:  " + (group.DisplayName ?? group.ID));
                    }

                    if (!Validation.IsValidForMeldaRix(group))
                    {
                        continue;
                    }

                    // Find matching groups
                    var matchingSfGroups = _meldaRixDataProvider.Groups
                        .Where(sfGroup => !string.IsNullOrWhiteSpace(sfGroup.ADGuid)
                                          && group.DisplayName.Equals(sfGroup.Name, StringComparison.InvariantCultureIgnoreCase))
                        .ToArray();

                    // Check for no match
                    if (matchingSfGroups.Length == 0)
                    {
                        // Group Not Found, continue as it can't be crated
                        continue;
                    }

                    // Check for multiple match
                    if (matchingSfGroups.Length > 1)
                    {
                        // An ambiguous name stops the run; every candidate's SafeDesc is listed so
                        // the duplicate can be traced.
                        var matches = string.Join(", ", matchingSfGroups.Select(g => g.SafeDesc));
                        throw new Exception($"Found more than 1 possible match for AD Group [{group.DisplayName ?? group.ID}].  Matching SF Groups are:  [ {matches} ]");
                    }

                    // Exactly 1 match
                    var mergedGroup = matchingSfGroups[0];
                    // The matched group joins the desired state and is reported even when its link
                    // is already correct.
                    _desiredGroups.Add(mergedGroup);
                    desiredStateProgress?.Report(mergedGroup);

                    Profiler?.AddEvent("  Generating Re-Link Action for Group: " + mergedGroup.SafeDesc);


                    // Generate group action only if changed.
                    if (!mergedGroup.ADGuid.Equals(group.ID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The reset is queued only when the stored ADGuid differs from the AD
                        // group ID ignoring case, so stored abc against AD ID ABC counts as
                        // unchanged.
                        var action = mergedGroup.GetResetGroupLinkAction(group.ID);
                        Actions.Enqueue(action);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Profiler?.AddEvent(ex);
                    throw new Exception("  Failed to process Rule:  " + rule.Name, ex);
                }
                finally
                {
                    Profiler?.AddEvent("");
                }
            }

            // DesiredGroups is published as a read-only snapshot only after all group rules
            // succeed; an aborted run does not assign it here.
            DesiredGroups = new ReadOnlyCollection<LorroroGroup>(_desiredGroups.ToArray());
            Profiler?.AddEvent("ProcessGroupsAsync_End:");
        }
    }
}
