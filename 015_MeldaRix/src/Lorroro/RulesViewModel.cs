/*
 * Backs the Rules screen. Rules come from App.CurrentDomainState, ordered by display mode, and the
 * selection decides which commands are enabled. A simulation (ProcessCommand) yields a processing
 * context whose actions are appended to Actions, and a commit's completion reports license and
 * per-action messages and may mark a local link reset done. Both completion handlers end in
 * EndRun, which clears busy and lock flags, tells the UI the queue changed and reports any error.
 * Messenger messages reload the list, switch display mode or set flags, and the lock state is
 * mirrored into App.IsViewLocked so MainWindow refuses other views while this one is locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using MeldaRix.Client.Commands;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Messages;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Lorroro.Controls;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Rules screen: the rule list (nav), the desired state of a simulation (content) and its
    /// queued actions (secondary content).
    /// </summary>
    public sealed class RulesViewModel : UmtViewModelBase
    {
        /// <summary>
        /// Cleared by LoadRules whenever a reload no longer contains it.
        /// </summary>
        private IRule selectedRule;
        private ObservableCollection<IRule> allRules;
        /// <summary>
        /// Starts as User and is changed only by ChangeRulesDisplayModeMessage, which also triggers
        /// a reload.
        /// </summary>
        private RulesDisplayMode displayMode = RulesDisplayMode.User;

        public RulesViewModel()
        {
            // Created once and never replaced. Simulation and ClearDesiredState change only its
            // contents.
            Actions = new Queue<IUserManagementAction>();
            ProcessCommand.Completed += (s, e) =>
            {
                // If the result is not a processing context, the queue and
                // HasSelectedBeenSimulated stay as they were, but EndRun still runs. Actions are
                // appended in the context's order to whatever the queue already holds.
                if (e.Result is RuleProcessingContextBase rpc)
                {
                    ProcessingContext = rpc;
                    foreach (var a in rpc.Actions)
                        Actions.Enqueue(a);
                    HasSelectedBeenSimulated = true;
                }
                EndRun(e.Error);
            };
            CommitCommand.Completed += (s, e) =>
            {
                // The flag and its text are set by OutOfEmployeeLicensesMessage. A null text falls
                // back to a fixed warning.
                if (MaybeOutOfEmployeeLicenses)
                    MessageBox.Show(MaybeOutOfEmployeeLicensesMessage ?? "MeldaRix may be out of employee licenses.", "Commit stopped", MessageBoxButton.OK, MessageBoxImage.Warning);
                // All per-action messages are shown in one dialog, one message per line.
                if (ActionsWithMessages.Any())
                    MessageBox.Show(string.Join(Environment.NewLine, ActionsWithMessages.Select(a => a.MessageForUser)), "Commit", MessageBoxButton.OK, MessageBoxImage.Information);
                // A local link reset is complete once a commit ends with no error and no failed
                // action; Application_Exit then clears the registry flag and the service status.
                if (e.Error == null && !FailedActions.Any() &&
                    ((UmtApp)ServiceLocator.Current.GetInstance<WindowsApp>()).LocalAdLinkResetMode == AdLinkResetMode.OnLocalMaster)
                {
                    App.HasADLinkResetBeenCompleted = true;
                    App.RequestPopupView(this, new ADLinkResetMessageViewModel(ADLinkResetModalContext.LocalExit));
                }
                EndRun(e.Error);
            };
            // Unlike Process and Commit, these four commands only hand an error to
            // App.ErrorHandler. No EndRun runs after them.
            foreach (var c in new UmtCommand[] { EditCommand, DeleteCommand, DeleteAllCommand, ScheduleCommand })
                c.Completed += (s, e) => { if (e.Error != null) App.ErrorHandler(e.Error); };
            // This RelayCommand is not a UmtCommand, so RefreshCommandAvailability raises its
            // change separately.
            ChangeRuleOrderCommand = new RelayCommand<RuleOrderChangeType>(ExecuteChangeRuleOrderCommand, CanExecuteChangeRuleOrderCommand);

            // Every button passes this view model as its CommandParameter.
            navActions = new List<ActionItem>
            {
                new ActionItem { Command = EditCommand, CommandParameter = this, ControlType = ActionControlType.TextButton, DisplayText = "Edit" },
                new ActionItem { Command = DeleteCommand, CommandParameter = this, ControlType = ActionControlType.TextButton, DisplayText = "Delete" },
                new ActionItem { Command = DeleteAllCommand, CommandParameter = this, ControlType = ActionControlType.TextButton, DisplayText = "Delete All" }
            };
            contentActions = new List<ActionItem>
            {
                new ActionItem { Command = ProcessCommand, CommandParameter = this, ControlType = ActionControlType.TextButton, DisplayText = "Simulate" },
                new ActionItem { Command = ScheduleCommand, CommandParameter = this, ControlType = ActionControlType.TextButton, DisplayText = "Schedule" }
            };
            secondaryContentActions = new List<ActionItem>
            {
                new ActionItem { Command = CommitCommand, CommandParameter = this, ControlType = ActionControlType.TextButton, DisplayText = "Commit Now" }
            };

            SecondaryContentHeaderText = "Actions";
            NavView = new RulesNavView { DataContext = this };
            ContentView = new DesiredStateView { DataContext = this };
            SecondaryContentView = new ActionsView { DataContext = this };

            // LoadRules replaces the bound collection, so this message is marshalled to the UI
            // thread. The display-mode message below is not, and it reloads on the sending thread.
            Messenger.Current.Register<RulesListChangedMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(LoadRules));
            Messenger.Current.Register<ChangeRulesDisplayModeMessage>(this, m => { displayMode = m.NewMode; LoadRules(); });
            // The text is stored before the flag, and both are read in CommitCommand's completion
            // handler.
            Messenger.Current.Register<OutOfEmployeeLicensesMessage>(this, m => { MaybeOutOfEmployeeLicensesMessage = m.MessageText; MaybeOutOfEmployeeLicenses = true; });
            Messenger.Current.Register<APIConflictExceptionMessage>(this, m => HasConflictExceptionInApiCall = true);
            // Loads immediately, so a screen opened without a connected domain starts with an
            // empty list.
            LoadRules();
        }

        public EditRuleCommand EditCommand { get; } = new EditRuleCommand();
        public RuleDeleteCommand DeleteCommand { get; } = new RuleDeleteCommand();
        public RuleDeleteAllCommand DeleteAllCommand { get; } = new RuleDeleteAllCommand();
        public RuleProcessAllCommand ProcessCommand { get; } = new RuleProcessAllCommand();
        public RuleCommitNowCommand CommitCommand { get; } = new RuleCommitNowCommand();
        public RuleScheduleActiveCommand ScheduleCommand { get; } = new RuleScheduleActiveCommand();
        public RelayCommand<RuleOrderChangeType> ChangeRuleOrderCommand { get; }

        public ObservableCollection<IRule> AllRules
        {
            get { return allRules; }
            private set { allRules = value; OnPropertyChanged(); }
        }

        public IRule SelectedRule
        {
            get { return selectedRule; }
            // Edit, Delete and the order command depend on the selection, so every change
            // re-queries command availability.
            set { selectedRule = value; OnPropertyChanged(); RefreshCommandAvailability(); }
        }

        public RulesDisplayMode DisplayMode => displayMode;

        /// <summary>
        /// While it is true, LoadRules keeps the desired state instead of clearing it. EndRun sets
        /// it back to false.
        /// </summary>
        public bool IsProcessing { get; set; }

        public bool HasSelectedBeenSimulated { get; private set; }

        /// <summary>
        /// Cancelled in Dispose if one is set.
        /// </summary>
        public CancellationTokenSource ProgressCancellationSource { get; set; }

        public Queue<IUserManagementAction> Actions { get; }

        /// <summary>The context that planned the queued actions; it flags the actions that depend on a failed one.</summary>
        public RuleProcessingContextBase ProcessingContext { get; private set; }

        /// <summary>
        /// Builds a new list on every read. The UI therefore needs a change notification after the
        /// queue changes, which EndRun and ClearDesiredState raise.
        /// </summary>
        public List<IUserManagementAction> ActionList => Actions.ToList();

        public List<IUserManagementAction> InvalidActions { get; } = new List<IUserManagementAction>();

        public List<IUserManagementAction> FailedActions { get; } = new List<IUserManagementAction>();

        public List<IUserManagementAction> ActionsWithMessages { get; } = new List<IUserManagementAction>();

        public bool MaybeOutOfEmployeeLicenses { get; set; }

        public string MaybeOutOfEmployeeLicensesMessage { get; set; }

        public bool HasConflictExceptionInApiCall { get; set; }

        private void LoadRules()
        {
            var ds = App.CurrentDomainState;
            // Group mode sorts group rules by name. Otherwise, user rules are sorted by
            // ProcessingOrder with null treated as int.MaxValue, so orders 2, null, 1 become 1, 2,
            // null. OrderBy is stable, so a null and an int.MaxValue keep their source order.
            // Without a domain state the list is empty.
            IEnumerable<IRule> rules = ds == null ? new IRule[0]
                : displayMode == RulesDisplayMode.Group ? ds.GroupRules.OrderBy(r => r.Name)
                : (IEnumerable<IRule>)ds.UserRules.OrderBy(r => r.ProcessingOrder ?? int.MaxValue);
            AllRules = new ObservableCollection<IRule>(rules);
            // The selection survives only if the new list contains it. Otherwise, it is cleared
            // through the setter, which also refreshes commands.
            if (!AllRules.Contains(SelectedRule))
                SelectedRule = null;
            if (!IsProcessing)
                ClearDesiredState();
            RefreshCommandAvailability();
        }

        /// <summary>
        /// Runs after both Process and Commit complete. Flags are reset before the error is
        /// reported, so the screen is unlocked even when the run failed. ActionList and
        /// SecondaryContentItemCount are raised because the queue changed without notifications.
        /// </summary>
        private void EndRun(Exception error)
        {
            IsProcessing = false;
            IsBusy = false;
            IsLocked = false;
            OnPropertyChanged(nameof(ActionList));
            OnPropertyChanged(nameof(SecondaryContentItemCount));
            if (error != null)
                App.ErrorHandler(error);
            RefreshCommandAvailability();
        }

        /// <summary>
        /// Empties the content items and all four action lists and resets HasSelectedBeenSimulated,
        /// so the next commit starts from nothing.
        /// </summary>
        public void ClearDesiredState()
        {
            ClearContentItems();
            Actions.Clear();
            InvalidActions.Clear();
            FailedActions.Clear();
            ActionsWithMessages.Clear();
            HasSelectedBeenSimulated = false;
            OnPropertyChanged(nameof(ActionList));
        }

        public void SetDesiredStateHeaderText(string text)
        {
            ContentHeaderText = text;
        }

        public void AddDesiredObject(IMeldaRixBaseObject obj)
        {
            // Only users and groups become content items; any other object passed in is ignored.
            if (obj is IMeldaRixActiveDirectoryUser user)
                AddContentItem(new Client.Windows.Umt.Ui.DisplayItems.DisplaySfadiUser(user));
            else if (obj is IMeldaRixActiveDirectoryGroup group)
                AddContentItem(new Client.Windows.Umt.Ui.DisplayItems.DisplaySfadiGroup(group));
        }

        public void RefreshCommandAvailability()
        {
            // Covers all six UmtCommands; the RelayCommand follows on the next line.
            foreach (var c in new UmtCommand[] { EditCommand, DeleteCommand, DeleteAllCommand, ProcessCommand, CommitCommand, ScheduleCommand })
                c.RaiseCanExecuteChanged();
            ChangeRuleOrderCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Moves the selected users rule one place up or down; allowed when the reset mode permits
        /// rule changes.
        /// </summary>
        private bool CanExecuteChangeRuleOrderCommand(RuleOrderChangeType changeType)
        {
            // changeType is not checked, so up and down are enabled or disabled together. Only
            // users rules qualify, so with a group rule selected both stay disabled.
            return !IsLocked &&
                   SelectedRule is IUsersRule &&
                   AdLinkResetModeHelper.CanModifyRules(((UmtApp)ServiceLocator.Current.GetInstance<WindowsApp>()).LocalAdLinkResetMode);
        }

        private void ExecuteChangeRuleOrderCommand(RuleOrderChangeType changeType)
        {
            try
            {
                var rule = (IUsersRule)SelectedRule;
                // Any value other than UpOne moves the rule down.
                if (changeType == RuleOrderChangeType.UpOne)
                    App.CurrentDomainState.MoveRuleUpOne(rule);
                else
                    App.CurrentDomainState.MoveRuleDownOne(rule);

                // Rules added in this session have no Changed handler in DomainState, so the new
                // order is saved and the list reloaded here, as the rule editors do.
                App.CurrentDomainState.SaveRule(rule);
            }
            catch (Exception ex)
            {
                // Errors from the move or the save are reported here. No move is undone in this
                // method.
                App.ErrorHandler(ex);
            }
        }

        protected override void OnIsLockedChanged()
        {
            base.OnIsLockedChanged();
            // MainWindow reads App.IsViewLocked to drop view requests, so a locked rules run
            // cannot be navigated away from.
            App.IsViewLocked = IsLocked;
            RefreshCommandAvailability();
        }

        /// <summary>
        /// Empty, so choosing a rule loads nothing; SelectedRule's setter only refreshes commands.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
        }

        public override void Dispose()
        {
            // A running operation is cancelled before the Messenger handlers are removed.
            ProgressCancellationSource?.Cancel();
            Messenger.Current.Unregister(this);
            base.Dispose();
        }

        public override string Name => "Rules";

        public override Screen AnalyticsScreen => Screen.Rules;

        public override bool IsGlobalVisible => true;

        public override bool IsNavigationVisible => true;

        public override bool IsContentVisible => true;

        public override bool IsSecondaryContentVisible => true;

        public override string ContentItemCountLabelText => "Desired Objects";

        /// <summary>
        /// Read from the queue whenever the change for it is raised, which EndRun does after each
        /// run.
        /// </summary>
        public override int? SecondaryContentItemCount => Actions.Count;

        public override string SecondaryContentItemCountLabelText => "Actions";
    }
}
