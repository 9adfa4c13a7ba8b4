/*
 * Lets a user browse to a destination folder for a move, copy, upload or file-request action, then
 * passes the chosen folder to a callback supplied by the caller. An Initialize method runs first.
 * It records the mode and callback, loads the source items' parent folder for copy or move, and
 * opens the start location. LoadAsync then moves into other folders, and UpdateSubFolders rebuilds
 * the visible child folders through a mode filter and a file-box filter. Changes to the mode, the
 * selection or the source parent re-check whether the confirm command may run, and the credential
 * members pass through to the current folder view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AutoNotifier;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
  public class SelectFolderViewModel : SFViewModelBase, ICredentialVerifier
  {
    private RelayCommand _folderSelectedCommand;

    public SelectFolderViewModel(IAppService appService)
      : base(appService)
    {
      // The handler is attached before the command exists, so the null check keeps a property
      // change raised before the command is assigned from throwing.
      PropertyChanged += (sender, args) =>
        {
          switch (args.PropertyName)
          {
            case "Mode":
            case "SelectedItemsParent":
            case "SelectedFolder":
            case "SelectedItems":
              if (FolderSelectedCommand != null)
                FolderSelectedCommand.RaiseCanExecuteChanged();
              break;
          }
        };

      FolderSelectedCommand = new RelayCommand(ExecuteFolderSelectedCommand, CanExecuteFolderSelectedCommand);
    }

    /// <summary>
    /// FolderViewModel is not cleared here. Because Mode becomes null before AllowFileBox, any
    /// sub-folder rebuild that the AllowFileBox change triggers uses the default rule with no mode,
    /// which shows file boxes.
    /// </summary>
    public override void Reset()
    {
      base.Reset();

      SelectedFolder = null;
      Mode = null;
      SelectionCompleted = null;
      SelectedItems = null;
      SelectedItemsParent = null;
      AllowFileBox = null;
    }

    public RelayCommand FolderSelectedCommand { get { return _folderSelectedCommand; } private set { if (_folderSelectedCommand != value) { _folderSelectedCommand = value; OnPropertyChanged("FolderSelectedCommand");} } }

    /// <summary>
    /// This is derived from FolderViewModel, which is why that property's setter also raises a
    /// change for IsTop.
    /// </summary>
    public bool IsTop
    {
      get
      {
        return FolderViewModel != null && FolderViewModel.Folder.Id.Equals("top", StringComparison.OrdinalIgnoreCase);
      }
    }

    /// <summary>
    /// If no callback was supplied, confirming does nothing; otherwise the callback gets
    /// SelectedFolder, which may be null.
    /// </summary>
    protected virtual void ExecuteFolderSelectedCommand()
    {
      if (SelectionCompleted != null)
        SelectionCompleted(SelectedFolder);
    }

    /// <summary>
    /// Move and Copy need both a source parent and a destination, then defer to the parent's own
    /// rules. Upload passes SelectedFolder to the folder actions even when it is null. RequestFiles
    /// needs CanUpload to be exactly true, so a null value counts as false. A missing or unlisted
    /// mode disables the command.
    /// </summary>
    protected virtual bool CanExecuteFolderSelectedCommand()
    {
      if (Mode == null)
        return false;

      switch (Mode.Value)
      {
        case SelectFolderMode.Move:
          if (SelectedItemsParent == null || SelectedFolder == null)
            return false;
          return SelectedItemsParent.CanMoveItems(SelectedItems, SelectedFolder);

        case SelectFolderMode.Upload:
          return ActionService.FolderActions.CanUpload(SelectedFolder);

        case SelectFolderMode.RequestFiles:
          if (SelectedFolder != null && SelectedFolder.Info != null)
            return SelectedFolder.Info.CanUpload == true;
          return false;

        case SelectFolderMode.Copy:
          if (SelectedItemsParent == null || SelectedFolder == null)
            return false;
          return SelectedItemsParent.CanCopyItems(SelectedItems, SelectedFolder);
      }

      return false;
    }

    private FolderViewModel _folderViewModel;
    private Folder _selectedFolder;
    private bool? _allowFileBox;
    private SelectFolderMode? _mode;
    private Action<Folder> _selectionCompleted;
    private List<Item> _selectedItems;
    private FolderViewModel _selectedItemsParent;

    public FolderViewModel FolderViewModel { get { return _folderViewModel; } private set { if (_folderViewModel != value) { _folderViewModel = value; OnPropertyChanged("IsTop"); OnPropertyChanged("FolderViewModel");} } }

    public Folder SelectedFolder { get { return _selectedFolder; } set { if (_selectedFolder != value) { _selectedFolder = value; OnPropertyChanged("SelectedFolder"); } } }

    public ObservableCollection<Folder> SubFolders { get; } = new ObservableCollection<Folder>();

    /// <summary>
    /// Null means the mode default from AllowFileBoxDefault applies. Every real change rebuilds
    /// SubFolders.
    /// </summary>
    [AutoNotifierChanged("OnAllowFileBoxChanged")]
    public bool? AllowFileBox { get { return _allowFileBox; } set { if (_allowFileBox != value) { _allowFileBox = value; OnPropertyChanged("AllowFileBox"); OnAllowFileBoxChanged(); } } }

    private void OnAllowFileBoxChanged()
    {
      UpdateSubFolders();
    }

    /// <summary>
    /// File boxes are shown by default except when moving or copying. For example, Upload gives
    /// true, Copy gives false, and a null Mode gives true.
    /// </summary>
    private bool AllowFileBoxDefault
    {
      get
      {
        return Mode != SelectFolderMode.Move && Mode != SelectFolderMode.Copy;
      }
    }

    public SelectFolderMode? Mode { get { return _mode; } private set { if (_mode != value) { _mode = value; OnPropertyChanged("Mode"); } } }

    public Action<Folder> SelectionCompleted { get { return _selectionCompleted; } set { if (_selectionCompleted != value) { _selectionCompleted = value; OnPropertyChanged("SelectionCompleted"); } } }

    public List<Item> SelectedItems { get { return _selectedItems; } set { if (_selectedItems != value) { _selectedItems = value; OnPropertyChanged("SelectedItems"); } } }

    public FolderViewModel SelectedItemsParent { get { return _selectedItemsParent; } set { if (_selectedItemsParent != value) { _selectedItemsParent = value; OnPropertyChanged("SelectedItemsParent"); } } }

    [Interceptor]
    public async Task InitializeForMoveAsync(IEnumerable<Item> itemsToMove, Action<Folder> selectionCompleted, Folder startLocation = null)
    {
      await InitializeForCopyOrMoveAsync(false, itemsToMove, selectionCompleted, startLocation).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
    }

    [Interceptor]
    public async Task InitializeForCopyAsync(IEnumerable<Item> itemsToMove, Action<Folder> selectionCompleted, Folder startLocation = null)
    {
      await InitializeForCopyOrMoveAsync(true, itemsToMove, selectionCompleted, startLocation).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
    }

    /// <summary>
    /// A null item sequence gives an empty list and no source parent. A non-empty sequence takes
    /// its source parent from the first item. An empty but non-null sequence leaves
    /// SelectedItemsParent as it was.
    /// </summary>
    private async Task InitializeForCopyOrMoveAsync(bool isCopy, IEnumerable<Item> itemsToMove, Action<Folder> selectionCompleted, Folder startLocation = null)
    {
      try
      {
        IsBusy = true;
        IsLoaded = false;
        if (itemsToMove == null)
        {
          SelectedItems = new List<Item>();
          SelectedItemsParent = null;
        }
        else
        {
          SelectedItems = itemsToMove.ToList();
          if (SelectedItems.Count > 0)
          {
            // The source parent is loaded before setup because CanMoveItems, CanCopyItems and the
            // capability checks in SupportedProvider read from it.
            SelectedItemsParent = ViewModelLocator.Current.GetFolderViewModel(SelectedItems[0].Parent.GetObjectUri());
            if (!SelectedItemsParent.IsLoaded)
              await SelectedItemsParent.LoadAsync(true, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
          }
        }

        await SetupAsync(isCopy ? SelectFolderMode.Copy : SelectFolderMode.Move, selectionCompleted, startLocation).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
      }
      finally
      {
        IsBusy = false;
        // IsLoaded is false when there was no start location or the folder view model failed to
        // load, including after an exception.
        IsLoaded = FolderViewModel != null && FolderViewModel.IsLoaded;
      }
    }

    [Interceptor]
    public async Task InitializeAsync(SelectFolderMode mode, Action<Folder> selectionCompleted, Folder startLocation = null)
    {
      try
      {
        IsBusy = true;
        IsLoaded = false;
        await SetupAsync(mode, selectionCompleted, startLocation).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
      }
      finally
      {
        IsBusy = false;
        IsLoaded = FolderViewModel != null && FolderViewModel.IsLoaded;
      }
    }

    /// <summary>
    /// Mode and callback are set before the folder loads, so UpdateSubFolders filters with the new
    /// mode. Without a start location, SubFolders is left untouched.
    /// </summary>
    private async Task SetupAsync(SelectFolderMode mode, Action<Folder> selectionCompleted, Folder startLocation = null)
    {
      Mode = mode;
      SelectionCompleted = selectionCompleted;

      if (startLocation != null)
      {
        FolderViewModel = ViewModelLocator.Current.GetFolderViewModel(startLocation.GetObjectUri());
        await FolderViewModel.LoadAsync(true, true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        SelectedFolder = FolderViewModel.Folder;
        UpdateSubFolders();
      }
      else
      {
        FolderViewModel = null;
        SelectedFolder = null;
      }
    }

    [Interceptor]
    public async Task LoadAsync(Folder folder)
    {
      try
      {
        IsBusy = true;
        IsLoaded = false;

        FolderViewModel = ViewModelLocator.Current.GetFolderViewModel(folder.GetObjectUri());
        await FolderViewModel.LoadAsync(true, true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        // If the folder view model did not load, the requested folder is still selected, while
        // SubFolders is cleared by UpdateSubFolders.
        SelectedFolder = FolderViewModel.IsLoaded ? FolderViewModel.Folder : folder;
        UpdateSubFolders();
        // This is assigned inside the try block, so an exception leaves IsLoaded false from the
        // earlier reset.
        IsLoaded = FolderViewModel.IsLoaded;
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// Only children whose item is a Folder are kept, then the mode filter and the file-box filter
    /// apply. For example, with AllowFileBox null and Mode Copy the default is false, so file boxes
    /// are dropped; with AllowFileBox true they stay. SyncWith updates the existing collection
    /// instead of replacing it, so bindings keep the same instance.
    /// </summary>
    private void UpdateSubFolders()
    {
      if (FolderViewModel != null && FolderViewModel.IsLoaded)
      {
        IEnumerable<Folder> folders = FolderViewModel.Children.Where(x => x.Item is Folder).Select(x => (Folder) x.Item);
        folders = ApplyModeFilter(folders);
        folders = folders.Where(i => AllowFileBox.GetValueOrDefault(AllowFileBoxDefault) || !i.IsFileBox());

        SubFolders.SyncWith(folders.ToList());
      }
      else
        SubFolders.Clear();
    }

    /// <summary>
    /// Upload mode, and a null mode, return the folders unfiltered.
    /// </summary>
    protected IEnumerable<Folder> ApplyModeFilter(IEnumerable<Folder> folders)
    {
      if (Mode == SelectFolderMode.Move || Mode == SelectFolderMode.RequestFiles || Mode == SelectFolderMode.Copy)
        return folders.Where(SupportedProvider);

      return folders;
    }

    /// <summary>
    /// In RequestFiles mode, symbolic links are rejected, and only items whose provider is "sf" and
    /// whose Id is not a connector group are kept. In Move and Copy, every folder is allowed until
    /// the source parent's capabilities are loaded; after that, the capabilities decide per target
    /// endpoint.
    /// </summary>
    protected bool SupportedProvider(Item item)
    {
      if (Mode == SelectFolderMode.RequestFiles)
      {
        if (item is SymbolicLink)
          return false;

        // Id is checked because IsConnectorGroup is called on it below.
        Constraint.NotNull(() => item.Id);
        return MeldaRixClient.GetProvider(item.url) == "sf" && !item.Id.IsConnectorGroup();
      }
      else
      {
        if (SelectedItemsParent == null || SelectedItemsParent.Capabilities == null || !SelectedItemsParent.Capabilities.IsLoaded)
          return true;

        if (Mode == SelectFolderMode.Copy)
          return SelectedItemsParent.Capabilities.SupportsCopy(item.GetEndpointUri());
        else
          return SelectedItemsParent.Capabilities.SupportsMove(item.GetEndpointUri());
      }
    }

    /// <summary>
    /// These credential members dereference FolderViewModel directly, so they need a prior setup
    /// with a start location or a LoadAsync call.
    /// </summary>
    public bool CredentialsAdded
    {
      get { return FolderViewModel.CredentialsAdded; }
      set { FolderViewModel.CredentialsAdded = value; }
    }

    public CredentialStatusMessage CredentialMessage
    {
      get { return FolderViewModel.CredentialMessage; }
      set { FolderViewModel.CredentialMessage = value; }
    }

    public void CanceledCredentials()
    {
      FolderViewModel.CanceledCredentials();
    }
  }
}
