/*
 * Builds, for one synchronization attempt, the queue of user and group management actions that
 * would move the provider's current users and groups toward what the configured rules describe.
 * ProcessRulesAsync drives everything in a fixed order: user rules load desired users,
 * ProcessUserActions turns them into create or update actions, group rules then build group
 * actions against the combined user set, and ProcessRemovals finally queues disables for linked
 * users that no rule produced. State shared between these steps lives in the base class
 * (DesiredUsers, desiredGroups, Actions, usersToActions, actionsToUsers, Failures,
 * HasUserRuleProcessingError) plus AllUsers here. Reset runs at the start of each call, so an
 * instance can be processed more than once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NullGuardEx;
using Serilog.Events;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Lorroro;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;
using MeldaRixBaseObject = MeldaRix.Client.Windows.Umt.Core.Models.MeldaRixBaseObject;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Models;
using SfadiADGroupEqualityComparer = MeldaRix.Client.Windows.Umt.Core.Models.SfadiADGroupEqualityComparer;
using SfadiADUserIDEqualityComparer = MeldaRix.Client.Windows.Umt.Core.Models.SfadiADUserIDEqualityComparer;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Contains and processes the state for an individual synchronization attempt.
    /// </summary>
    public sealed class RuleProcessingContext : RuleProcessingContextBase
    {
        /// <summary>
        /// Shared by every instance; used to find the provider's existing group that corresponds to
        /// a desired group, so matching follows that comparer and not reference equality.
        /// </summary>
        private static readonly IEqualityComparer<IMeldaRixActiveDirectoryGroup> SfadiGroupComparer = new SfadiADGroupEqualityComparer();

        /// <summary>
        /// When false, ProcessRemovals is never called and no disable actions are queued, whatever
        /// the rules produce.
        /// </summary>
        private readonly bool allowDisables;

        /// <summary>
        /// The continue after failure
        /// </summary>
        private readonly bool continueAfterFailure;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleProcessingContext"/> class.
        /// </summary>
        /// <param name="sfprov">The SFADI data provider.</param>
        /// <param name="userManagementActionFactory">The user management action factory.</param>
        /// <param name="allowDisables">if set to <c>true</c> then disables are allowed.</param>
        /// <param name="continueAfterFailure">if set to <c>true</c> [continue after failure].</param>
        /// <param name="logger">The logger.</param>
        /// <param name="profiler">The profiler.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public RuleProcessingContext(
            [CheckNull] IMeldaRixDataProvider sfprov,
            [CheckNull] IUserManagementActionFactory userManagementActionFactory,
            bool allowDisables,
            bool continueAfterFailure,
            [CheckNull] IUmtLoggingProvider logger,
            IDiagnosticProfiler profiler = null)
            : base(sfprov, userManagementActionFactory, logger, profiler)
        {
            // These checks run after the base constructor has already received the same arguments,
            // so a null argument still throws ArgumentNullException, naming the parameter.
            if (sfprov == null) throw new ArgumentNullException(nameof(sfprov), "[NullGuardEx] sfprov is null.");
            if (userManagementActionFactory == null) throw new ArgumentNullException(nameof(userManagementActionFactory), "[NullGuardEx] userManagementActionFactory is null.");
            if (logger == null) throw new ArgumentNullException(nameof(logger), "[NullGuardEx] logger is null.");
            this.allowDisables = allowDisables;
            this.continueAfterFailure = continueAfterFailure;
        }

        /// <summary>
        /// Gets or sets all users.
        /// </summary>
        /// <value>All users.</value>
        private HashSet<IMeldaRixActiveDirectoryUser> AllUsers { get; set; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        protected override void Reset()
        {
            // Clears the base state first; AllUsers is then nulled so a run without group rules
            // does not reuse a user set built by an earlier run.
            base.Reset();
            this.AllUsers = null;
        }

        /// <summary>
        /// Processes the rules asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used for task cancelation.</param>
        /// <param name="desiredStateProgress">
        /// An optional <see cref="IProgress{T}"/> used
        /// to report changes in the desired state.
        /// </param>
        public async override Task ProcessRulesAsync(
            CancellationToken cancellationToken,
            IProgress<IMeldaRixBaseObject> desiredStateProgress = null)
        {
            // Uses the null-conditional form because the profiler parameter is optional; later
            // calls in the loops test hasProfiler instead.
            this.Profiler?.AddEvent("ProcessRulesAsync_Begin:");
            // Must come before anything else so the queues and flags from a previous attempt do
            // not leak into this one.
            this.Reset();

            cancellationToken.ThrowIfCancellationRequested();

            // Null or invalid rules are dropped here. User rules are sorted by ProcessingOrder
            // because the first rule to produce a given user wins (see ProcessDesiredStateAsync),
            // so order 1 beats order 5 for the same account; group rules keep their listed order.
            var validRules = this.Rules.Where(r => r != null && r.IsValid).ToArray();
            var userRules = validRules.OfType<IUsersRule>().OrderBy(r => r.ProcessingOrder).ToArray();
            var groupRules = validRules.OfType<IGroupRule>().ToArray();

            // If any group rules then load all users for reference.
            if (groupRules.Any())
            {
                // The set starts from provider employees; the HashSet constructor keeps the first
                // of any users that share an ID under the comparer, so an employee wins over a
                // later entry with the same ID.
                var allUsers = new HashSet<IMeldaRixActiveDirectoryUser>(this.meldaRixDataProvider.Employees, new SfadiADUserIDEqualityComparer());
                // Clients are added after employees, so employee entries are the ones already
                // present when IDs collide.
                allUsers.AddRange(this.meldaRixDataProvider.Clients);
                this.AllUsers = allUsers;
            }

            foreach (var urule in userRules)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (urule == null)
                {
                    continue;
                }

                var message = $"  Processing Rule:  {urule.ProcessingOrder} - {urule.Name}";
                if (this.LogProcessingDetails)
                {
                    this.logger.Report(message, LogEventLevel.Information);
                }

                if (this.hasProfiler)
                {
                    this.Profiler.AddEvent(message);
                }

                // Cancellation passes through untouched; any other failure marks the run as having
                // a user-rule error, which later blocks removals, and then either continues with
                // the next rule or aborts the whole run wrapped with the rule name.
                try
                {
                    await this
                        .ProcessDesiredStateAsync(urule, cancellationToken, desiredStateProgress);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    this.HasUserRuleProcessingError = true;
                    if (this.hasProfiler)
                    {
                        this.Profiler.AddEvent(ex);
                    }

                    if (this.continueAfterFailure)
                    {
                        if (this.hasProfiler)
                        {
                            this.Profiler.AddEvent("   Continuing after failure ...");
                        }
                    }
                    else
                    {
                        throw new Exception("  Failed to process Rule:  " + urule.Name, ex);
                    }
                }
                finally
                {
                    // Runs even when the rule threw, so a rule that failed midway still reports
                    // users whose disabled state could not be read.
                    var unknownDisabledStates = this.GetUnknownDisabledStateCount();
                    if (unknownDisabledStates > 0)
                    {
                        // An unknown disabled state counts as a load failure because disabling
                        // decisions would rest on incomplete data; the flag suppresses
                        // ProcessRemovals.
                        this.HasUserRuleProcessingError = true;
                        // The count is passed as the format argument of the resource message. This
                        // warning is reported whether or not LogProcessingDetails is set.
                        var warning = string.Format("    WARNING:  " + AppResources.CannotReadSecurityWarningMessage, unknownDisabledStates);
                        this.logger.Report(warning, LogEventLevel.Information);

                        if (this.hasProfiler)
                        {
                            this.Profiler.AddEvent(warning);
                        }
                    }
                }

                if (this.hasProfiler)
                {
                    this.Profiler.AddEvent(string.Empty);
                }
            }

            // Runs once after every user rule so each user is judged on the merged desired set,
            // and before group rules so user actions sit ahead of group actions in the queue.
            this.ProcessUserActions(cancellationToken);

            foreach (var grule in groupRules)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (grule == null)
                {
                    continue;
                }

                var message = "  Processing Rule:  " + grule.Name;
                if (this.LogProcessingDetails)
                {
                    this.logger.Report(message, LogEventLevel.Information);
                }

                if (this.hasProfiler)
                {
                    this.Profiler.AddEvent(message);
                }

                // Unlike user rules, a failing group rule does not set HasUserRuleProcessingError,
                // so it never blocks removals; it only continues or aborts according to
                // continueAfterFailure.
                try
                {
                    await this.ProcessDesiredStateAsync(grule, cancellationToken, desiredStateProgress);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (this.hasProfiler)
                    {
                        this.Profiler.AddEvent(ex);
                    }

                    if (this.continueAfterFailure)
                    {
                        if (this.hasProfiler)
                        {
                            this.Profiler.AddEvent("   Continuing after failure ...");
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to process Rule:  " + grule.Name, ex);
                    }
                }

                if (this.hasProfiler)
                {
                    this.Profiler.AddEvent(string.Empty);
                }
            }

            // Removals need a complete picture: if any user failed to load, that user would be
            // missing from DesiredUsers and would wrongly receive a disable action, so the whole
            // removal pass is skipped.
            if (this.allowDisables)
            {
                if (this.HasUserRuleProcessingError)
                {
                    this.logger.Report("    Skipping Removals due to User load failures.", LogEventLevel.Information);
                }
                else
                {
                    this.ProcessRemovals(cancellationToken);
                }
            }

            // Publishes a read-only snapshot; later changes to the internal desiredGroups list do
            // not show up in DesiredGroups.
            this.DesiredGroups = new System.Collections.ObjectModel.ReadOnlyCollection<IMeldaRixActiveDirectoryGroup>(this.desiredGroups.ToArray());

            this.Profiler?.AddEvent("ProcessRulesAsync_End:");
        }

        /// <summary>
        /// Processes the desired state asynchronously loading users only.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="cancellationToken">The cancellation token used for task cancelation.</param>
        /// <param name="desiredStateProgress">
        /// An optional <see cref="IProgress{T}"/> used
        /// to report changes in the desired state.
        /// </param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        private async Task ProcessDesiredStateAsync(
            [CheckNull] IUsersRule rule,
            CancellationToken cancellationToken,
            IProgress<MeldaRixBaseObject> desiredStateProgress = null)
        {
            // Loads one user rule's source users into DesiredUsers, keyed by lower-cased AD GUID,
            // and flags load problems; it queues no actions itself.
            if (rule == null) throw new ArgumentNullException(nameof(rule), "[NullGuardEx] rule is null.");

            if (this.LogProcessingDetails)
            {
                this.logger.Report("    Process Desired State:  " + rule.Name, LogEventLevel.Information);
            }

            if (this.hasProfiler)
            {
                this.Profiler.AddEvent("ProcessDesiredStateAsync_Begin:  {0}", rule.Name);
            }

            cancellationToken.ThrowIfCancellationRequested();

            var adusers = await rule.GetSourceObjectsAsync(cancellationToken);

            // A null user list or a source object that reports an internal user load error both
            // count as a failed enumeration.
            var adenumerated = ((rule.SourceObject as ICanHaveUsers)?.HasInternalUserLoadError == true) || adusers == null;
            if (this.HasUserRuleProcessingError == false && adenumerated)
            {
                this.HasUserRuleProcessingError = true;
            }

            foreach (var aduser in adusers)
            {
                // Users that did not fully load or carry an error still flag the run, even if they
                // pass validation below.
                if (!aduser.IsLoaded || aduser.LastError != null)
                {
                    this.HasUserRuleProcessingError = true;
                }

                // Invalid users are skipped silently after the error check, so they never reach
                // DesiredUsers and, if linked, become removal candidates when removals run.
                if (!Validation.IsValidForMeldaRix(aduser))
                {
                    continue;
                }

                cancellationToken.ThrowIfCancellationRequested();

                var user = aduser.ToSfadiUser(rule.AccountId, rule.UserOptions);
                // Picks the first available identifier for logging: for example, with no UPN but a
                // SAM account name, the SAM name is used.
                user.SourceObjectDescription = aduser.UserPrincipalName ?? aduser.SamAccountName ?? aduser.Email;
                user.SourceRuleDescription = rule.Name ?? rule.ID;

                // Disable options cannot create or update.
                user.CanCreate = rule.CanCreate && user.IsDisabled == false;

                // Disable options cannot update.
                user.CanUpdate = rule.CanUpdate && user.IsDisabled.HasValue;

                // Lower-casing gives one key form; ProcessRemovals looks users up with the same
                // lower-cased GUID.
                var adGuid = user.ADGuid.ToLowerInvariant();
                var match = this.meldaRixDataProvider.FindUserMatchById(adGuid, true);

                // Process the user's Id because it is known.
                if (match != null)
                {
                    // Copies the existing ID so later matching and deltas refer to the same
                    // account.
                    user.UserId = match.UserId;
                }

                // Only processed Desired user if not an existing user.
                if (!this.DesiredUsers.TryGetValue(adGuid, out var desiredUser) || desiredUser == null)
                {
                    this.DesiredUsers.Add(adGuid, user);
                    desiredStateProgress?.Report(user);
                }
            }

            if (this.AllUsers != null)
            {
                // Adds the cumulative DesiredUsers after every user rule, so group rules can see
                // users that the provider lists did not contain.
                this.AllUsers.AddRange(this.DesiredUsers.Values);
            }

            if (this.hasProfiler)
            {
                this.Profiler.AddEvent("ProcessDesiredStateAsync_End:  {0}", rule.Name);
            }
        }

        /// <summary>
        /// Turns one group rule into at most one create or update group action and links that
        /// action to each member user found in AllUsers.
        /// </summary>
        private async Task ProcessDesiredStateAsync(
            [CheckNull] IGroupRule rule,
            CancellationToken cancellationToken,
            IProgress<IMeldaRixBaseObject> desiredStateProgress = null)
        {
            if (rule == null) throw new ArgumentNullException(nameof(rule), "[NullGuardEx] rule is null.");

            if (this.LogProcessingDetails)
            {
                this.logger.Report("    Process Desired State:  " + rule.Name, LogEventLevel.Information);
            }

            if (this.hasProfiler)
            {
                this.Profiler.AddEvent("ProcessDesiredStateAsync_Begin:  {0}", rule.Name);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // A missing source group or one that fails validation yields no desired group, and the
            // rule then queues nothing.
            var adGroup = await rule.GetSourceObjectAsync();
            var desiredGroup = adGroup != null && Validation.IsValidForMeldaRix(adGroup) ? Extensions.GroupExtensions.ToSfadiGroup(adGroup, rule.AccountId) : null;

            cancellationToken.ThrowIfCancellationRequested();

            if (desiredGroup != null)
            {
                desiredGroup.SourceObjectDescription = adGroup.DisplayName ?? adGroup.ID;
                desiredGroup.SourceRuleDescription = rule.Name ?? rule.ID;

                // Added before any action decision, so the group appears in DesiredGroups even
                // when no action is queued for it.
                this.desiredGroups.Add(desiredGroup);

                // Process and load known Ids
                var users = desiredGroup.FillMeldaRixIDs(this.AllUsers);

                cancellationToken.ThrowIfCancellationRequested();

                // Load all user emails
                desiredGroup.FillEmailsFromAd(this.AllUsers);

                desiredStateProgress?.Report(desiredGroup);

                var existingGroup = this.meldaRixDataProvider.Groups.FirstOrDefault(
                    x => SfadiGroupComparer.Equals(x, desiredGroup));

                // Group doesn't exist and must be created.
                if (existingGroup == null)
                {
                    // A missing group is created only when the rule allows creation; otherwise the
                    // group is reported as desired but left alone.
                    if (rule.CanCreate)
                    {
                        var action = this.UserManagementActionFactory.GetCreateGroupAction(desiredGroup);
                        this.Actions.Enqueue(action);
                        foreach (var user in users)
                        {
                            // Group actions are recorded only in usersToActions, since one action
                            // covers many users; actionsToUsers holds only single-user actions.
                            if (this.usersToActions.ContainsKey(user) == true)
                            {
                                this.usersToActions[user].Add(action);
                            }
                            else
                            {
                                this.usersToActions.Add(user, new List<IUserManagementAction> { action });
                            }
                        }
                    }
                }

                // Only update if exist, and rule allows.
                else if (rule.CanUpdate)
                {
                    // The existing GroupId is copied before computing the delta so the update
                    // targets the existing group.
                    desiredGroup.GroupId = existingGroup.GroupId;
                    // Only users known to be enabled contribute emails; IsDisabled null or true
                    // are both left out.
                    var emails = this.AllUsers.Where(u => u.IsDisabled == false).Select(u => u.PrimaryEmail).ToArray();
                    var delta = new SfadiGroupDelta(desiredGroup, existingGroup, emails);
                    // Nothing is queued when the delta finds no difference, keeping unchanged
                    // groups out of the action queue.
                    if (delta.HasChanges)
                    {
                        var action = this.UserManagementActionFactory.GetUpdateGroupAction(desiredGroup, delta);
                        this.Actions.Enqueue(action);
                        foreach (var user in users)
                        {
                            if (this.usersToActions.ContainsKey(user) == true)
                            {
                                this.usersToActions[user].Add(action);
                            }
                            else
                            {
                                this.usersToActions.Add(user, new List<IUserManagementAction> { action });
                            }
                        }
                    }
                }
            }

            if (this.hasProfiler)
            {
                this.Profiler.AddEvent("ProcessDesiredStateAsync_End:  {0}", rule.Name);
            }
        }

        /// <summary>
        /// Processes the user actions discriminating between add and update.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used for task cancelation.</param>
        private void ProcessUserActions(CancellationToken cancellationToken)
        {
            if (this.LogProcessingDetails)
            {
                this.logger.Report("    Processing User Actions ...", LogEventLevel.Information);
            }

            // Decides create versus update per desired user after all user rules have run,
            // matching against the provider by ID or email.
            foreach (var user in this.DesiredUsers.Values)
            {
                cancellationToken.ThrowIfCancellationRequested();

                IUserManagementAction successfulAction = null;

                try
                {
                    var matchUser = this.meldaRixDataProvider.FindUserMatchByIdOrEmail(user);

                    // Create after all rules applied.  Enables and no-op paths created later.
                    if (matchUser == null)
                    {
                        if (user.CanCreate)
                        {
                            // A user with no match but CanCreate false gets no action; this is how
                            // disabled or unknown-state users end up as no-ops.
                            successfulAction = this.UserManagementActionFactory.GetCreateUserAction(user);
                        }
                    }
                    else
                    {
                        if (user.CanUpdate)
                        {
                            // The matched ID is copied before building the delta so the update
                            // applies to the matched account.
                            user.UserId = matchUser.UserId;
                            var delta = new SfadiUserDelta(user, matchUser);
                            if (delta.HasChanges)
                            {
                                successfulAction = this.UserManagementActionFactory.GetUpdateUserAction(user, delta);
                            }
                        }
                    }

                    if (successfulAction != null)
                    {
                        this.Actions.Enqueue(successfulAction);
                        // User actions are recorded both ways: action to user for single-user
                        // lookups and user to list of actions for everything touching that user.
                        this.actionsToUsers.Add(successfulAction, user);
                        if (this.usersToActions.ContainsKey(user) == true)
                        {
                            this.usersToActions[user].Add(successfulAction);
                        }
                        else
                        {
                            this.usersToActions.Add(user, new List<IUserManagementAction> { successfulAction });
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // A failure for one user is recorded and the loop moves on; cancellation is
                    // rethrown above so it is not stored as a failure.
                    this.Failures.Add(user, ex);
                }
            }
        }

        /// <summary>
        /// Processes the removals, must be called after all users have been processed so there are not enumeration conflicts.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used for task cancelation.</param>
        private void ProcessRemovals(CancellationToken cancellationToken)
        {
            if (this.LogProcessingDetails)
            {
                this.logger.Report("  Processing Removals", LogEventLevel.Information);
            }

            // Every linked provider user that is not a master admin, not already disabled and not
            // in DesiredUsers gets a disable action; for example, a linked user removed from every
            // rule's source is disabled here.
            foreach (var user in this.meldaRixDataProvider.LinkedUsers)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Increases execution speed, less to process via dictionary.
                    if (user.IsMasterAdmin == false)
                    {
                        // Process remove users if not active, but don't process if already disabled
                        if (user.IsDisabled != true && !this.DesiredUsers.ContainsKey(user.ADGuid.ToLowerInvariant()))
                        {
                            var action = this.UserManagementActionFactory.GetDisableUserAction(user);
                            // The factory may return null, in which case nothing is queued or
                            // linked for this user.
                            if (action != null)
                            {
                                this.Actions.Enqueue(action);
                                this.actionsToUsers.Add(action, user);
                                if (this.usersToActions.ContainsKey(user) == true)
                                {
                                    this.usersToActions[user].Add(action);
                                }
                                else
                                {
                                    this.usersToActions.Add(user, new List<IUserManagementAction> { action });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Per-user failures are recorded and the remaining linked users are still
                    // processed.
                    this.Failures.Add(user, ex);
                }
            }
        }
    }
}
