/*
 * Wraps a single search hit for display: it holds the raw SearchResult and its Item, tracks local
 * and selected state, and exposes a command that loads the entry. Each property setter returns
 * early when the new value equals the current one, and otherwise stores it and raises change
 * notification. LoadCommand forwards to LoadAsync. The default LoadAsync only marks the instance
 * loaded; overrides can do more. The results list awaits LoadAsync for each entry after a search.
 */
using System;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
  public class SearchResultViewModel : SFViewModelBase
  {

    #region Constructors

    public SearchResultViewModel(IAppService appService)
      : base(appService)
    {
      // The command is built once here, and its private setter stops outside code from replacing
      // it.
      LoadCommand = new RelayCommand(ExecuteLoadCommand);
    }

    #endregion Constructors

    public override void Reset()
    {
      // The base state is reset first; then IsLocal and IsVisible are cleared so that a reused
      // instance starts out hidden and not local.
      base.Reset();
      IsLocal = false;
      IsVisible = false;
    }

    #region LoadCommand

    private RelayCommand _loadCommand;

    public RelayCommand LoadCommand
    {
      get
      {
        return _loadCommand;
      }
      private set
      {
        if (_loadCommand == value)
          return;
        _loadCommand = value;
        OnPropertyChanged("LoadCommand");
      }
    }

    /// <summary>
    /// Because this handler is async void, invoking the command returns at the first await, and the
    /// caller cannot observe when LoadAsync completes or whether it fails.
    /// </summary>
    [Interceptor]
    private async void ExecuteLoadCommand()
    {
      await LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
    }

    #endregion LoadCommand

    /// <summary>
    /// IsLoaded is set synchronously and an already completed task is returned, so awaiting the
    /// base version never yields.
    /// </summary>
    public virtual Task LoadAsync()
    {
      IsLoaded = true;
      return Task.FromResult(0);
    }

    #region IsLocal

    private bool _isLocal;

    public bool IsLocal
    {
      get
      {
        return _isLocal;
      }
      protected set
      {
        if (_isLocal == value)
          return;
        _isLocal = value;
        OnPropertyChanged("IsLocal");
      }
    }

    #endregion IsLocal

    #region IsSelected

    private bool _isSelected;

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        if (_isSelected == value)
          return;
        _isSelected = value;
        OnPropertyChanged("IsSelected");
      }
    }

    #endregion IsSelected

    #region Item

    private Item _item;

    public Item Item
    {
      get
      {
        return _item;
      }
      set
      {
        // Assigning the value already held raises no notification, so bindings are not refreshed
        // needlessly.
        if (_item == value)
          return;
        _item = value;
        OnPropertyChanged("Item");
      }
    }

    #endregion Item

    #region Result

    private SearchResult _result;

    public SearchResult Result
    {
      get
      {
        return _result;
      }
      set
      {
        if (_result == value)
          return;
        _result = value;
        OnPropertyChanged("Result");
      }
    }

    #endregion Result

  }

}
