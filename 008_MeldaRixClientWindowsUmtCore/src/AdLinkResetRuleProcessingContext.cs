using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using NullGuardEx;
using System.Diagnostics;
using MeldaRix.Lorroro;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// A <see cref="RuleProcessingContextBase"/> to be used when performing AD Link Reset and link replacement
    /// </summary>
    public class AdLinkResetRuleProcessingContext : RuleProcessingContextBase
    {

        /// <summary>
        /// Create a new <see cref="AdLinkResetRuleProcessingContext"/>
        /// </summary>
        /// <param name="sfprov">The <see cref="IMeldaRixDataProvider"/> for looking up current state data from MeldaRix</param>
        /// <param name="userManagementActionFactory">The <see cref="IUserManagementActionFactory"/> used for producing the correct action objects in response to a <see cref="IBaseRule"/></param>
        /// <param name="logger">The logger for recording progress.</param>
        /// <param name="profiler">The profiler for collecting diagnostics regarding operations performs in this class.  Optional.</param>
        public AdLinkResetRuleProcessingContext([CheckNull]IMeldaRixDataProvider sfprov,
                                                 [CheckNull]IUserManagementActionFactory userManagementActionFactory,
                                                 [CheckNull]IUmtLoggingProvider logger,
                                                 IDiagnosticProfiler profiler = null)
                : base(sfprov, userManagementActionFactory, logger, profiler)
        {
            // These checks repeat the CheckNull contract so a null argument is reported by name
            // even when the weaving step does not run.
            if (sfprov == null)
            {
                throw new ArgumentNullException("sfprov", "[NullGuardEx] sfprov is null.");
            }
            if (userManagementActionFactory == null)
            {
                throw new ArgumentNullException("userManagementActionFactory", "[NullGuardEx] userManagementActionFactory is null.");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuardEx] logger is null.");
            }
        }
        /// <summary>
        /// Process the enumerable set of AD Rules and produces a the <see cref="IUserManagementAction"/>s for reconciling discrpencies between AD and MeldaRix.  Adds each produced <see cref="IUserManagementAction"/> to the <see cref="RuleProcessingContextBase.Actions"/> queue.
        /// </summary>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> to watch for cancellation.</param>
        /// <param name="desiredStateProgress">Desired State Progress</param>
        /// <returns>A task that encapsulates the background process task.</returns>
        public override async Task ProcessRulesAsync(CancellationToken cancellationToken, IProgress<IMeldaRixBaseObject> desiredStateProgress = null)
        {
            Profiler?.AddEvent("ProcessRulesAsync_Begin:");

            // Clears state from any previous run so desired users, groups and actions start empty
            // before this pass.
            Reset();

            cancellationToken.ThrowIfCancellationRequested();

            // Users are processed before groups, so user failures and actions are recorded before
            // any group is loaded.
            await ProcessUsersAsync(cancellationToken, desiredStateProgress);

            await ProcessGroupsAsync(cancellationToken, desiredStateProgress);

            Profiler?.AddEvent("ProcessRulesAsync_End:");
        }

        private async Task ProcessUsersAsync(CancellationToken cancellationToken, IProgress<IMeldaRixBaseObject> desiredStateProgress = null)
        {
            Profiler?.AddEvent("ProcessUsersAsync_Begin:");

            // Only valid, updatable rules run, ordered by ProcessingOrder; with duplicate AD IDs
            // the earliest rule's match is kept.
            var rulesToProcess = Rules.OfType<IUsersRule>().Where(r => r.IsValid && r.CanUpdate).OrderBy(r => r.ProcessingOrder).ToArray();

            foreach (var rule in rulesToProcess)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var msg = $"  Processing Rule:  {rule.ProcessingOrder} - {rule.Name}";
                if (LogProcessingDetails)
                {
                    logger.Report(msg, LogEventLevel.Information);
                }
                Profiler?.AddEvent(msg);
                try
                {
                    msg = "    Loading AD Users for Rule:  " + rule.Name;
                    if (LogProcessingDetails)
                    {
                        logger.Report(msg, LogEventLevel.Information);
                    }
                    Profiler?.AddEvent(msg);
                    var rawUsers = await rule.GetSourceObjectsAsync(cancellationToken);

                    // Raised by the source object's own load-error flag, then any unloaded or
                    // failed entry below raises it; it is never lowered inside the loop.
                    HasUserRuleProcessingError |= (rule.SourceObject as ICanHaveUsers)?.HasInternalUserLoadError ?? false;
                    foreach (var adu in rawUsers)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (!adu.IsLoaded || adu.LastError != null)
                        {
                            HasUserRuleProcessingError = true;
                        }
                        // Entries that fail validation or have no existing account with the same
                        // email are skipped and produce no action.
                        if (!(Validation.IsValidForMeldaRix(adu)
                        && meldaRixDataProvider.TryFindMatchByEmail(adu.Email, out var sfadUser)))
                        {
                            continue;
                        }

                        var desiredGuid = adu.ID.ToLowerInvariant();//Intent is to treat the IADID as a string.  Using ToLowerInvariant since the underlying storage for sfapi is a GUID, which will convert to a lowercase version of the guid string when it is seraliazed if it isn't already.
                        var desiredUser = sfadUser;//Hang on to the user and ignore dupes later

                        desiredUser.SourceObjectDescription = adu.UserPrincipalName ?? adu.SamAccountName ?? adu.Email;
                        desiredUser.SourceRuleDescription = rule.Name ?? rule.ID;

                        // The first rule to claim an AD ID wins; later entries with the same ID
                        // are ignored rather than overwriting it.
                        if (DesiredUsers.TryGetValue(desiredGuid, out var currentUser)
                            && currentUser != null)
                        {
                            continue;
                        }
                        DesiredUsers.Add(desiredGuid, desiredUser);

                        desiredStateProgress?.Report(desiredUser);
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    HasUserRuleProcessingError = true;
                    Profiler?.AddEvent(ex);
                    // Any non-cancellation error aborts the whole run, wrapped with the rule name;
                    // cancellation passes through unwrapped.
                    throw new Exception("  Failed to process Rule:  " + rule.Name, ex);
                }
                finally
                {
                    Profiler?.AddEvent("");
                }
            }//End foreach (rule in rulesToProcess)

            foreach (var desiredUser in DesiredUsers)
            {
                var desiredGuid = desiredUser.Key;
                var sfadUser = desiredUser.Value;
                Profiler?.AddEvent("  Generating Re-Link Action for User: " + sfadUser.PrimaryEmail);
                try
                {
                    // Case-insensitive compare, so a stored GUID that differs only in letter case
                    // does not trigger a relink.
                    if (desiredGuid.Equals(sfadUser.ADGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Only need to create an action if the data in the user entity doesn't already match the data in AD
                        continue;
                    }
                    var action = UserManagementActionFactory.GetResetUserLinkAction(sfadUser, desiredGuid);
                    // The action is queued after the duplicate check, so on a duplicate it is
                    // not queued while the user is recorded as a failure and gets no map
                    // entries.
                    if (usersToActions.ContainsKey(sfadUser))
                    {
                        throw new Exception($"Action already queued for user with email address: {sfadUser}.  Only one action allowed per user when in AD Link reset mode.");
                    }
                    Actions.Enqueue(action);
                    actionsToUsers.Add(action, sfadUser);
                    usersToActions.Add(sfadUser, new List<IUserManagementAction>() { action });
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // Per-user errors are recorded and the loop continues, so one bad user does
                    // not stop actions for the rest.
                    Failures.Add(sfadUser, ex);
                }
            }//End foreach (var desiredUser in DesiredUsers)
            Profiler?.AddEvent("ProcessUsersAsync_End:");
        }

        private async Task ProcessGroupsAsync(CancellationToken cancellationToken, IProgress<IMeldaRixBaseObject> desiredStateProgress = null)
        {
            Profiler?.AddEvent("ProcessGroupsAsync_Begin:");

            // Unlike users, group rules are not sorted by ProcessingOrder and keep the order of
            // Rules.
            var rulesToProcess = Rules.OfType<IGroupRule>().Where(r => r.IsValid && r.CanUpdate).ToArray();

            foreach (var rule in rulesToProcess)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var msg = "  Processing Rule:  " + rule.Name;
                if (LogProcessingDetails)
                {
                    logger.Report(msg, LogEventLevel.Information);
                }
                Profiler?.AddEvent(msg);

                try
                {

                    msg = "    Loading AD Group for Rule:  " + rule.Name;
                    if (LogProcessingDetails)
                    {
                        logger.Report(msg, LogEventLevel.Information);
                    }
                    Profiler?.AddEvent(msg);

                    var rawGroup = await rule.GetSourceObjectAsync();

                    cancellationToken.ThrowIfCancellationRequested();

                    // A group that failed to load aborts the run rather than being skipped.
                    if (rawGroup.HasInternalUserLoadError)
                    {
                        throw new Exception("Unable to load group from AD:  " + (rawGroup.DisplayName ?? rawGroup.ID));
                    }
                    if (!Validation.IsValidForMeldaRix(rawGroup))
                    {
                        continue;
                    }
                    // Only groups that already have a directory link are candidates; matching is
                    // by display name, ignoring case.
                    var sfadGroups = meldaRixDataProvider.Groups.Where(sfGroup => !string.IsNullOrWhiteSpace(sfGroup.ADGuid)
                    && rawGroup.DisplayName.Equals(sfGroup.Name, StringComparison.InvariantCultureIgnoreCase)).ToArray();//Linked groups matching by name



                    if (sfadGroups.Length == 0)
                    {
                        continue;
                    }

                    // An ambiguous name match aborts the run instead of guessing, listing every
                    // candidate.
                    if (sfadGroups.Length > 1)
                    {
                        var possibleMatchDescriptions = string.Join(", ", sfadGroups.Select(g => g.SafeDescription));
                        throw new Exception($"Found more than 1 possible match for AD Group [{rawGroup.DisplayName ?? rawGroup.ID}].  Matching SF Groups are:  [ {possibleMatchDescriptions} ]");
                    }

                    var sfadGroup = sfadGroups[0];
                    sfadGroup.SourceObjectDescription = rawGroup.DisplayName ?? rawGroup.ID;
                    sfadGroup.SourceRuleDescription = rule.Name ?? rule.ID;

                    // Matched groups are recorded even when no action is needed, so DesiredGroups
                    // lists every linked match.
                    desiredGroups.Add(sfadGroup);

                    desiredStateProgress?.Report(sfadGroup);
                    Profiler?.AddEvent("  Generating Re-Link Action for Group: " + sfadGroup.SafeDescription);

                    if (!sfadGroup.ADGuid.Equals(rawGroup.ID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Only need to create an action if the data in the group entity doesn't already match the data in AD
                        Actions.Enqueue(UserManagementActionFactory.GetResetGroupLinkAction(sfadGroup, rawGroup.ID));
                    }
                    continue;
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
            }//End foreach (rule in rulesToProcess)
            // Published only after all group rules succeed; an exception above leaves it
            // unassigned for this run.
            DesiredGroups = new System.Collections.ObjectModel.ReadOnlyCollection<IMeldaRixActiveDirectoryGroup>(desiredGroups.ToArray());
            Profiler?.AddEvent("ProcessGroupsAsync_End:");
        }
    }
}
