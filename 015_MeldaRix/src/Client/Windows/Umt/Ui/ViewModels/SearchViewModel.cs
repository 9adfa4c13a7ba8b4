/*
 * Searches the current domain for groups and organizational units matching the filter text, lists
 * the matches as navigation items, and loads the users of the selected item into the content area.
 * A search runs the group and OU lookups concurrently. Progress callbacks collect the results in
 * the groups and orgUnits lists, which are then sorted into the navigation list.
 * SearchCancellationSource belongs to the active search, and contentLoadCancellation belongs to
 * the latest member load. IsSearching decides which commands can run and which action buttons are
 * shown. Add Rule opens a modal flow for the selected object.
 */
#region using statements

using NullGuard;

using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui.AddRule;
using MeldaRix.Client.Windows.Umt.Ui.Converters;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;
using MeldaRix.Client.Windows.Umt.Ui.Views;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Messages;
using MeldaRix.Lorroro.Properties;
using MeldaRix.Lorroro.Resources;
using MeldaRix.Lorroro.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace MeldaRix.Client.Windows.Umt.Ui.ViewModels
{
    public sealed class SearchViewModel : UmtViewModelBase
    {
        [NotNull]
        private readonly IUmtLoggingProvider logger;

        private CancellationTokenSource domainLoadCancellation;
        /// <summary>
        /// Replaced on every Load call; the previous instance is cleared from the view and disposed
        /// before the new one is built.
        /// </summary>
        private DisplayDomain domainvm;
        /// <summary>
        /// Filled by the group search progress callback and cleared before each search and each
        /// Load.
        /// </summary>
        private readonly List<DisplayGroup> groups;
        private readonly List<DisplayOU> orgUnits;
        private string filterWaterMarkText;
        private bool isSearching;
        /// <summary>
        /// Reassigned for every member load; the callback keeps only DisplayUser items.
        /// </summary>
        private Progress<IDisplayItem> contentLoadProgress;
        /// <summary>
        /// Token source of the most recent member load. A load compares its own source with this
        /// field to find out whether a newer selection has replaced it.
        /// </summary>
        private CancellationTokenSource contentLoadCancellation;

        /// <summary>
        /// When no logger is passed, one is fetched from the service locator. Any failure while
        /// building the views or commands is rethrown wrapped in a single exception.
        /// </summary>
        public SearchViewModel(IUmtLoggingProvider logger = null)
        {
            groups = new List<DisplayGroup>();
            orgUnits = new List<DisplayOU>();
            this.logger = logger ?? ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

            try
            {
                NavView = new SearchNavView { DataContext = this };

                //Nav Actions
                SearchOptionsCommand = new RelayCommand(ExecuteSearchOptionsCommand, CanExecuteSearchOptionsCommand);
                SearchCommand = new AsyncRelayCommand(ExecuteSearchCommand, CanExecuteSearchCommand);
                CancelSearchCommand = new RelayCommand(ExecuteCancelSearchCommand, CanExecuteCancelSearchCommand);

                AddRuleCommand = new AsyncRelayCommand(ExecuteAddRuleCommand, CanExecuteAddRuleCommand);

                // Both buttons bind their visibility to the property named "IsSearching". Add Rule
                // uses the inverse converter, so it shows only while idle, and Cancel shows only
                // during a search. Renaming that property would break both bindings.
                navActions = new List<ActionItem>
                {
                    new ActionItem
                        {
                            ControlType = ActionControlType.TextButton,
                            DisplayText = @"Add Rule",
                            ToolTipText = @"Add a Group-Syncing Rule for the selected AD Group.",
                            Command = AddRuleCommand,
                            IsDefault = true,
                            VisibilityBindingPropertyName = "IsSearching",
                            VisisbilityBindingConverter = new BoolToVisibilityInverseConvertor()
                        },
                        new ActionItem
                        {
                            ControlType = ActionControlType.TextButton,
                            DisplayText = @"Cancel",
                            ToolTipText = @"Cancel the search operation",
                            Command = CancelSearchCommand,
                            CommandParameter = true,
                            IsCancel = true,
                            VisibilityBindingPropertyName = "IsSearching",
                            VisisbilityBindingConverter = new BoolToVisibilityConvertor()
                        }
                };

                contentActions = new List<ActionItem>();

                ContentView = new SearchView { DataContext = this };
            }
            catch (Exception ex)
            {
                throw new Exception(@"Error Initializing Groups Workflow ViewModel", ex);
            }
        }

        public override string Name => AppResources.Title_Search;

        public override Screen AnalyticsScreen => Screen.Search;

        /// <summary>
        /// Resets the view model for the current domain: it clears the result lists, disposes any
        /// previous display domain and builds a new one.
        /// </summary>
        public void Load()
        {
            FilterWaterMarkText = Resources.SearchWatermarkText;
            BusyText = Resources.LoadingGroupsText;

            if (domainLoadCancellation == null)
                domainLoadCancellation = new CancellationTokenSource();
            try
            {
                groups.Clear();
                orgUnits.Clear();

                if (domainvm != null)
                {
                    ClearVM();
                    domainvm.Dispose();
                }

                domainvm = new DisplayDomain(App.CurrentDomainState.Domain);
                if (domainvm == null)
                    throw new Exception(@"Error Loading Domain VM");

                IsBusy = true;
            }
            catch (OperationCanceledException)
            {
                ClearVM();
            }
            catch (Exception ex)
            {
                App.ErrorHandler(ex);
                ClearVM();
            }
            finally
            {
                // Runs on success and on every caught failure. It overwrites the resource
                // watermark set at the top of the method, so the literal text is what remains
                // after Load.
                IsBusy = false;
                FilterWaterMarkText = @"Enter search criteria...";
                BusyText = null;
            }
        }

        #region Navigation Commands

        public AsyncRelayCommand AddRuleCommand { get; }

        public string FilterWaterMarkText
        {
            get => filterWaterMarkText;
            set
            {
                filterWaterMarkText = value;
                OnPropertyChanged("FilterWaterMarkText");
            }
        }

        public string SearchFilterText { get; set; }

        private void ReFocusFilterBox()
        {
            (NavView as SearchNavView)?.filterBox?.Focus();
        }

        /// <summary>
        /// Add Rule availability is re-queried whenever the lock state changes.
        /// </summary>
        protected override void OnIsLockedChanged()
        {
            base.OnIsLockedChanged();

            AddRuleCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// CancelSearch, Search and SearchOptions all test this flag in their CanExecute methods,
        /// so each one is told to re-query whenever the flag changes.
        /// </summary>
        public bool IsSearching
        {
            get => isSearching;
            set
            {
                isSearching = value;
                OnPropertyChanged("IsSearching");

                CancelSearchCommand.RaiseCanExecuteChanged();
                SearchCommand.RaiseCanExecuteChanged();
                SearchOptionsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Null when the selected item is not an AD object display item or its object does not
        /// implement ICanHaveUsers. In either case Add Rule is disabled.
        /// </summary>
        [return: AllowNull]
        public ICanHaveUsers SelectedAdObject => (SelectedNavItem as IADObjectDisplayItem)?.Object as ICanHaveUsers;

        public AsyncRelayCommand SearchCommand { get; }

        private bool CanExecuteSearchCommand()
        {
            return !IsBusy && !IsSearching;
        }

        /// <summary>
        /// Clears earlier results, runs both searches, then fills the navigation list with the
        /// sorted matches or with a single status item. Busy and searching state is reset once the
        /// searches end.
        /// </summary>
        private async Task ExecuteSearchCommand()
        {
            ClearNavItems();

            groups.Clear();
            orgUnits.Clear();

            // Any search still running is cancelled before its token source is replaced, so two
            // searches never fill the lists at the same time.
            SearchCancellationSource?.Cancel();
            SearchCancellationSource = new CancellationTokenSource();

            IsSearching = true;
            BusyText = Resources.SearchingGroupsText;
            IsBusy = true;

            try
            {
                // Progress posts each callback to the synchronization context captured here, so
                // the list is appended to on that context and not on the search's thread.
                var groupProgress = new Progress<Group>(group => groups.Add(new DisplayGroup(group)));
                var searchGroupAsync = App.CurrentDomainState.Domain.SearchGroupsAsync(SearchCancellationSource.Token, groupProgress, SearchFilterText, ComparisonMethod);

                var ouProgress = new Progress<OrganizationalUnit>(ou => orgUnits.Add(new DisplayOU(ou)));
                var orgUnitsTask = App.CurrentDomainState.Domain.SearchOrganizationalUnitsAsync(SearchCancellationSource.Token, ouProgress, SearchFilterText, ComparisonMethod);

                // Both searches run concurrently. Cancelling the shared token makes the await
                // throw OperationCanceledException, which the first catch turns into a
                // cancelled-status item.
                await Task.WhenAll(searchGroupAsync, orgUnitsTask);

                // For example, zero groups and zero OUs give a single "no results" item and
                // nothing else.
                if (!groups.Any() && !orgUnits.Any())
                {
                    var noResultsItem = new DisplayGenericItem(Resources.NoResultsFoundText);
                    AddNavItem(noResultsItem);
                }
                else
                {
                    // Groups come first, then OUs, each sorted by name. Groups B and A plus OU C
                    // appear as A, B, C.
                    AddNavItems(groups.OrderBy(g => g.Name));
                    AddNavItems(orgUnits.OrderBy(ou => ou.Name));
                }

                // Reported only when the searches finish without an exception.
                if (ComparisonMethod == SearchComparisonMethod.Contains)
                    Umt.Core.Analytics.Analytics.ReportAnalyticsEvent(EventCategory.Search, EventAction.Search_ContainsOption, null, null);
                else
                    Umt.Core.Analytics.Analytics.ReportAnalyticsEvent(EventCategory.Search, EventAction.Search_StartsWithOption, null, null);
            }
            catch (OperationCanceledException)
            {
                var canceledItem = new DisplayGenericItem(Resources.SearchCanceledText);
                AddNavItem(canceledItem);
            }
            catch (Exception ex)
            {
                App.ErrorHandler(ex, "Error Searching Active Directory");
            }

            // Reached after success and after both catch paths, which re-enables Search and Search
            // Options and hides Cancel.
            IsBusy = false;
            IsSearching = false;

            // Clearing the source makes a later Cancel call do nothing once the search has ended.
            SearchCancellationSource = null;

            ReFocusFilterBox();
        }

        public RelayCommand SearchOptionsCommand { get; }

        private bool CanExecuteSearchOptionsCommand()
        {
            return !IsBusy && !IsSearching;
        }

        private void ExecuteSearchOptionsCommand()
        {
            App.RequestPopupView(this, new SearchOptionsViewModel(App.UmtConfig));
        }

        public RelayCommand CancelSearchCommand { get; }

        /// <summary>
        /// Cancel is enabled only while a search is running, which matches when its button is
        /// shown.
        /// </summary>
        private bool CanExecuteCancelSearchCommand()
        {
            return IsSearching;
        }

        private void ExecuteCancelSearchCommand()
        {
            SearchCancellationSource?.Cancel();
        }

        private bool CanExecuteAddRuleCommand()
        {
            return SelectedAdObject != null;
        }

        private async Task ExecuteAddRuleCommand()
        {
            // Errors while building or loading the modal are only logged, and the busy flag is
            // cleared either way.
            IsBusy = true;

            try
            {
                var vm = new AddRuleViewModel(ServiceLocator.Current.GetInstance<IAppService>(), SelectedAdObject, new AddRuleFlowController());

                var addView = new AddRuleFlowModal();
                await addView.LoadAsync(vm);
                Messenger.Current.Send(new DisplayModalMessage(addView));
            }
            catch (Exception ex)
            {
                logger.Report(ex);
            }

            IsBusy = false;
        }

        #endregion

        /// <summary>
        /// Read from configuration on every access, so a change made in the search options applies
        /// to the next search. With PerformContainsSearch set to true, the search uses Contains.
        /// </summary>
        public SearchComparisonMethod ComparisonMethod => App.UmtConfig.PerformContainsSearch
                                                              ? SearchComparisonMethod.Contains
                                                              : SearchComparisonMethod.StartsWith;

        /// <summary>
        /// Called when the selection changes. It cancels any member load still running, clears the
        /// content, and then loads members for a group or OU. Cached members are reused when the
        /// item is already loaded.
        /// </summary>
        protected override async void LoadSelectedNavItem()
        {
            var useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
                App.ADProfiler.BeginTransaction("SearchViewModel.LoadSelectedNavItem");
            
            BusyText = Resources.LoadingGroupMembersText;
            IsBusy = true;

            // The previous load is cancelled and the content cleared before this load starts, so
            // members of two selections never mix.
            contentLoadCancellation?.Cancel();
            UnLoadContent();
            // This local source identifies this particular call. The catch and finally blocks
            // compare it with the field to see whether a newer selection has replaced this load.
            var loadCancellation = new CancellationTokenSource();

            try
            {
                AddRuleCommand.RaiseCanExecuteChanged();
                contentLoadCancellation = loadCancellation;

                contentLoadProgress = new Progress<IDisplayItem>(item =>
                {
                    if (item is DisplayUser)
                        AddContentItem(item);
                });

                if (SelectedNavItem is DisplayGroup)
                {
                    var display = (DisplayGroup)SelectedNavItem;
                    if (useProfiler)
                        display.Object.Profiler = App.ADProfiler;
                    // An item that is already loaded adds its cached users at once, without
                    // querying the domain again.
                    if (display.IsLoaded)
                        UpdateContentItems();
                    else
                        await display.LoadAsync(contentLoadCancellation.Token, contentLoadProgress);
                }
                else if (SelectedNavItem is DisplayOU)
                {
                    var display = (DisplayOU)SelectedNavItem;
                    if (display.IsLoaded)
                        UpdateContentItems();
                    else
                        await display.LoadAsync(contentLoadCancellation.Token, contentLoadProgress);
                }
            }
            catch (OperationCanceledException)
            {
                // For example, select group A and then quickly group B. A's load is cancelled, but
                // the field now holds B's source, so A skips this cleanup and leaves B's content
                // in place.
                if (loadCancellation == contentLoadCancellation)
                {
                    contentLoadProgress = null;

                    UnLoadContent();
                }
            }
            catch (Exception ex)
            {
                if (useProfiler)
                    App.ADProfiler.AddEvent(ex);

                App.ErrorHandler(ex);
            }
            finally
            {
                AddRuleCommand.RaiseCanExecuteChanged();

                // Only the latest load clears the busy state, so a stale load finishing does not
                // hide the indicator of a newer one.
                if (loadCancellation == contentLoadCancellation)
                {
                    IsBusy = false;
                    BusyText = null;
                }

                if (useProfiler)
                    App.ADProfiler.EndTransaction("SearchViewModel.LoadSelectedNavItem");
            }
        }

        /// <summary>
        /// Adds nothing when the selected item does not expose display users.
        /// </summary>
        private void UpdateContentItems()
        {
            var display = SelectedNavItem as IDisplayUsers<DisplayUser>;
            if (display != null)
                AddContentItems(display.DisplayUsers);
        }

        /// <summary>
        /// Global, navigation and content panes are shown; the secondary content pane is hidden.
        /// </summary>
        public override bool IsGlobalVisible => true;

        public override bool IsNavigationVisible => true;

        public override bool IsContentVisible => true;

        public override bool IsSecondaryContentVisible => false;

        public override object NavHeaderContent => AppResources.Header_SearchActiveDirectory;

        public override string ContentHeaderText => AppResources.Header_Members;

        public override string ContentItemCountLabelText => AppResources.Label_Members;

        public override string SecondaryContentItemCountLabelText => string.Empty;

        /// <summary>
        /// Set for each search and cleared when it ends, so it is non-null only while a search is
        /// running.
        /// </summary>
        public CancellationTokenSource SearchCancellationSource { get; set; }
    }
}
