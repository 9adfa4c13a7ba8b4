/*
 * View model for the users screen: the navigation pane shows an Active Directory domain tree, and
 * the content pane lists the users of the selected node or group. The constructor builds the
 * single "Add Rule" action and the two views, then calls Load, which replaces any previous domain
 * item and selects the new one. LoadSelectedNavItem cancels any earlier load and clears the
 * content. It then either copies users from an item that is already loaded or loads the item
 * asynchronously, adding each reported user through a Progress callback. The add-rule command's
 * availability is re-evaluated around loads and on lock changes, and its Completed handler
 * rethrows failures.
 */
using MeldaRix.Client.Logging.Core;
using MeldaRix.Client.Logging.Helpers;
using MeldaRix.Lorroro.Analytics;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MeldaRix.Lorroro
{
    public sealed class UsersViewModel : UmtViewModelBase
    {
        /// <summary>
        /// Both fields are replaced on each LoadSelectedNavItem; the token source lets a newer
        /// selection, or Dispose, cancel a load that is still running.
        /// </summary>
        private Progress<IDisplayItem> _contentLoadProgress;
        private CancellationTokenSource _contentLoadCancellation;

        private DisplayDomain _domainvm;

        private readonly AddUserRuleCommand _addrule;

        public UsersViewModel()
            : base()
        {
            try
            {
                _addrule = new AddUserRuleCommand();
                // Subscribed before the command is placed in any action, so the result of every
                // execution reaches _addrule_ExecutionCompleted.
                _addrule.Completed += _addrule_ExecutionCompleted;

                // The only navigation action; the command receives this view model as its
                // parameter.
                _navActions = new List<ActionItem>() {
                    new ActionItem()
                    {
                        ControlType = ActionControlType.TextButton,
                        DisplayText = "Add Rule",
                        ToolTipText = "Add a User-Syncing Rule for the selected AD object.",
                        Command = _addrule,
                        CommandParameter = this,
                        IsDefault = true
                    }
                };

                _contentActions = new List<ActionItem>();

                NavView = new UsersNavView() { DataContext = this };
                ContentView = new UsersView();

                Load();
            }
            catch (Exception e)
            {
                // Any failure in setup, including one from Load, is rethrown under a fixed message
                // with the original as the inner exception.
                throw new Exception("Error Initializing Users Workflow ViewModel", e);
            }
        }

        public override string Name
        {
            get
            {
                return "Users";
            }
        }

        public override Screen AnalyticsScreen
        {
            get
            {
                return Screen.Users;
            }
        }

        public override bool IsGlobalVisible
        {
            get
            {
                return true;
            }
        }

        public override bool IsNavigationVisible
        {
            get
            {
                return true;
            }
        }

        public override bool IsContentVisible
        {
            get
            {
                return true;
            }
        }

        public override bool IsSecondaryContentVisible
        {
            get
            {
                return false;
            }
        }
        
        public override string ContentItemCountLabelText
        {
            get
            {
                return "Users";
            }
        }

        public override string SecondaryContentItemCountLabelText
        {
            get
            {
                return string.Empty;
            }
        }

        private void Load()
        {
            Configuration.LogInformationAsync("[Users View] Loading Domain root ...");

            BusyText = "Initializing view ...";
            IsBusy = true;

            // On a reload, ClearVM removes the old domain item from the view before that item is
            // disposed.
            if (_domainvm != null)
            {
                ClearVM();
                _domainvm.Dispose();
            }

            _domainvm = new DisplayDomain(App._CurrentDomainState.Domain);

            if (_domainvm == null)
                throw new Exception("Error Loading Domain VM");

            if (_domainvm != null)
                AddNavItem(_domainvm);

            SelectedNavItem = _domainvm;

            BusyText = null;
            IsBusy = false;
        }

        protected async override void LoadSelectedNavItem()
        {
            // Profiling runs only when AD diagnostics are on and a profiler exists; the same flag
            // guards the begin here, the error event and the end in finally, so each transaction
            // that begins also ends.
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
                App.ADProfiler.BeginTransaction("UsersViewModel.LoadSelectedNavItem");

            BusyText = "Loading selected object ...";
            IsBusy = true;

            // The earlier load is cancelled first so its LoadAsync can stop, and UnLoadContent
            // then empties the list for the new selection.
            if (_contentLoadCancellation != null)
                _contentLoadCancellation.Cancel();
            UnLoadContent();

            try
            {
                _addrule.RaiseCanExecuteChanged();

                _contentLoadCancellation = new CancellationTokenSource();
                // Progress<T> captures the current SynchronizationContext when it is constructed,
                // so items reported from LoadAsync are added on the context this method runs on;
                // any item that is not a DisplayUser is ignored.
                _contentLoadProgress = new Progress<IDisplayItem>((item =>
                {
                    if (item is DisplayUser)
                        AddContentItem(item);
                }));

                if (SelectedNavItem != null)
                {
                    IsBusy = true;

                    if (SelectedNavItem is INodeDisplayItem)
                    {
                        INodeDisplayItem node = SelectedNavItem as INodeDisplayItem;
                        if (useProfiler)
                            node._Object.Profiler = App.ADProfiler;

                        // An item that is already loaded is shown from its stored users without
                        // loading it again.
                        if (node.IsLoaded)
                        {
                            UpdateContentItems();
                            IsBusy = false;
                        }
                        else
                        {
                            Configuration.LogInformationAsync(string.Format("[Users View] Loading AD Node:  {0}", node.Name));

                            // Users arrive through _contentLoadProgress while this awaits; if
                            // LoadAsync observes the token, cancellation lands in the
                            // OperationCanceledException handler below.
                            await node.LoadAsync(_contentLoadCancellation.Token, _contentLoadProgress);
                        }
                    }
                    else if (SelectedNavItem is DisplayGroup)
                    {
                        DisplayGroup group = SelectedNavItem as DisplayGroup;
                        if (useProfiler)
                            group._Object.Profiler = App.ADProfiler;

                        if (group.IsLoaded)
                            UpdateContentItems();

                        else
                        {
                            Configuration.LogInformationAsync(string.Format("[Users View] Loading AD Group:  {0}", group.Name));

                            await group.LoadAsync(_contentLoadCancellation.Token, _contentLoadProgress);
                        }
                    }
                }

                IsBusy = false;
                BusyText = null;
            }
            catch (OperationCanceledException)
            {
                // If a newer call has already replaced the field, this reads the newer source,
                // which is normally not cancelled, so the older call leaves the content alone.
                if (_contentLoadCancellation == null || _contentLoadCancellation.IsCancellationRequested)
                {
                    _contentLoadProgress = null;
                    UnLoadContent();
                }
            }
            catch (Exception e)
            {
                if (useProfiler)
                    App.ADProfiler.AddEvent(e);

                // Other failures go to the app-wide handler, and the busy indicator is cleared so
                // the view is not left blocked.
                App.ErrorHandler(e);

                IsBusy = false;
                BusyText = null;
            }
            finally
            {
                if (useProfiler)
                    App.ADProfiler.EndTransaction("UsersViewModel.LoadSelectedNavItem");

                // Runs on every exit path, including cancellation and errors, so the Add Rule
                // command's CanExecute is queried again once the load ends.
                _addrule.RaiseCanExecuteChanged();
            }
        }

        protected override void OnIsLockedChanged()
        {
            base.OnIsLockedChanged();

            // The command's CanExecute is queried again whenever the lock state changes.
            _addrule.RaiseCanExecuteChanged();
        }

        void _addrule_ExecutionCompleted(object sender, CommandCompletedEventArgs e)
        {
            // Null event args and a failure that was not a cancellation both throw from this
            // handler; a cancelled run raises nothing.
            if (e == null)
                throw new Exception("Error Adding Rule");

            if (e.Success == false && e.Cancelled == false)
                throw new Exception("Error Adding Rule", e.Error);
        }

        private void UpdateContentItems()
        {
            if (SelectedNavItem != null)
            {
                // Only navigation items that expose DisplayUsers add anything; for any other item
                // the content stays empty after the earlier unload.
                IDisplayUsers<DisplayUser> node = SelectedNavItem as IDisplayUsers<DisplayUser>;
                if (node != null)
                    AddContentItems(node.DisplayUsers);
            }
        }

        public override string NavHeaderText
        {
            get
            {
                return "Active Directory";
            }
        }

        public override string ContentHeaderText
        {
            get
            {
                return "Users";
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Cancels any running load before the token source is released, so a pending LoadAsync
            // can stop.
            if (_contentLoadCancellation != null)
            {
                _contentLoadCancellation.Cancel();
                _contentLoadCancellation.Dispose();
            }
        }
    }
}
