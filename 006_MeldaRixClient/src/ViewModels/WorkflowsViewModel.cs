/*
 * Loads a paged list of workflows for a dashboard view and sort order, 25 per page, into an
 * observable collection for binding. LoadAsync resets the paging state and replaces the
 * cancellation source, then fetches page 1 through GetNextPage. Later pages come from further
 * calls to GetNextPage. The paging fields are shared by concurrent calls and guarded by
 * loadLockObject. Each fetch captures the token that is current when it starts, so a fetch
 * overtaken by Reset, Refresh or a new LoadAsync discards its results. SortAsync and the commands
 * clear IsLoaded first, because LoadAsync returns at once while it is set.
 */
namespace MeldaRix.Client.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Extensions;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Commands;
    using MeldaRix.Client.Core.Actions;
    using MeldaRix.Client.Services;
    using MeldaRix.Client.ViewModels.Models;

    /// <summary>
    /// Closes the generic view model over an ObservableRangeCollection.
    /// </summary>
    public class WorkflowsViewModel : WorkflowsViewModel<ObservableRangeCollection<WorkflowViewModel>>
    {
        public WorkflowsViewModel(IAppService appService) : base(appService)
        {
        }
    }

    public class WorkflowsViewModel<T> : SFViewModelBase 
        where T : ObservableCollection<WorkflowViewModel>, new()
    {
        private int totalCount = 0;

        protected int TotalCount
        {
            get
            {
                return totalCount;
            }

            private set
            {
                if (totalCount != value)
                {
                    totalCount = value;
                    OnPropertyChanged("TotalCount");
                }
            }
        }

        public T Workflows { get; } = new T();

        public ObservableCollection<WorkflowViewModel> SelectedWorkflows { get; } = new ObservableCollection<WorkflowViewModel>();

        private string _currentSort = "LastStatusUpdate desc";
        private string _sortField = "LastStatusUpdate";
        /// <summary>
        /// This is the page a fetch is in progress for, or 0 when none is pending. A second request
        /// for the same page is refused while it is set.
        /// </summary>
        private int currentLoadingPage;
        /// <summary>
        /// These are the page numbers whose items have been added. The next page to load is the
        /// highest of them plus one.
        /// </summary>
        private readonly List<int> loadedPages = new List<int>();
        /// <summary>
        /// Stays unbounded until the first response reports a total.
        /// </summary>
        private int maxPage = int.MaxValue;
        private readonly object loadLockObject = new object();
        /// <summary>
        /// Replaced on every reset, so that fetches still in flight see their captured token as
        /// cancelled.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private DashboardView currentView;

        public WorkflowsViewModel(IAppService appService)
            : base(appService)
        {
            // The commands are assigned after this handler is attached, so the null checks cover
            // any change raised during construction.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "IsBusy":
                    case "AppService":
                        LoadInitiatedCommand?.RaiseCanExecuteChanged();
                        LoadSharedCommand?.RaiseCanExecuteChanged();
                        RefreshCommand?.RaiseCanExecuteChanged();
                        break;
                }
            };

            Workflows.CollectionChanged += Workflows_CollectionChanged;

            LoadInitiatedCommand = new AsyncRelayCommand(ExecuteLoadInitiatedCommand, CanExecuteLoadInitiatedCommand);
            LoadSharedCommand = new AsyncRelayCommand(ExecuteLoadSharedCommand, CanExecuteLoadSharedCommand);
            RefreshCommand = new AsyncRelayCommand(ExecuteRefreshCommand, CanExecuteRefreshCommand);
        }

        /// <summary>
        /// Releases the keyed locator instance of each workflow reported as removed. It pairs with
        /// GetInstance in GetNextPage.
        /// </summary>
        private void Workflows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var workflow in e.OldItems.OfType<WorkflowViewModel>())
                {
                    ServiceLocator.Current.Unregister<WorkflowViewModel>(workflow.Workflow.Id);
                }
            }
        }
        public string CurrentSort
        {
            get
            {
                return this._currentSort;
            }
            set
            {
                if (this._currentSort != value)
                {
                    this._currentSort = value;
                    OnPropertyChanged("CurrentSort");
                }
            }
        }

        public string SortField
        {
            get
            {
                return _sortField;
            }
            private set
            {
                Set(ref _sortField, value, "SortField");
                // The sort string is rebuilt from both parts, for example "Name" with descending
                // gives "Name desc".
                CurrentSort = value + " " + (this.SortAscending ? "asc" : "desc");
            }
        }

        private bool sortAscending = false;
        public bool SortAscending
        {
            get
            {
                return sortAscending;
            }
            private set
            {
                Set(ref sortAscending, value, "SortAscending");
                CurrentSort = SortField + " " + (value ? "asc" : "desc");
            }
        }

        public override void Reset()
        {
            base.Reset();
            Workflows.Clear();
            SelectedWorkflows.Clear();
            this.maxPage = int.MaxValue;
            this.currentLoadingPage = 0;
            this.loadedPages.Clear();
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = new CancellationTokenSource();
        }

        public async Task LoadAsync()
        {
            if (this.IsLoaded || !this.AppService.ConnectionService.IsConnected())
            {
                return;
            }

            this.IsBusy = true;

            // Resets all paging state and cancels any fetch in flight before page 1 is requested,
            // so stale pages cannot be merged in.
            lock (this.loadLockObject)
            {
                this.maxPage = int.MaxValue;
                this.currentLoadingPage = 0;
                this.Workflows.Clear();
                this.SelectedWorkflows.Clear();
                this.loadedPages.Clear();
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
            }

            await this.GetNextPage();

            this.IsLoaded = true;
            this.IsBusy = false;
        }

        /// <summary>
        /// Returns a count of 0 when the page is already being fetched, lies past the last page,
        /// was cancelled, or failed.
        /// </summary>
        public virtual async Task<LoadResultCount> GetNextPage()
        {
            var cancelToken = tokenSource.Token;

            int pageToLoad;
            lock (this.loadLockObject)
            {
                // With pages 1 and 2 loaded, the next page is 3. With none loaded, it is 1.
                pageToLoad = this.loadedPages.Count == 0 ? 1 : this.loadedPages.Max() + 1;
                if (this.currentLoadingPage == pageToLoad)
                {
                    return new LoadResultCount(0, this.TotalCount);
                }

                this.currentLoadingPage = pageToLoad;
            }

            if (pageToLoad > this.maxPage)
            {
                return new LoadResultCount(0, this.TotalCount);
            }

            this.AppService.LoggingService.Info(string.Format("Workflows - Loading page {0}", this.currentLoadingPage));
            if (cancelToken.IsCancellationRequested)
            {
                return new LoadResultCount(0, this.TotalCount);
            }

            // The offset is the number of items to skip, for example page 3 gives (3 - 1) * 25 =
            // 50.
            var result = await this.ActionService.WorkflowActions.GetWorkflows(this.currentView, (pageToLoad - 1) * 25, this.CurrentSort);

            SFViewModelBase.HandleActionResult(result.Exception, ApprovalsBreadcrumb.Load, suppressException: true);
            // On failure, the pending marker is cleared so the same page can be retried. This
            // happens only if no reset has happened and no newer fetch has taken over.
            if (result.Result == null)
            {
                lock (this.loadLockObject)
                {
                    if (!cancelToken.IsCancellationRequested && this.currentLoadingPage == pageToLoad)
                    {
                        this.currentLoadingPage = 0;
                    }
                }

                return new LoadResultCount(0, this.TotalCount);
            }

            if (cancelToken.IsCancellationRequested)
            {
                return new LoadResultCount(0, this.TotalCount);
            }

            // Cancellation is checked again under the lock, because a reset may have run between
            // the earlier check and this point.
            lock (this.loadLockObject)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return new LoadResultCount(0, this.TotalCount);
                }

                this.TotalCount = result.Result.count;
                // For a total of 51, this gives ceiling(51 / 25) = 3 pages.
                this.maxPage = (int)Math.Ceiling(result.Result.count / 25d);

                foreach (var workflow in result.Result.Feed)
                {
                    // Workflows already in the list are skipped, so overlapping pages do not add
                    // duplicates.
                    if (this.Workflows.Any(i => i.Workflow.Id == workflow.Id))
                    {
                        continue;
                    }

                    var workflowViewModel = ServiceLocator.Current.GetInstance<WorkflowViewModel>(workflow.Id);
                    workflowViewModel.Load(workflow);
                    this.Workflows.Add(workflowViewModel);
                }

                // Recording the page moves the next request on to the following page.
                this.loadedPages.Add(pageToLoad);

                return new LoadResultCount(result.Result.Feed.Count(), this.TotalCount);
            }
        }

        /// <summary>
        /// Picking the same field toggles the direction, and picking a new field starts descending.
        /// With resort set, the current sort is kept and the list is simply reloaded.
        /// </summary>
        public async Task SortAsync(string field, bool resort = false)
        {
            if (!resort)
            {
                if (field == SortField)
                {
                    SortAscending = !SortAscending;
                }
                else
                {
                    // SortAscending is set before SortField, and each setter rebuilds CurrentSort,
                    // so the final string reflects both values.
                    SortAscending = false;
                }

                SortField = field;
            }

            this.IsLoaded = false;

            await LoadAsync();
        }

        public AsyncRelayCommand LoadInitiatedCommand { get; }

        protected virtual async Task ExecuteLoadInitiatedCommand()
        {
            this.IsLoaded = false;

            // The view chosen here is used by every later page fetch until another view is chosen.
            this.currentView = DashboardView.Initiated;
            await LoadAsync();
        }

        protected virtual bool CanExecuteLoadInitiatedCommand() { return !IsBusy && AppService.ConnectionService.IsConnected(); }

        public AsyncRelayCommand LoadSharedCommand { get; }

        protected virtual async Task ExecuteLoadSharedCommand()
        {
            IsLoaded = false;

            this.currentView = DashboardView.Shared;
            await LoadAsync();
        }

        protected virtual bool CanExecuteLoadSharedCommand() { return !IsBusy && AppService.ConnectionService.IsConnected(); }

        public AsyncRelayCommand RefreshCommand { get; }

        protected virtual async Task ExecuteRefreshCommand()
        {
            // Cancelling here discards any in-flight fetch before LoadAsync reloads with the
            // current view and sort.
            IsLoaded = false;
            tokenSource.Cancel();
            tokenSource.Dispose();

            tokenSource = new CancellationTokenSource();

            await LoadAsync();
        }

        protected virtual bool CanExecuteRefreshCommand() { return !IsBusy && AppService.ConnectionService.IsConnected(); }
    }
}
