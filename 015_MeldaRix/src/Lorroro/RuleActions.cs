/*
 * WPF commands that act on a RulesViewModel passed as the command parameter: schedule jobs,
 * process (simulate) the current rules into a desired state, commit the queued actions, delete the
 * selected rule, and a refresh that does nothing. Most CanExecute checks require an unlocked view
 * model, and several also check the app's local AD link reset mode and rule validity. Processing
 * reads the rules from App.CurrentDomainState, builds a processing context chosen by the reset
 * mode, and streams desired objects back to the view model through Progress. Committing drains
 * vm.Actions one at a time on a background task and saves a UmtSyncRunResult as JSON. The view
 * model's IsLocked, IsBusy and ProgressCancellationSource are shared by these commands.
 */
using System;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Lorroro.ViewModels;
using Serilog.Events;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Opens a jobs popup built from the current rules.
    /// </summary>
    public class RuleScheduleActiveCommand : UmtCommand
    {
        public override bool CanExecute(System.Object parameter)
        {
            var vm = parameter as RulesViewModel;
            if (vm == null || vm.IsLocked)
                return false;

            // An empty rule list passes All, so when the helper allows it, scheduling is possible
            // with no rules.
            return AdLinkResetModeHelper.CanScheduleJobsActions(((UmtApp)ServiceLocator.Current.GetInstance<WindowsApp>()).LocalAdLinkResetMode) &&
                App.CurrentDomainState.Rules.All(r => r.IsValid);
        }

        public override void Execute(System.Object parameter)
        {
            try
            {
                var logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

                // The analytics event fires before the parameter type is checked, so it is counted
                // even when no popup opens.
                Analytics.ReportAnalyticsEvent(EventCategory.Processing, EventAction.Processing_ScheduleButtonClick, value: null);

                if (parameter is RulesViewModel vm)
                {
                    // ToArray copies the rule references, so the jobs view model is not affected
                    // by later changes to the domain state's rule list.
                    var jvm = new JobsViewModel(rules: App.CurrentDomainState.Rules.ToArray(), logger: logger);
                    App.RequestPopupView(vm, jvm);
                }
                
                // Reached whether or not a popup was shown.
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

    }

    public class RuleProcessAllCommand : UmtCommand
    {
        public override bool CanExecute(System.Object parameter)
        {
            // This mode is rejected up front; Execute's switch has no case for it and would throw.
            if (((UmtApp)ServiceLocator.Current.GetInstance<WindowsApp>()).LocalAdLinkResetMode == AdLinkResetMode.OnLocalMasterWithErrorCorrection)
                return false;

            var vm = parameter as RulesViewModel;
            if (vm == null || vm.IsLocked)
                return false;

            return App.CurrentDomainState.Rules.All(r => r.IsValid);
        }

        /// <summary>
        /// Being async void, it catches its own failures. The order is: cancel the previous run,
        /// lock and clear the view model, refresh, then process.
        /// </summary>
        public override async void Execute(System.Object parameter)
        {
            Analytics.ReportAnalyticsEvent(EventCategory.Processing, EventAction.Processing_Simulate, value: null);

            // Computed once, so the profiler steps later in the method all test the same
            // condition.
            var useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            var vm = parameter as RulesViewModel;
            if (vm == null)
            {
                OnCompleted(null, false, null);
                return;
            }

            var logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

            try
            {
                // Signals any earlier run that reports into this view model to stop before its
                // desired state is cleared.
                vm.ProgressCancellationSource?.Cancel();
                vm.IsLocked = true;
                vm.IsProcessing = true;
                vm.IsBusy = true;
                vm.ClearDesiredState();
                vm.RefreshCommandAvailability();

                vm.BusyText = "Refreshing MeldaRix information ...";
                // Awaited before the rules are read on the lines below.
                await App.RefreshMeldaRixState();

                vm.BusyText = "Processing Rules ...";
                var rules = App.CurrentDomainState.Rules.ToArray();
                // For example, rules named A and B are logged as "Processing 2 Rules:  A | B".
                var ruleNameList = string.Join(" | ", rules.Select(r => r.Name));
                logger.Report($"Processing {rules.Length:N0} Rules:  {ruleNameList}", LogEventLevel.Information);

                if (useProfiler)
                {
                    // Begin transaction for process profiling
                    App.ADProfiler.BeginTransaction(nameof(RuleProcessAllCommand) + "." + nameof(Execute));
                }

                // The header depends on which rule interfaces occur: only IUsersRule gives
                // "Desired Users", both give "Desired Users & Groups", and neither gives an empty
                // header.
                var hasUsersRules = rules.OfType<IUsersRule>().Any();
                var hasGroupRules = rules.OfType<IGroupRule>().Any();
                if (hasUsersRules && hasGroupRules)
                {
                    vm.SetDesiredStateHeaderText("Desired Users & Groups");
                }
                else if (hasUsersRules)
                {
                    vm.SetDesiredStateHeaderText("Desired Users");
                }
                else if (hasGroupRules)
                {
                    vm.SetDesiredStateHeaderText("Desired Groups");
                }
                else
                {
                    vm.SetDesiredStateHeaderText(string.Empty);
                }

                // A fresh source for each run is stored on the view model so that a later run or a
                // commit can cancel it.
                vm.ProgressCancellationSource = new CancellationTokenSource();
                // Progress<T> captures the current SynchronizationContext when it is constructed,
                // so AddDesiredObject is posted back to that context rather than run on the
                // processing thread.
                var desiredReport = new Progress<IMeldaRixBaseObject>(vm.AddDesiredObject);
                var ct = vm.ProgressCancellationSource.Token;

                // Process now using specific implementation of abstract RuleProcessingContext
                var adLinkResetMode = ((UmtApp)ServiceLocator.Current.GetInstance<WindowsApp>()).LocalAdLinkResetMode;
                RuleProcessingContextBase rpc;
                // Off uses the context that honours the config's disable and
                // continue-after-failure settings, and both master modes use the AD link reset
                // context. Any other mode throws, and the generic catch below handles it.
                switch (adLinkResetMode)
                {
                    case AdLinkResetMode.Off:
                        rpc = new RuleProcessingContext(
                            App.Sfprovider,
                            App.UserManagementActionFactory,
                            allowDisables: App.UmtConfig.AllowDisables,
                            continueAfterFailure: App.UmtConfig.ContinueAfterProcessingFailure,
                            logger: logger,
                            profiler: useProfiler ? App.ADProfiler : null);
                        break;

                    case AdLinkResetMode.OnLocalMaster:
                    case AdLinkResetMode.OnGlobalMaster:
                        rpc = new AdLinkResetRuleProcessingContext(
                            App.Sfprovider,
                            App.UserManagementActionFactory,
                            logger: logger,
                            profiler: useProfiler ? App.ADProfiler : null);
                        break;

                    default:
                        throw new InvalidOperationException($"Cannot process Rules in current AD Link Reset Mode [ ${adLinkResetMode} ]");
                }
                rpc.LogProcessingDetails = App.EnableProcessingDiagnosticLogging;
                rpc.Rules.AddRange(rules);

                // Cancelling ct surfaces as OperationCanceledException, which the first catch
                // handles.
                var runningTask = rpc.ProcessRulesAsync(cancellationToken: ct, desiredStateProgress: desiredReport);

                await runningTask;

                OnCompleted(rpc);
            }
            catch (OperationCanceledException _)
            {
                // A cancelled run drops its partial desired state.
                vm.ClearDesiredState();
                OnCompleted(true);
            }
            catch (Exception ex)
            {
                // A failure that arrives after cancellation was requested is passed to
                // App.ErrorHandler with showToUser false instead of this command's ErrorHandler.
                if (vm.ProgressCancellationSource != null && vm.ProgressCancellationSource.IsCancellationRequested)
                {
                    App.ErrorHandler(ex, showToUser: false);
                    OnCompleted(true);
                }
                else
                {
                    ErrorHandler(ex);
                }

                if (useProfiler)
                    App.ADProfiler.AddEvent(ex);
            }
            finally
            {
                // Logged on every path, including cancellation and errors.
                logger.Report("Done processing Rules", LogEventLevel.Information);

                if (useProfiler)
                {
                    // End transaction for process profiling
                    App.ADProfiler.EndTransaction(nameof(RuleProcessAllCommand) + "." + nameof(Execute));
                }
            }
        }
    }

    /// <summary>
    /// Always executable and only raises completion.
    /// </summary>
    public class RefreshActionsCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // not doing anything
            OnCompleted();
        }
    }

    public class RuleCommitNowCommand : UmtCommand
    {
        /// <summary>User Management Actions are committed to MeldaRix</summary>
        private bool isRunning;

        /// <summary>
        /// isRunning is set before the background loop and reset in the finally block, so
        /// CanExecute refuses a second commit while one is in progress.
        /// </summary>
        public override bool CanExecute(System.Object parameter)
        {
            var vm = parameter as RulesViewModel;
            if (this.isRunning || 
                !App.Sfapi.IsLoggedIn ||
                vm == null ||
                vm.IsLocked)
            {
                return false;
            }

            // A commit needs a simulated selection and at least one queued action.
            return vm.HasSelectedBeenSimulated &&
                   vm.Actions != null &&
                   vm.Actions.Count > 0;
        }

        public override async void Execute(System.Object parameter)
        {
            var vm = parameter as RulesViewModel;
            if (vm == null)
            {
                // A wrong parameter is reported through OnCompleted with a wrapped exception
                // rather than thrown.
                OnCompleted(null, false, new Exception(message: "Internal error retrieving Actions to commit.", innerException: new NullReferenceException(message: $"Unable to cast command Parameter as {nameof(RulesViewModel)}.")));
                return;
            }

            UmtSyncRunResult result = null;
            IUserManagementAction lastAction = null;
            Exception lastex = null;
            // Stops any processing run still feeding this view model before actions are committed.
            vm.ProgressCancellationSource?.Cancel();

            try
            {
                var logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

                var message = $"Committing {vm.Actions.Count} Actions to MeldaRix:";
                logger.Report(message, LogEventLevel.Information);

                vm.IsLocked = true;
                vm.IsProcessing = true;
                vm.IsBusy = true;
                vm.BusyText = message;
                isRunning = true;
                // These flags are reset so that the loop's license check and conflict state start
                // clean for this commit.
                vm.MaybeOutOfEmployeeLicenses = false;
                vm.MaybeOutOfEmployeeLicensesMessage = null;
                vm.HasConflictExceptionInApiCall = false;

                // Raised after isRunning is set, so bound controls re-query CanExecute and see the
                // command as unavailable.
                RaiseCanExecuteChanged();

                Analytics.ReportAnalyticsEvent(EventCategory.Processing, EventAction.Processing_Commit, value: (uint)vm.Actions.Count);

                // The commit loop runs on the thread pool. The result is built inside it, so
                // result stays null if an exception occurs before this await completes.
                result = await Task.Run(async () =>
                {
                    var dn = (App.CurrentDomainState.Domain == null) ? "<" + Properties.Resources.NoDomainText + ">" : App.CurrentDomainState.Domain.DisplayName;
                    var sd = CurrentUserInfo.HasCurrentUserInfo ? CurrentUserInfo.Subdomain : "<" + Properties.Resources.NoAccountInfoText + ">";
                    var res = new UmtSyncRunResult(jobName: "Commit-Now")
                    {
                        ID = Guid.NewGuid().ToString(),
                        StartTime = DateTime.Now,
                        Mode = Enum.GetName(typeof(SfadiSyncMode), SfadiSyncMode.Commit),
                        DomainName = dn,
                        MeldaRixSubdomain = sd,
                        MeldaRixUserName = CurrentUserInfo.UserName,
                        Success = true,
                    };

                    try
                    {
                        // The loop ends when the queue is empty or MaybeOutOfEmployeeLicenses
                        // becomes true, which can leave actions still queued.
                        while (vm.Actions.Count > 0 && !vm.MaybeOutOfEmployeeLicenses)
                        {
                            // Dequeuing before execution removes the action even if it then
                            // throws. lastAction keeps it for the final OnCompleted call.
                            lastAction = vm.Actions.Dequeue();

                            // An invalid or prerequisite-failed action throws, which ends the
                            // whole loop. Any later actions stay in the queue.
                            if (lastAction.HasInvalidChanges)
                            {
                                vm.InvalidActions.Add(lastAction);
                                throw new Exception(string.Join(Environment.NewLine, lastAction.Errors));
                            }
                            else if (lastAction.HasFailedPrerequisite)
                            {
                                throw new ActionPrerequesiteFailedException(lastAction);
                            }
                            else
                            {
                                vm.BusyText = "Committing to MeldaRix: " + lastAction.SafeDescription + " ...";
                                await lastAction.ExecuteAsync();
                            }
                            
                            // A failed action does not stop the loop; it only marks the run
                            // unsuccessful and records the error.
                            if (lastAction.Failed)
                            {
                                vm.FailedActions.Add(lastAction);
                                vm.ProcessingContext?.HandleFailedAction(lastAction);
                                res.Success = false;
                                if (lastAction?.Result?.Exception != null)
                                {
                                    res.AddError(lastAction.Result.Exception);
                                }
                            }
                            // The committed and failed checks are independent, so one action can
                            // be recorded under both.
                            if (lastAction.HasBeenCommitted)
                            {
                                res.RecordSuccessfulAction(lastAction);
                            }
                            if (lastAction.HasMessageForUser)
                            {
                                vm.ActionsWithMessages.Add(lastAction);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Because this catch returns res, an exception inside the loop still
                        // produces a result that gets saved.
                        res.Success = false;
                        res.AddError(ex);
                        lastex = ex;
                    }

                    return res;
                });
            }
            catch (Exception ex)
            {
                // result is non-null here only if the exception came after the background task
                // returned.
                if (result != null)
                {
                    result.Success = false;
                    result.AddError(ex);
                }
                lastex = ex;
            }
            finally
            {
                if (result != null)
                {
                    result.EndTime = DateTime.Now;
                    result.RunningTime = result.EndTime - result.StartTime;

                    var logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();
                    // The results file goes to the logger's current log folder, or to the app data
                    // directory when no logger or log folder is available.
                    var resultsFilePath = Path.Combine(logger?.CurrentLogFolderPath ?? Configuration.AppDataDirectory, result.ResultsFileName);

                    try
                    {
                        // we're not going to append to the file here because this object isn't the same as RunNow results and we don't track all users for this to handle [ws-1186]
                        result.SaveJson(resultsFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A save failure is reported without skipping the rest of the finally
                        // block.
                        ErrorHandler(ex);
                    }
                }

                isRunning = false;

                // lastex is set by either catch, and whichever ran last determines which
                // OnCompleted form is used.
                if (lastex != null)
                {
                    OnCompleted(lastAction, false, lastex);
                }
                else
                {
                    OnCompleted();
                }
            }
        }
    }

    public class RuleDeleteCommand : UmtCommand
    {
        public override bool CanExecute(System.Object parameter)
        {
            var vm = parameter as RulesViewModel;
            if (vm == null)
                return false;

            // Deleting requires an unlocked view model, a selected rule, and a reset mode that
            // permits rule changes.
            return !vm.IsLocked &&
                    vm.SelectedRule != null &&
                    AdLinkResetModeHelper.CanModifyRules(((UmtApp)ServiceLocator.Current.GetInstance<WindowsApp>()).LocalAdLinkResetMode);
        }

        public override void Execute(System.Object parameter)
        {
            try
            {
                var vm = parameter as RulesViewModel;
                // This is checked again at execution time. When there is no selected rule, it
                // returns without calling OnCompleted.
                if (vm?.SelectedRule == null)
                {
                    return;
                }

                App.CurrentDomainState.RemoveRule(vm.SelectedRule);

                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
