/*
 * Lets the user search Active Directory groups, list the matches by name in the navigation pane,
 * and show the selected group's user members in the content pane. A search begins in
 * SearchCommand_Entered, which clears old results and replaces the cancellation source. Each group
 * reported through SearchCriteria.Progress is appended to _groups, and SearchCommand_Completed
 * then publishes that list. Selecting a group runs LoadSelectedNavItem, which cancels any earlier
 * member load before streaming users into the content pane. Finishing Add Rule can offer to add a
 * users rule for the same group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using MeldaRix.Lorroro.Analytics;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.LayoutRules", "SA1507:CodeMustNotContainMultipleBlankLinesInARow", Justification = "Reviewed.")]
    public sealed class GroupsViewModel : UmtViewModelBase
    {
        /// <summary>
        /// Created on the first Load and kept for later calls.
        /// </summary>
        private CancellationTokenSource _domainLoadCancellation;
        /// <summary>
        /// Groups found by the current search, appended one by one by the SearchCriteria.Progress
        /// callback. Cleared at search start and in Load, and read once in SearchCommand_Completed
        /// to fill the navigation list.
        /// </summary>
        private readonly List<DisplayGroup> _groups = new List<DisplayGroup>();
        /// <summary>
        /// Domain view model built by Load; on each later Load it is cleared and disposed before a
        /// new one takes its place.
        /// </summary>
        private DisplayDomain _domainvm = null;

        string _filterWaterMarkText;
        string _groupFilterText;
        bool _isSearching = false;

        // Commands
        private readonly AddGroupRuleCommand _addrule;
        private EditRuleCommand _editRuleCommand;
        public SearchCriteria SearchCriteria { get; private set; }
       

        #region Constructors

        public GroupsViewModel()
        {
            try
            {
                // The navigation view binds to this instance; ReFocusFilterBox later casts NavView
                // back to GroupsNavView to reach its filter box.
                NavView = new GroupsNavView
                {
                    DataContext = this
                };

                // When Add Rule completes, _addrule_ExecutionCompleted may offer a users rule for
                // the selected group.
                _addrule = new AddGroupRuleCommand();
                _addrule.Completed += _addrule_ExecutionCompleted;

                _editRuleCommand = new EditRuleCommand();
                _editRuleCommand.Completed += _editRuleCommand_ExecutionCompleted;

                this.CancelSearchCommand = new CancelCommand();
                this.CancelSearchCommand.Completed += CancelSearchCommand_Completed;


                // Both buttons bind their visibility to IsSearching through opposite converters,
                // so only one shows at a time: Add Rule while idle and Cancel while a search runs.
                _navActions = new List<ActionItem>
                {
                    new ActionItem
                    {
                        ControlType = ActionControlType.TextButton,
                        DisplayText = "Add Rule",
                        ToolTipText = "Add a Group-Syncing Rule for the selected AD Group.",
                        Command = this._addrule,
                        CommandParameter = this,
                        IsDefault = true,
                        VisibilityBindingPropertyName = "IsSearching",
                        VisisbilityBindingConverter = new BoolToVisibilityInverseConvertor()
                    },
                    new ActionItem
                    {
                        ControlType = ActionControlType.TextButton,
                        DisplayText = "Cancel",
                        ToolTipText = "Cancel the search operation",
                        Command = this.CancelSearchCommand,
                        CommandParameter = true,
                        IsCancel = true,
                        VisibilityBindingPropertyName = "IsSearching",
                        VisisbilityBindingConverter = new BoolToVisibilityConvertor() 
                    }
                };

                this.SearchOptionsCommand = new SearchOptionsViewCommand();
                this.SearchOptionsCommand.Completed += SearchOptionsCommand_Completed;

                this.SearchCommand = new SearchCommand();
                this.SearchCommand.Entered += SearchCommand_Entered;
                this.SearchCommand.Completed += SearchCommand_Completed;
                // Contains is only the starting value; SearchCommand_Entered sets the comparison
                // method again from configuration before each search.
                this.SearchCriteria = new SearchCriteria
                {
                    ComparisonMethod = SearchComparisonMethod.Contains,
                    Progress = new Progress<IGroup>((group) =>
                    {
                        // Progress<T> calls this callback on the synchronization context that was
                        // current when it was built, and every call adds to the shared _groups
                        // list.
                        DisplayGroup dgroup = new DisplayGroup(group);
                        this._groups.Add(dgroup);
                    })
                };

                _contentActions = new List<ActionItem>();

                // Create default view.
                ContentView = new GroupsView { DataContext = this };
            }
            catch (Exception e)
            {
                // Any setup failure is rethrown as one exception, with the original failure kept
                // as the inner exception.
                throw new Exception("Error Initializing Groups Workflow ViewModel", e);
            }
        }

        #endregion

        #region Countinable
        public override string Name
        {
            get
            {
                return "Groups";
            }
        }

        public override Analytics.Screen AnalyticsScreen
        {
            get
            {
                return Analytics.Screen.AD_Groups;
            }
        }
        #endregion

        #region Load commands

        /// <summary>
        /// Resets the group list and builds a new domain view model from the current domain state.
        /// When diagnostics are on, the profiler is handed to the domain model. The finally block
        /// ends the profiler transaction and resets the busy UI on every path, including
        /// cancellation and errors.
        /// </summary>
        public void Load()
        {
            // The same flag gates BeginTransaction and EndTransaction, so the two calls stay
            // paired.
            bool userProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (userProfiler)
            {
                App.ADProfiler.BeginTransaction("GroupsViewModel.Load");
            }

            Configuration.LogInformationAsync("[Groups View] Loading Groups from Active Directory ...");
            FilterWaterMarkText = MeldaRix.Lorroro.Properties.Resources.SearchWatermarkText;
            BusyText = MeldaRix.Lorroro.Properties.Resources.LoadingGroupsText;

            // Hook up a cancellation token source.
            if (this._domainLoadCancellation == null)
            {
                this._domainLoadCancellation = new CancellationTokenSource();
            }

            try
            {
                //Clear out the collection before loading
                _groups.Clear();

                // Create the domain.
                if (_domainvm != null)
                {
                    // The old domain view model is cleared from the view before it is disposed, so
                    // nothing shown still points to a disposed object.
                    ClearVM();
                    _domainvm.Dispose();
                }

                _domainvm = new DisplayDomain(App._CurrentDomainState.Domain);

				if (_domainvm == null)
				{
					throw new Exception("Error Loading Domain VM");
				}
				//If Diagnostics are enabled, pass the profiler to the model
				if(userProfiler)
				{
					_domainvm._Object.Profiler = App.ADProfiler;
				}	
                IsBusy = true;

                // Send analytics
                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.AD_Browser, EventAction.Search, null, (uint)_groups.Count); //Category = AD Browser, Action = Search, Label = null, Value = Output size

            }
            // Swallow user cancellation.
            catch (OperationCanceledException)
            {
                // Cancellation is not reported as an error; only the view model is cleared.
                ClearVM();
            }
            catch (Exception e)
            {
                // Other failures are recorded in the profiler when it is in use, passed to the
                // application error handler, and the view model is cleared.
                if (userProfiler)
                {
                    App.ADProfiler.AddEvent(e);
                }
                App.ErrorHandler(e);
                ClearVM();
            }
            finally
            {
                Configuration.LogInformationAsync("Done loading AD Groups");

                if (userProfiler)
                {
                    App.ADProfiler.EndTransaction("GroupsViewModel.Load");
                }
                // Reset UI bindings.
                IsBusy = false;
                FilterWaterMarkText = "Enter search criteria...";
                BusyText = null;
            }
        }

        #endregion

        #region "Search Commands"

        public string FilterWaterMarkText
        {
            get
            {
                return this._filterWaterMarkText;
            }
            set
            {
                this._filterWaterMarkText = value;
                this.OnPropertyChanged("FilterWaterMarkText");
            }
        }

        public string GroupFilterText
        {
            get
            {
                return this._groupFilterText;
            }
            set
            {
                this._groupFilterText = value;
                this.OnPropertyChanged("GroupFilterText");
                // Only stores the text in SearchCriteria for the next search; changing the filter
                // does not start a search.
                this.SearchCriteria.FilterText = this._groupFilterText;
            }
        }

        private void ReFocusFilterBox()
        {
            // Does nothing if NavView is not a GroupsNavView.
            if (this.NavView is GroupsNavView asDomainNavView)
            {
                asDomainNavView.filterBox.Focus();
            }
        }

        protected override void OnIsLockedChanged()
        {
            base.OnIsLockedChanged();
            // Locking can change whether Add Rule may run, so its CanExecute is evaluated again.
            this._addrule.RaiseCanExecuteChanged();
        }

        public bool IsSearching
        {
            get
            {
                return this._isSearching;
            }
            set
            {
                this._isSearching = value;
                // Raising this change is what swaps the visible navigation button between Add Rule
                // and Cancel.
                this.OnPropertyChanged("IsSearching");
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Runs after Add Rule completes. A null argument, or a result that neither succeeded nor
        /// was cancelled, is reported as an error. Otherwise the user is offered a users rule, but
        /// only when the selection is a DisplayGroup wrapping a Group and the domain has no users
        /// rule for it yet.
        /// </summary>
        private void _addrule_ExecutionCompleted(object sender, CommandCompletedEventArgs e)
        {
            if (e == null)
            {
                App.ErrorHandler(new Exception("Error Adding Rule"));
                return;
            }

            if (!e.Success && !e.Cancelled)
            {
                App.ErrorHandler(new Exception("Error Adding Rule", e.Error));
                return;
            }


            DisplayGroup vm = this.SelectedNavItem as DisplayGroup;
            if (vm == null)
            {
                return;
            }

            Group grp = vm._Object as Group;
            if (grp == null)
            {
                return;
            }

            // A users rule already exists for this group, so the prompt is skipped.
            if (App._CurrentDomainState.ContainsUsersRuleForObject(grp) == true)
            {
                return;
            }

            string message = string.Format("This rule will only create the Distribution Group in MeldaRix.{0}It will NOT create new MeldaRix employees.{0}{0}Would you like to also add a User-generating rule for this Group?", Environment.NewLine);
            if (MessageBox.Show(message, "Add User Rule?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // The new rule is switched on and added to the domain state before the editor popup
            // opens, so it is already stored while being edited.
            IUsersRule rule = RulesProcessingHelpers.CreateUserRuleForObject(grp, App._sfprovider, App.GetDefaultUserOptions());
            rule.IsActive = true;
            App._CurrentDomainState.AddRule(rule);

            var urvm = new UserRuleEditViewModel(rule);
            App.RequestPopupView(this, urvm);
        }

        /// <summary>
        /// Only reports failures; a successful edit needs no further work here.
        /// </summary>
        private void _editRuleCommand_ExecutionCompleted(object sender, CommandCompletedEventArgs e)
        {
            if (e == null)
            {
                App.ErrorHandler(new Exception("Error Editing Rule"));
                return;
            }

            if (!e.Success)
            {
                App.ErrorHandler(new Exception("Error Editing Rule", e.Error));
                return;
            }
        }



        public SearchCommand SearchCommand { get; private set; }

        /// <summary>
        /// Starts a search: clears the navigation items and found groups, cancels any search still
        /// running, and gives SearchCriteria a fresh token. The comparison method is refreshed from
        /// configuration before the busy state is shown.
        /// </summary>
        private void SearchCommand_Entered(object sender,EventArgs e)
        {
            Configuration.LogInformationAsync(string.Format("Searching Groups: Filter = [ {0} ] | Option = [ {1} ]", this._groupFilterText, this.SearchCriteria.ComparisonMethod));

            ClearNavItems();
            this._groups.Clear();

            // Cancel any existing operations.
            if (this.SearchCancellationSource != null)
            {
                // The earlier search gets a cancelled token. When it completes, the early return
                // in SearchCommand_Completed keeps it from touching the new search.
                this.SearchCancellationSource.Cancel();
            }

            // Hook up a cancellation token source.
            this.SearchCancellationSource = new CancellationTokenSource();

            // The comparison method is read from configuration at the start of every search, so a
            // settings change applies to the next search.
            this.SearchCriteria.ComparisonMethod = App._UmtConfig.PerformContainsSearch ? SearchComparisonMethod.Contains : SearchComparisonMethod.Exact;
            this.SearchCriteria.CancellationToken = this.SearchCancellationSource.Token;
            this.IsSearching = true;

            this.BusyText = MeldaRix.Lorroro.Properties.Resources.SearchingGroupsText;
            this.IsBusy = true;
        }

        private void SearchCommand_Completed(object sender, CommandCompletedEventArgs e)
        {
            Configuration.LogInformationAsync("Done searching groups.");

            // A search cancelled because a newer one was entered leaves the newer search untouched.
            if (e.Cancelled && this.SearchCancellationSource != null && !this.SearchCancellationSource.IsCancellationRequested)
            {
                return;
            }

            // Zero groups and not cancelled shows only the no-results item. Zero groups and
            // cancelled adds no groups, just the canceled item below. Three groups and cancelled
            // shows the three groups sorted by name, then the canceled item.
            if ((this._groups.Count == 0) && (e.Cancelled == false))
            {
                DisplayGenericItem noResults = new DisplayGenericItem(MeldaRix.Lorroro.Properties.Resources.NoResultsFoundText);
                this.AddNavItem(noResults);
            }
            else
            {
                // Add any found items, sorted by name.
                var orderedGroups = this._groups.OrderBy(g => g.Name);
                this.AddNavItems(orderedGroups);
            }

            if (e.Cancelled)
            {
                DisplayGenericItem canceled = new DisplayGenericItem(MeldaRix.Lorroro.Properties.Resources.SearchCanceledText);
                this.AddNavItem(canceled);
            }

            this.IsBusy = false;
            this.IsSearching = false;
            // Cleared so a later Cancel or a new search does not cancel a search that has already
            // finished.
            this.SearchCancellationSource = null;

            // Focus goes back to the filter box so the user can type the next search straight
            // away.
            this.ReFocusFilterBox();
        }

        public SearchOptionsViewCommand SearchOptionsCommand { get; private set; }

        /// <summary>
        /// Applies the same configuration-to-comparison rule as SearchCommand_Entered as soon as
        /// the options dialog completes.
        /// </summary>
        void SearchOptionsCommand_Completed(object sender, CommandCompletedEventArgs e)
        {
            if (App._UmtConfig.PerformContainsSearch == true)
            {
                this.SearchCriteria.ComparisonMethod = SearchComparisonMethod.Contains;
            }
            else
            {
                this.SearchCriteria.ComparisonMethod = SearchComparisonMethod.Exact;
            }
            Configuration.LogInformationAsync("Done setting search options.");
        }

        #endregion

        #region "Navigation Commands"

        public CancelCommand CancelSearchCommand { get; private set; }

        /// <summary>
        /// Only requests cancellation; resetting the results and busy state is left to
        /// SearchCommand_Completed.
        /// </summary>
        private void CancelSearchCommand_Completed(object sender, CommandCompletedEventArgs e)
        {
            if (this.SearchCancellationSource != null)
            {
                this.SearchCancellationSource.Cancel();
            }
        }
     
        
        #endregion

        #region Content Commands

        /// <summary>
        /// Token source of the newest member load. Each selection change cancels it and replaces
        /// it.
        /// </summary>
        private CancellationTokenSource _contentLoadCancellation;
        /// <summary>
        /// Receives member items for the current load; set to null when that load is cancelled.
        /// </summary>
        private Progress<IDisplayItem> _contentLoadProgress;

        /// <summary>
        /// Shared by SearchCommand_Entered, SearchCommand_Completed and the Cancel handler; null
        /// when no search is running.
        /// </summary>
        public CancellationTokenSource SearchCancellationSource { get; set; }

        /// <summary>
        /// Runs when the navigation selection changes. It cancels any member load in progress,
        /// clears the content, and either reuses the group's loaded members or loads them. The
        /// local loadCancellation records this call's source. After the await, only the call whose
        /// source is still current resets the busy state or unloads content. Example: select G1
        /// (source S1), then G2 (source S2) before G1 finishes; G1's finally sees S2, not S1, and
        /// leaves the busy state to G2.
        /// </summary>
        protected override async void LoadSelectedNavItem()
        {
            bool userProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (userProfiler)
            {
                App.ADProfiler.BeginTransaction("GroupsViewModel.LoadSelectedNavItem");
            }

            this.BusyText = MeldaRix.Lorroro.Properties.Resources.LoadingGroupMembersText;
            this.IsBusy = true;

            if (this._contentLoadCancellation != null)
            {
                this._contentLoadCancellation.Cancel();
            }
            this.UnLoadContent();

            CancellationTokenSource loadCancellation = null;
            try
            {
                // Add Rule depends on the selection, so its CanExecute is evaluated again before
                // and after loading.
                this._addrule.RaiseCanExecuteChanged();

                this._contentLoadCancellation = new CancellationTokenSource();
                loadCancellation = this._contentLoadCancellation;
                this._contentLoadProgress = new Progress<IDisplayItem>(item =>
                {
                    // Only user members are shown; items of any other kind are dropped.
                    if (item is DisplayUser)
                        this.AddContentItem(item);
                });

                if (this.SelectedNavItem is DisplayGroup grp)
                {
                    if (userProfiler)
                    {
                        grp._Object.Profiler = App.ADProfiler;
                    }
                    // A group that has already loaded shows its stored DisplayUsers without
                    // querying the directory again.
                    if (grp.IsLoaded == true)
                    {
                        this.UpdateContentItems();
                    }
                    else
                    {
                        await grp.LoadAsync(this._contentLoadCancellation.Token, this._contentLoadProgress);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Content is unloaded only if no newer selection has replaced this load; otherwise
                // the newer load's content would be wiped.
                if (this._contentLoadCancellation == loadCancellation)
                {
                    this._contentLoadProgress = null;
                    this.UnLoadContent();
                }
            }
            catch (Exception e)
            {
                if (userProfiler)
                {
                    App.ADProfiler.AddEvent(e);
                }
                // Failures other than cancellation are reported; the finally block still clears
                // the busy state if this load is the current one.
                App.ErrorHandler(e);
            }
            finally
            {
                this._addrule.RaiseCanExecuteChanged();
                if (this._contentLoadCancellation == loadCancellation)
                {
                    this.IsBusy = false;
                    this.BusyText = null;
                }

                if (userProfiler)
                {
                    App.ADProfiler.EndTransaction("GroupsViewModel.LoadSelectedNavItem");
                }
            }
        }

        /// <summary>
        /// Adds the stored members of the selected group; nothing is added when the selection is
        /// not a DisplayGroup.
        /// </summary>
        private void UpdateContentItems()
        {
            if (this.SelectedNavItem is DisplayGroup grp)
            {
                this.AddContentItems(grp.DisplayUsers);
            }
        }

        #endregion

        #region View Properties
        /// <summary>
        /// The global, navigation and content panes are shown, and the secondary content pane is
        /// hidden.
        /// </summary>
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

        public override string NavHeaderText
        {
            get
            {
                return "AD Groups";
            }
        }

        public override string ContentHeaderText
        {
            get
            {
                return "Members";
            }
        }
        public override string ContentItemCountLabelText
        {
            get
            {
                return "Members";
            }
        }
        /// <summary>
        /// Empty because the secondary content pane is never shown for groups.
        /// </summary>
        public override string SecondaryContentItemCountLabelText
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

    }
    /// <summary>
    /// A navigation entry that carries only display text, used for the no-results and
    /// search-canceled messages.
    /// </summary>
    public sealed class DisplayGenericItem : DisplayItem
    {
        public DisplayGenericItem(string displayText)
        {
            this.DisplayText = displayText;
        }
    }
}
