/*
 * Runs item searches and shows the hits as a bindable list of SearchResultViewModel. SearchCommand
 * records the query and fetches results. It syncs Results with the converted hits under a lock,
 * then for each entry sets its url alias and awaits its LoadAsync in turn. Finally it sends
 * SearchCompleteMessage and clears IsBusy. NavigateCommand leaves a breadcrumb and passes the
 * chosen SearchResult to the navigation service. Reset clears both the query and the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Extensions;
using MeldaRix.Client.ViewModels.Models;
using MeldaRix.Client.ViewModels.Services;

namespace MeldaRix.Client.ViewModels
{
  public class SearchResultsViewModel : SFViewModelBase
  {

    #region Constructors

    public SearchResultsViewModel(IAppService appService)
      : base(appService)
    {
      SearchCommand = new RelayCommand<string>(ExecuteSearchCommand);
      NavigateCommand = new RelayCommand<SearchResult>(ExecuteNavigateCommand);
    }

    #endregion Constructors

    public override void Reset()
    {
      base.Reset();
      Query = null;
      // Results is cleared in place because the collection instance itself is never replaced.
      Results.Clear();
    }

    #region NavigateCommand

    private RelayCommand<SearchResult> _navigateCommand;

    public RelayCommand<SearchResult> NavigateCommand
    {
      get
      {
        return _navigateCommand;
      }
      private set
      {
        if (_navigateCommand == value)
          return;
        _navigateCommand = value;
        OnPropertyChanged("NavigateCommand");
      }
    }

    [Interceptor]
    protected virtual void ExecuteNavigateCommand(SearchResult searchResult)
    {
      // The breadcrumb is recorded before Navigate runs, so it is left even if navigation throws.
      AppService.ReportingService.LeaveBreadcrumb(SearchBreadcrumb.NavigateToResult.Breadcrumb);
      ServiceLocator.Current.GetInstance<INavigationService>().Navigate(searchResult);
    }

    #endregion NavigateCommand

    #region SearchCommand

    private RelayCommand<string> _searchCommand;

    public RelayCommand<string> SearchCommand
    {
      get
      {
        return _searchCommand;
      }
      private set
      {
        if (_searchCommand == value)
          return;
        _searchCommand = value;
        OnPropertyChanged("SearchCommand");
      }
    }

    [Interceptor]
    protected virtual async void ExecuteSearchCommand(string query)
    {
      AppService.ReportingService.LeaveBreadcrumb(SearchBreadcrumb.Query.Breadcrumb);
      // IsBusy stays true for the whole search, including every per-result load, and is cleared
      // only after the completion message is sent.
      IsBusy = true;
      await SFViewModelBase.SafeActionExecute(async () =>
      {
        // Query is updated before the request, so it shows the latest query even when the search
        // returns nothing.
        Query = query;

        var searchResults = await MeldaRixClient.Items.Search(query, 50).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

        // A null response leaves Results as it was after the previous search.
        if (searchResults != null)
        {
          // Synchronize UI collections with the collected results
          Results.Lock(() => Results.SyncWith(searchResults.Results.Select(x => x.ToViewModel())));

          // The loop awaits between items, so it walks a snapshot instead of the live collection.
          // Each result gets its url and finishes loading before the next one starts.
          foreach (var result in Results.Snapshot())
          {
            result.Item.url = MeldaRixClient.Items.GetAlias(result.Item.Id);
            await result.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
          }
        }
      }, SearchBreadcrumb.Query).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
      MessengerInstance.Send(new SearchCompleteMessage());
      IsBusy = false;
    }

    #endregion SearchCommand

    #region Query

    private string _query;

    public string Query
    {
      get
      {
        return _query;
      }
      set
      {
        if (_query == value)
          return;
        _query = value;
        OnPropertyChanged("Query");
      }
    }

    #endregion Query

    #region Result

    /// <summary>
    /// The collection is getter-only and created once, and Reset and SyncWith mutate it in place,
    /// so bindings to this instance stay valid.
    /// </summary>
    public ObservableRangeCollection<SearchResultViewModel> Results { get; } = new ObservableRangeCollection<SearchResultViewModel>();

    #endregion Result

  }

}
