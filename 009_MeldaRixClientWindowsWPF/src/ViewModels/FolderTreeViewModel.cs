/*
 * Drives a folder-picker tree: each node wraps the shared FolderViewModel for one folder and
 * builds child nodes from that folder's loaded children, filtered by selection mode and the
 * AllowFileBox/AllowFavorites flags. Every node below the top points at the same RootNode, and
 * SelectedFolder and IsBusy read and write through it, so one node holds the selection and the
 * busy flag for the whole tree. Initialize must run before a node is used; it sets Mode, the
 * selection callback, the items being moved or copied, and Data. Expanding a node starts
 * LoadChildrenAsync, which loads capabilities, rebuilds children and then loads each child's
 * capabilities. The create-folder command inserts a placeholder child, and a later
 * CreateFolderCompleteMessage adds the real node and removes the placeholder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.ViewModels.Models;
using MeldaRix.Client.Windows.WPF.Comparers;
using MeldaRix.Client.Windows.WPF.Extensions;

namespace MeldaRix.Client.Windows.WPF.ViewModels
{
    [DebuggerDisplay("{GetType().Name}: Item = {Data.DisplayName}, IsLoaded = {IsLoaded}")]
    public class FolderTreeViewModel : SFViewModelBase
    {
        /// <summary>
        /// Never replaced, only cleared, refilled or edited in place, so anything holding the
        /// Children reference sees every change.
        /// </summary>
        private readonly ObservableRangeCollection<FolderTreeViewModel> children = new ObservableRangeCollection<FolderTreeViewModel>();
        private RelayCommand folderSelectedCommand;
        private RelayCommand createFolderCommand;
        private CreateFolderTreeViewModel newSubFolderViewModel;
        /// <summary>
        /// Null on the top node itself; descendants get RootNode ?? this from their parent, so
        /// every descendant points at the top node rather than at its parent.
        /// </summary>
        private FolderTreeViewModel rootNode;
        private FolderViewModel data;
        /// <summary>
        /// Only read on the top node; on other nodes the SelectedFolder property goes through
        /// RootNode instead.
        /// </summary>
        private FolderTreeViewModel selectedFolder;
        private bool allowFileBox;
        /// <summary>
        /// Defaults to true while allowFileBox defaults to false; Initialize recomputes
        /// AllowFileBox from the mode, but nothing passes AllowFavorites down to children.
        /// </summary>
        private bool allowFavorites = true;
        /// <summary>
        /// Null until Initialize or after Reset; CanSelect treats a null mode as not selectable.
        /// </summary>
        private SelectFolderMode? mode;
        private Action<Folder> selectionCompleted;
        private List<Item> selectedItems;
        /// <summary>
        /// Folder view model of the first selected item's parent; the Move check asks it whether
        /// the items can move.
        /// </summary>
        private FolderViewModel selectedItemsParent;
        private bool canExpand;
        private bool isExpanded;
        private FolderTreeViewModel parent;

        public FolderTreeViewModel(IAppService appService)
            : base(appService)
        {
            // Keeps both commands' CanExecute state in step with the properties they read, without
            // each setter having to refresh them.
            this.PropertyChanged += this.HandlePropertyChanged;
            this.FolderSelectedCommand = new RelayCommand(this.ExecuteFolderSelectedCommand, this.CanExecuteFolderSelectedCommand);
            this.CreateFolderCommand = new RelayCommand(this.ExecuteCreateFolderCommand, this.CanExecuteCreateFolderCommand);
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // SelectedFolder and Data feed both commands, the mode and selected-item properties
            // feed only the folder-selected check, and the rest feed only the create-folder check.
            switch (args.PropertyName)
            {
                case "SelectedFolder":
                case "Data":
                    this.FolderSelectedCommand?.RaiseCanExecuteChanged();
                    this.CreateFolderCommand?.RaiseCanExecuteChanged();
                    break;

                case "Mode":
                case "SelectedItemsParent":
                case "SelectedItems":
                    this.FolderSelectedCommand?.RaiseCanExecuteChanged();
                    break;

                case "AppService":
                case "IsExpanded":
                case "Children":
                case "NewSubFolderViewModel":
                    this.CreateFolderCommand?.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// Clears the selection state and drops the callback and placeholder; Data, RootNode,
        /// Parent and Children are left as they are.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.SelectedFolder = null;
            this.Mode = null;
            this.SelectionCompleted = null;
            this.SelectedItems = null;
            this.SelectedItemsParent = null;
            this.NewSubFolderViewModel = null;
        }

        protected override void RegisterMessages()
        {
            // Every node registers, so the handler has to filter by parent folder itself.
            this.MessengerInstance.Register<CreateFolderCompleteMessage>(this, this.HandleCreateFolderComplete);
        }

        internal void HandleCreateFolderComplete(CreateFolderCompleteMessage message)
        {
            // Only the node whose folder has the same StreamID as the message's parent adds the
            // new folder; every other node in the tree ignores it.
            if (message?.Parent?.StreamID != this.Data?.Folder?.StreamID)
            {
                return;
            }

            // An existing child with the same StreamID means the folder is already shown, so
            // nothing is added twice.
            if (this.Children.Any(i => i?.Data?.Folder?.StreamID == message.Folder.StreamID))
            {
                return;
            }

            var createdFolderVm = new FolderTreeViewModel(AppService);
            // The new node gets this node's mode and callback but no items to move, so Initialize
            // gives it an empty SelectedItems list.
            createdFolderVm.Initialize(this.Mode.GetValueOrDefault(), message.Folder, this.SelectionCompleted);
            createdFolderVm.RootNode = this.RootNode ?? this;
            createdFolderVm.Parent = this;

            FolderTreeViewModelComparer comparer = FolderTreeViewModelComparer.Create(true);

            // Runs directly when already on the UI thread, otherwise queues the work.
            // OnPropertyChanged is raised here because a non-top node's SelectedFolder setter
            // forwards to RootNode, so only the top node would report the change.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.SelectedFolder = createdFolderVm;
                this.OnPropertyChanged("SelectedFolder");
                this.Children.InsertSorted(createdFolderVm, comparer);
                this.RemoveNewFolderViewModel();
            });
        }

        public RelayCommand FolderSelectedCommand
        {
            get
            {
                return this.folderSelectedCommand;
            }

            private set
            {
                if (this.folderSelectedCommand == value) return;

                this.folderSelectedCommand = value;

                OnPropertyChanged("FolderSelectedCommand");
            }
        }

        protected virtual void ExecuteFolderSelectedCommand()
        {
            // SelectedFolder is not null-checked here; CanExecuteFolderSelectedCommand has already
            // returned false for a null selection.
            if (this.SelectionCompleted != null)
            {
                this.SelectionCompleted(this.SelectedFolder.Data.Folder);
            }
        }

        protected virtual bool CanExecuteFolderSelectedCommand()
        {
            return this.CanSelect(this.SelectedFolder);
        }

        /// <summary>
        /// Returns false, converted to ActionCheck, for a null mode or folder, for an AppFolder
        /// that cannot load, and for any mode not listed; otherwise the mode's action service
        /// decides. For example, in Move mode with no SelectedItemsParent the result is false
        /// without asking the service.
        /// </summary>
        private ActionCheck CanSelect(FolderTreeViewModel folder)
        {
            if (this.Mode == null || folder == null)
            {
                return false;
            }

            if (folder.Data.Folder is AppFolder && !((AppFolder)folder.Data.Folder).CanLoad)
            {
                return false;
            }

            switch (this.Mode)
            {
                case SelectFolderMode.Move:
                    return this.SelectedItemsParent != null
                        && this.SelectedItemsParent.CanMoveItems(this.SelectedItems, folder.Data.Folder);

                case SelectFolderMode.Upload:
                    return this.ActionService.FolderActions.CanUpload(folder.Data.Folder);

                case SelectFolderMode.RequestFiles:
                    return this.ActionService.FolderActions.CanRequestFiles(folder.Data.Capabilities, folder.Data.Folder);

                case SelectFolderMode.Copy:
                    return this.ActionService.ItemActions.CanCopy(this.SelectedItems, folder.Data.Folder);
            }

            return false;
        }

        public RelayCommand CreateFolderCommand
        {
            get
            {
                return this.createFolderCommand;
            }

            private set
            {
                if (this.createFolderCommand == value) return;

                this.createFolderCommand = value;

                OnPropertyChanged("CreateFolderCommand");
            }
        }

        public CreateFolderTreeViewModel NewSubFolderViewModel
        {
            get
            {
                return this.newSubFolderViewModel;
            }

            private set
            {
                if (this.newSubFolderViewModel == value) return;

                this.newSubFolderViewModel = value;

                OnPropertyChanged("NewSubFolderViewModel");
            }
        }

        /// <summary>
        /// Needs the connection to report the FileUploadRequests capability, an expanded selected
        /// folder, permission to create there, and no placeholder already among this node's
        /// children.
        /// </summary>
        private bool CanExecuteCreateFolderCommand()
        {
            if (!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.FileUploadRequests))
            {
                return false;
            }

            if (this.SelectedFolder?.Data?.Folder == null || !this.SelectedFolder.IsExpanded)
            {
                return false;
            }

            // A non-empty literal stands in for the name the user has not typed yet, so only the
            // folder side of the check can fail.
            if (!this.ActionService.FolderActions.CanCreateFolder(this.SelectedFolder.Data.Folder, "non-empty-name", null))
            {
                return false;
            }

            if (this.Children.Count > 0 && this.NewSubFolderViewModel != null && this.Children.Contains(this.NewSubFolderViewModel))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The placeholder is kept in this node's NewSubFolderViewModel but inserted into
        /// SelectedFolder.Children; its cancel command removes placeholders from SelectedFolder.
        /// </summary>
        private void ExecuteCreateFolderCommand()
        {
            this.AppService.ReportingService.LeaveBreadcrumb(FolderBreadcrumb.CreateFolder.Breadcrumb);
            this.MessengerInstance.Send(new CreateFolderMessage(this.SelectedFolder.Data.Folder));

            string defaultName = this.SelectedFolder.Data.GetCreateFolderName();
            this.NewSubFolderViewModel = new CreateFolderTreeViewModel(this.AppService, this.SelectedFolder, defaultName, this.Mode.GetValueOrDefault(), this.SelectionCompleted);
            this.NewSubFolderViewModel.CancelCreateFolderCommand = new RelayCommand(this.SelectedFolder.RemoveNewFolderViewModel);

            FolderTreeViewModelComparer comparer = FolderTreeViewModelComparer.Create(true);

            this.SelectedFolder.Children.InsertSorted(this.NewSubFolderViewModel, comparer);
            // Goes through RootNode, so the placeholder becomes the tree-wide selection; the next
            // line raises the change on the placeholder itself, since its own setter only notifies
            // the top node.
            this.SelectedFolder.SelectedFolder = this.NewSubFolderViewModel;
            this.NewSubFolderViewModel.OnPropertyChanged("SelectedFolder");
            // With the placeholder now in Children, CanExecuteCreateFolderCommand returns false
            // until it is removed.
            this.CreateFolderCommand.RaiseCanExecuteChanged();
        }

        private void RemoveNewFolderViewModel()
        {
            // ToArray takes a copy first because RemoveRange changes the collection being
            // filtered. Off the UI thread this removal is queued and may run after the clean-up
            // below.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                CreateFolderTreeViewModel[] newChild = this.Children.OfType<CreateFolderTreeViewModel>().ToArray();
                this.Children.RemoveRange(newChild);
            });

            if (this.NewSubFolderViewModel != null)
            {
                this.NewSubFolderViewModel.Reset();
                ServiceLocator.Current.Unregister(this.NewSubFolderViewModel);
                this.NewSubFolderViewModel = null;
            }

            this.CreateFolderCommand.RaiseCanExecuteChanged();
            this.FolderSelectedCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Self-references are refused because SelectedFolder and IsBusy forward to RootNode and
        /// would recurse without end.
        /// </summary>
        public FolderTreeViewModel RootNode
        {
            get
            {
                return this.rootNode;
            }

            set
            {
                if (value == this)
                {
                    throw new InvalidOperationException("A cycle was created by setting FolderTreeViewModel.RootNode to itself");
                }

                this.Set(ref this.rootNode, value);
            }
        }

        public FolderViewModel Data
        {
            get
            {
                return this.data;
            }

            // IsTop, IsCurrentLocation and IsPermissionDeniedToFolder are computed from Data, so
            // their bindings are told to re-read before Data itself is announced.
            private set
            {
                if (this.data == value) return;

                this.data = value;

                this.OnPropertyChanged("IsTop");
                this.OnPropertyChanged("IsCurrentLocation");
                this.OnPropertyChanged("IsPermissionDeniedToFolder");
                this.OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Reads and writes land on the top node; Set there raises the change only on the top node,
        /// which is why callers raise SelectedFolder on the node they selected.
        /// </summary>
        public FolderTreeViewModel SelectedFolder
        {
            get
            {
                if (this.RootNode != null)
                {
                    return this.RootNode.SelectedFolder;
                }

                return this.selectedFolder;
            }

            set
            {
                if (this.RootNode != null)
                {
                    this.RootNode.SelectedFolder = value;
                }
                else
                {
                    this.Set(ref this.selectedFolder, value);
                }

                this.CreateFolderCommand.RaiseCanExecuteChanged();
            }
        }

        public bool AllowFileBox
        {
            get
            {
                return this.allowFileBox;
            }

            set
            {
                // Set returns true only on a real change, and only then are children rebuilt under
                // the new filter.
                if (this.Set(ref this.allowFileBox, value))
                {
                    this.UpdateSubFolders();
                }
            }
        }

        public bool AllowFavorites
        {
            get
            {
                return this.allowFavorites;
            }

            set
            {
                if (this.Set(ref this.allowFavorites, value))
                {
                    this.UpdateSubFolders();
                }
            }
        }

        public bool IsTop
        {
            get
            {
                // Compares the folder Id with "top" ignoring case, so "Top" and "TOP" also count.
                return this.Data != null && this.Data.Folder.Id.Equals("top", StringComparison.OrdinalIgnoreCase);
            }
        }

        public SelectFolderMode? Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                if (this.mode == value) return;

                this.mode = value;

                this.OnPropertyChanged("IsCurrentLocation");
                this.OnPropertyChanged("IsPermissionDeniedToFolder");
                this.OnPropertyChanged("Mode");
            }
        }

        public Action<Folder> SelectionCompleted
        {
            get
            {
                return this.selectionCompleted;
            }

            set
            {
                if (this.selectionCompleted == value) return;

                this.selectionCompleted = value;

                this.OnPropertyChanged("SelectionCompleted");
            }
        }

        public ObservableRangeCollection<FolderTreeViewModel> Children
        {
            get
            {
                return this.children;
            }
        }

        public List<Item> SelectedItems
        {
            get
            {
                return this.selectedItems;
            }

            set
            {
                if (this.selectedItems == value) return;

                this.selectedItems = value;

                this.OnPropertyChanged("IsPermissionDeniedToFolder");
                this.OnPropertyChanged("SelectedItems");
            }
        }

        public FolderViewModel SelectedItemsParent
        {
            get
            {
                return this.selectedItemsParent;
            }

            set
            {
                if (this.selectedItemsParent == value) return;

                this.selectedItemsParent = value;

                this.OnPropertyChanged("IsCurrentLocation");
                this.OnPropertyChanged("IsPermissionDeniedToFolder");
                this.OnPropertyChanged("SelectedItemsParent");
            }
        }

        /// <summary>
        /// True only in Move mode when this node's folder Id equals the Id of the folder the items
        /// come from; for example, moving items out of folder X marks X's node as the current
        /// location.
        /// </summary>
        public bool IsCurrentLocation
        {
            get
            {
                if (this.SelectedItemsParent == null
                || this.SelectedItemsParent.Folder == null
                || this.Data.Folder == null)
                {
                    return false;
                }

                return this.Mode == SelectFolderMode.Move && this.SelectedItemsParent.Folder.Id == this.Data.Folder.Id;
            }
        }

        public bool IsPermissionDeniedToFolder
        {
            // Favorites folders always count as denied; any other folder is denied when CanSelect
            // for this node reports the CarefullyConsider reason, using this node's own Mode and
            // SelectedItems.
            get
            {
                if (this.Data?.Folder != null && this.Data.Folder.IsFavorites())
                {
                    return true;
                }

                return this.CanSelect(this).Reason.HasFlag(Reason.CarefullyConsider);
            }
        }

        public bool CanExpand
        {
            get
            {
                return this.canExpand;
            }

            set
            {
                if (this.canExpand == value) return;

                this.canExpand = value;

                this.OnPropertyChanged("CanExpand");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                // Only a change from collapsed to expanded starts loading, and the task is not
                // awaited; collapsing keeps the already built children.
                if (this.Set(ref this.isExpanded, value) && value)
                {
                    this.LoadChildrenAsync().Forget();
                }

                this.CreateFolderCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Declares its own IsBusy over the base one and forwards to the top node, so the whole
        /// tree shares one busy flag.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (this.RootNode == null)
                {
                    return base.IsBusy;
                }
                return this.RootNode.IsBusy;
            }
            set
            {
                if (this.RootNode != null)
                {
                    this.RootNode.IsBusy = value;
                }
                else
                {
                    base.IsBusy = value;
                }

                // Posted to the UI thread because this setter is also called from async loading
                // code.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.CreateFolderCommand.RaiseCanExecuteChanged();
                });
            }
        }

        public FolderTreeViewModel Parent
        {
            get
            {
                return this.parent;
            }

            private set
            {
                if (this.parent == value) return;

                this.parent = value;

                this.OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Sets up a node before use. CanExpand follows AppFolder.CanLoad, AllowFileBox is turned
        /// off for Move and Copy, and only the first item's parent is looked up for
        /// SelectedItemsParent; an empty itemsToMove list leaves SelectedItemsParent unchanged.
        /// </summary>
        public void Initialize(SelectFolderMode mode, Folder folder, Action<Folder> selectionCompleted, IEnumerable<Item> itemsToMove = null)
        {
            if (folder is AppFolder)
            {
                this.CanExpand = ((AppFolder)folder).CanLoad;
            }
            else
            {
                this.CanExpand = true;
            }

            this.Mode = mode;
            // For example, Upload gives true and Move gives false. The setter may rebuild children
            // here, but Data is not set yet, so that rebuild only clears them.
            this.AllowFileBox = ((this.Mode != SelectFolderMode.Move) && (this.Mode != SelectFolderMode.Copy));
            this.SelectionCompleted = selectionCompleted;

            if (itemsToMove == null)
            {
                this.SelectedItems = new List<Item>();
                this.SelectedItemsParent = null;
            }
            else
            {
                this.SelectedItems = itemsToMove.ToList();
                if (this.SelectedItems.Count > 0)
                {
                    this.SelectedItemsParent = ViewModelLocator.Current.GetFolderViewModel(this.SelectedItems[0].Parent.GetObjectUri());
                }
            }

            // The locator lookup is by object URI; if its view model has no Folder yet, the one
            // passed in is stored on it.
            this.Data = ViewModelLocator.Current.GetFolderViewModel(folder.GetObjectUri());

            if (this.Data.Folder == null)
            {
                this.Data.Folder = folder;
            }

            // Builds children from whatever Data has already loaded, possibly none.
            this.UpdateSubFolders();
        }

        /// <summary>
        /// Loads only this folder's capabilities and then announces IsPermissionDeniedToFolder,
        /// since the permission checks read Data's capabilities. IsBusy here is the top node's
        /// shared flag.
        /// </summary>
        public async Task LoadAsync()
        {
            this.IsLoaded = false;
            this.IsBusy = true;

            await this.Data.LoadCapabilities();
            this.RaisePropertyChanged("IsPermissionDeniedToFolder");

            this.IsLoaded = true;
            this.IsBusy = false;
        }

        public async Task LoadChildrenAsync()
        {
            this.IsBusy = true;

            try
            {
                await this.LoadAsync();
                // LoadAsync has just cleared the shared busy flag, so it is set again for the rest
                // of the load.
                this.IsBusy = true;

                if (this.CanExpand)
                {
                    // Children are fetched only when stale or empty; afterwards CanExpand becomes
                    // false when filtering leaves no child folders.
                    if (this.Data.IsStale || this.Data.Children.IsNullOrEmpty())
                    {
                        // Depending on AppConfig the continuation may run off the UI thread;
                        // UpdateSubFolders routes collection events through the dispatcher.
                        await this.Data.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        this.UpdateSubFolders();
                        this.CanExpand = this.Children.Any();
                    }
                }

                // Snapshot lets the loads run over a fixed list even if Children changes; each
                // child loads only its own capabilities here.
                var childLoaders = this.Children.Snapshot().Select((child) => child.LoadAsync());

                await Task.WhenAll(childLoaders);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Walks one path segment per tree level, matching children by Id or Name with an exact,
        /// case-sensitive match. For a queue of A then B: A is taken and found, one entry remains,
        /// so A is expanded, loaded and recursed into; B is then taken, nothing remains, so B is
        /// selected. A missing segment stops the walk quietly, and cancellation is checked only at
        /// the start of each level.
        /// </summary>
        public async Task ExpandAndSelectFolderAsync(Queue<string> foldersToSelect, CancellationToken token, bool useId = false)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            if (foldersToSelect.Count == 0)
            {
                return;
            }

            string folder = foldersToSelect.Dequeue();
            FolderTreeViewModel childFolder = useId ? this.Children.FirstOrDefault(f => f.Data != null && f.Data.Folder != null && f.Data.Folder.Id.Equals(folder)) : this.Children.FirstOrDefault(f => f.Data != null && f.Data.Folder != null && f.Data.Folder.Name.Equals(folder));
            
            if (childFolder != null)
            {
                if (foldersToSelect.Count == 0)
                {
                    childFolder.SelectedFolder = childFolder;
                    if (childFolder.IsExpanded)
                    {
                        // The target is left selected but collapsed.
                        childFolder.IsExpanded = false;
                    }

                    childFolder.RaisePropertyChanged("SelectedFolder");
                }
                else
                {
                    if (!childFolder.IsExpanded)
                    {
                        // Sets the backing field so that the IsExpanded setter does not start its
                        // own unawaited load; the load is awaited just below instead.
                        childFolder.isExpanded = true;
                        childFolder.RaisePropertyChanged("IsExpanded");
                    }

                    await childFolder.LoadChildrenAsync();
                    await childFolder.ExpandAndSelectFolderAsync(foldersToSelect, token, useId);
                }
            }
        }

        /// <summary>
        /// Only direct children collapse; deeper nodes keep their own IsExpanded value.
        /// </summary>
        public void CollapseAll()
        {
            foreach (FolderTreeViewModel node in this.Children)
            {
                node.IsExpanded = false;
            }
        }

        /// <summary>
        /// Searches in tree order for a display name starting with the prefix: first inside the
        /// expanded selection, then the siblings after the selection at each level up to the top,
        /// then from the beginning. For example, with siblings A, B, C selected at B and prefix
        /// "a", B's subtree and C are searched first, and the second pass finds A. The loop runs at
        /// most twice, because the second pass returns FindInSubTree directly.
        /// </summary>
        public bool SelectItemWithNamePrefix([CheckNull]string prefix, bool ignoreSelectedFolder = false)
        {
            while (true)
            {
                if (this.SelectedFolder == null || ignoreSelectedFolder)
                {
                    return this.FindInSubTree(prefix);
                }

                if (this.SelectedFolder.IsExpanded && this.SelectedFolder.FindInSubTree(prefix))
                {
                    return true;
                }

                FolderTreeViewModel parent = this.SelectedFolder.Parent;
                FolderTreeViewModel child = this.SelectedFolder;

                while (parent != null)
                {
                    if (parent.FindInSubTree(prefix, child))
                    {
                        return true;
                    }

                    child = parent;
                    parent = parent.Parent;
                }

                ignoreSelectedFolder = true;
            }
        }

        /// <summary>
        /// Depth-first, descending only into expanded children. With folderToSearchAfter set,
        /// children up to and including it are skipped; its subtree is skipped too, because the
        /// caller has already searched it. The match is selected and the change raised on it.
        /// </summary>
        private bool FindInSubTree(string prefix, FolderTreeViewModel folderToSearchAfter = null)
        {
            bool folderFound = (folderToSearchAfter == null);

            foreach (FolderTreeViewModel child in this.Children)
            {
                if (folderFound)
                {
                    if (child.Data.DisplayName.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        child.SelectedFolder = child;
                        child.RaisePropertyChanged("SelectedFolder");
                        return true;
                    }

                    if (child.IsExpanded)
                    {
                        if (child.FindInSubTree(prefix))
                        {
                            return true;
                        }
                    }
                }
                else if (folderToSearchAfter == child)
                {
                    folderFound = true;
                }
            }

            return false;
        }

        protected IEnumerable<Folder> ApplyModeFilter(IEnumerable<Folder> folders)
        {
            // Only Move and RequestFiles restrict folders by provider; Upload and Copy see every
            // folder.
            if (this.Mode == SelectFolderMode.Move || this.Mode == SelectFolderMode.RequestFiles)
            {
                return folders.Where(this.SupportedProvider);
            }

            return folders;
        }

        /// <summary>
        /// Rejects symbolic links, items with a null Id, items whose URL gives any provider other
        /// than the one compared here, and connector groups.
        /// </summary>
        protected bool SupportedProvider(Item item)
        {
            if ((item is SymbolicLink) || (item.Id == null))
            {
                return false;
            }

            return MeldaRixClient.GetProvider(item.url) == "sf" && !CoreUtils.IsConnectorGroup(item.Id);
        }

        private void UpdateSubFolders()
        {
            // Collection change events are queued and raised through this node's dispatcher when
            // the using block ends.
            using (this.Children.QueueUpEvents(this.GetDispatcher()))
            {
                if (this.Data != null && this.Data.IsLoaded)
                {
                    IEnumerable<Folder> childFolders = this.Data.Children.Where(x => x.Item is Folder).Select(x => (Folder)x.Item);
                    childFolders = this.ApplyModeFilter(childFolders);
                    // File boxes are dropped unless AllowFileBox is set, and the folder with Id
                    // "favorites" (ordinal compare) is dropped unless AllowFavorites is set.
                    childFolders = childFolders.Where(i => (this.AllowFileBox || !i.IsFileBox()) && (this.AllowFavorites || string.CompareOrdinal(i.Id, "favorites") != 0));
                    // Every rebuild discards the existing child nodes, along with their expansion
                    // and loaded state.
                    this.Children.Clear();

                    foreach (Folder childFolder in childFolders)
                    {
                        FolderTreeViewModel child = new FolderTreeViewModel(this.AppService);
                        // Children inherit mode, callback and the items being moved, so their
                        // selection checks match this node's.
                        child.Initialize(this.Mode.GetValueOrDefault(), childFolder, this.SelectionCompleted, this.SelectedItems);
                        child.RootNode = this.RootNode ?? this;
                        child.Parent = this;
                        this.Children.Add(child);
                    }
                }
                else
                {
                    this.Children.Clear();
                }
            }
        }
    }
}
