/*
 * Drives one folder screen: it loads a folder and its children from the server or the local store,
 * keeps the visible child list sorted and in step with the folder's own child list, and exposes
 * commands that act on the folder or on the current selection. The constructor fixes the folder
 * URI and hooks change handlers, and LoadAsync (or LoadOfflineDataAsync) fills Folder,
 * Capabilities and Children. Commands enable themselves from Folder, IsBusy, SelectedItems,
 * Capabilities and SupportedCheckInMode: changes to those re-query each command that has already
 * been created. Most actions either call the action service and update Children from the result,
 * or only send a messenger message for another component to act on.
 */
using AutoNotifier;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Entities;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Enums;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Comparers;
using MeldaRix.Client.ViewModels.Extensions;
using MeldaRix.Client.ViewModels.Messages;
using MeldaRix.Client.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using MeldaRix.Client.ViewModels.Models;

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// Per-folder view model; Key holds the string it was built from and FolderUrl the absolute URI
    /// resolved from it, and IsLoaded together with the private load-mode field decides whether the
    /// next LoadAsync fetches again.
    /// </summary>
    [DebuggerDisplay( "{GetType().Name}: Item = {Folder.Name}, IsLoaded = {IsLoaded}" )]
    public class FolderViewModel : SFActionViewModelBase, ICredentialVerifier
    {
        #region Commands

        /// <summary>
        /// Command fields stay null until their public property is first read, so the
        /// null-conditional RaiseCanExecuteChanged calls on these fields skip commands that were
        /// never created.
        /// </summary>
        private RelayCommand loadCommand;
        private RelayCommand<bool> refreshCommand;
        private OptionalRelayCommand<ItemViewModel> downloadCommand;
        private OptionalRelayCommand<ItemViewModel> sendCommand;
        private RelayCommand broadcastDeleteSelectedCommand;
        private OptionalRelayCommand<ItemViewModel> deleteSelectedCommand;
        private AsyncRelayCommand<CollectionSort> sortCommand;
        private RelayCommand createFolderCommand;
        private RelayCommand copySelectedItemsCommand;
        private RelayCommand checkOutCommand;
        private RelayCommand discardCheckOutCommand;
        private RelayCommand viewSelectedDetailsCommand;
        private OptionalRelayCommand<Item> navigateToMoveSelectedCommand;
        private OptionalRelayCommand<Item> navigateToCopySelectedCommand;
        private RelayCommand<Folder> moveSelectedItemsCommand;
        private RelayCommand toggleFavoriteSelectedCommand;
        private RelayCommand generateOpenInWebLinkCommand;
        private RelayCommand unlinkAccountCommand;
        private RelayCommand startUnlinkAccountCommand;
        private RelayCommand<Item> navigateCommand;

        #endregion

        /// <summary>
        /// Backing fields; sortAscending starts true, so a fresh view model sorts ascending by the
        /// default CollectionSort value until Sort or SortWithDirection changes it.
        /// </summary>
        private bool clearSelectionOnNavigation;
        private string displayName;
        private Folder folder;
        private CollectionSort currentSort;
        private bool sortAscending = true;
        private ItemViewModelComparer currentComparer;
        private ItemComparer currentItemComparer;
        /// <summary>
        /// Set while credentials are being supplied and handed to FolderFetcher on the next load;
        /// LoadAsync always resets it to false at the end.
        /// </summary>
        private bool credentialsAdded;
        private CredentialStatusMessage credentialMessage;
        private CapabilityService capabilities;
        /// <summary>
        /// Records whether the last InnerMove reported anything other than
        /// MoveItemsCompleteResult.Success, including the case where the action returned no message
        /// at all.
        /// </summary>
        private bool moveCommandFailed;
        private CheckInMode supportedCheckInMode;
        /// <summary>
        /// Connection mode (online or offline) in effect at the last LoadAsync; null means no load
        /// has run since construction or Reset, which IsStale and LoadAsync both treat as needing a
        /// fresh fetch.
        /// </summary>
        private LoadMode? lastLoadMode;
        /// <summary>
        /// Optional filter or reshaper applied to the fetched children before they are synced into
        /// Children; null leaves the list as fetched.
        /// </summary>
        private Func<IEnumerable<Item>, IEnumerable<Item>> customChildrenTransform;

        #region Constructor

        [PreferredConstructor]
        public FolderViewModel([NotNull]
                               [ServiceKey]
                               string streamUri, IAppService appService) : base( appService )
        {
            // Re-queries CanExecute on whichever commands depend on the property that changed; for
            // example a change of IsBusy re-evaluates check-out, delete, favorite, web link, move,
            // copy and unlink, so each is disabled while an action runs and re-enabled after.
            PropertyChanged += ( sender, args ) =>
                               {
                                   switch( args.PropertyName )
                                   {
                                       case nameof( Folder ):
                                           sendCommand?.RaiseCanExecuteChanged();
                                           createFolderCommand?.RaiseCanExecuteChanged();
                                           broadcastDeleteSelectedCommand?.RaiseCanExecuteChanged();
                                           deleteSelectedCommand?.RaiseCanExecuteChanged();
                                           navigateToMoveSelectedCommand?.RaiseCanExecuteChanged();
                                           generateOpenInWebLinkCommand?.RaiseCanExecuteChanged();
                                           moveSelectedItemsCommand?.RaiseCanExecuteChanged();
                                           break;
                                       case nameof( IsBusy ):
                                           checkOutCommand?.RaiseCanExecuteChanged();
                                           discardCheckOutCommand?.RaiseCanExecuteChanged();
                                           broadcastDeleteSelectedCommand?.RaiseCanExecuteChanged();
                                           deleteSelectedCommand?.RaiseCanExecuteChanged();
                                           toggleFavoriteSelectedCommand?.RaiseCanExecuteChanged();
                                           generateOpenInWebLinkCommand?.RaiseCanExecuteChanged();
                                           moveSelectedItemsCommand?.RaiseCanExecuteChanged();
                                           copySelectedItemsCommand?.RaiseCanExecuteChanged();
                                           unlinkAccountCommand?.RaiseCanExecuteChanged();
                                           startUnlinkAccountCommand?.RaiseCanExecuteChanged();
                                           break;
                                       case nameof( SelectedItems ):
                                           checkOutCommand?.RaiseCanExecuteChanged();
                                           discardCheckOutCommand?.RaiseCanExecuteChanged();
                                           broadcastDeleteSelectedCommand?.RaiseCanExecuteChanged();
                                           navigateToMoveSelectedCommand?.RaiseCanExecuteChanged();
                                           navigateToCopySelectedCommand?.RaiseCanExecuteChanged();
                                           viewSelectedDetailsCommand?.RaiseCanExecuteChanged();
                                           toggleFavoriteSelectedCommand?.RaiseCanExecuteChanged();
                                           generateOpenInWebLinkCommand?.RaiseCanExecuteChanged();
                                           moveSelectedItemsCommand?.RaiseCanExecuteChanged();
                                           copySelectedItemsCommand?.RaiseCanExecuteChanged();
                                           unlinkAccountCommand?.RaiseCanExecuteChanged();
                                           startUnlinkAccountCommand?.RaiseCanExecuteChanged();
                                           break;
                                       case nameof( Capabilities ):
                                           sendCommand?.RaiseCanExecuteChanged();
                                           navigateToMoveSelectedCommand?.RaiseCanExecuteChanged();
                                           toggleFavoriteSelectedCommand?.RaiseCanExecuteChanged();
                                           break;
                                       case nameof( SupportedCheckInMode ):
                                           checkOutCommand?.RaiseCanExecuteChanged();
                                           discardCheckOutCommand?.RaiseCanExecuteChanged();
                                           break;
                                       case nameof( AppService ):
                                           moveSelectedItemsCommand?.RaiseCanExecuteChanged();
                                           break;
                                   }
                               };

            // Key keeps the raw string; when it is not an absolute URI it is treated as an item id
            // and turned into an entity URI by the item client, so both "full URI" and "bare id"
            // keys give a usable FolderUrl.
            Key = streamUri;
            if(!Uri.TryCreate( streamUri, UriKind.Absolute, out var result))
            {
                result = appService.MeldaRixClient.Items.GetEntityUriFromId(streamUri);
            }
            FolderUrl = Constraint.NotNull( () => result );
            ClearSelectionOnNavigation = true;

            // These handlers are attached once here; UpdateChildrenAsync detaches and reattaches
            // the Children handler around bulk syncs, so that pair must stay balanced.
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            Children.CollectionChanged += Children_CollectionChanged;
            // Comparers are built from the initial sort settings so InsertSorted and list sorting
            // work before any Sort call.
            CurrentComparer = CreateComparer();
            CurrentItemComparer = CreateItemComparer();
        }

        #endregion

        #region UI Properties

        [NotNull]
        public string Key { get; }

        [NotNull]
        public Uri FolderUrl { get; }

        public bool ClearSelectionOnNavigation
        {
            get => clearSelectionOnNavigation;
            set
            {
                if( clearSelectionOnNavigation != value )
                {
                    clearSelectionOnNavigation = value;
                    OnPropertyChanged( nameof( ClearSelectionOnNavigation ) );
                }
            }
        }

        [NotNull]
        public ObservableRangeCollection<ItemViewModel> Children { get; } = new ObservableRangeCollection<ItemViewModel>();

        /// <summary>
        /// An explicitly set name wins; otherwise the folder's name is shown, or an empty string
        /// while no folder is loaded.
        /// </summary>
        public string DisplayName
        {
            get => displayName ?? ( Folder == null ? string.Empty : Folder.Name );
            set => Set( ref displayName, value );
        }

        /// <summary>
        /// IsLoaded is derived from the assignment: a non-null folder marks the view model loaded
        /// and null marks it unloaded, before the new value is stored.
        /// </summary>
        public Folder Folder
        {
            get => folder;
            set
            {
                IsLoaded = value != null;
                Set( ref folder, value );
            }
        }

        /// <summary>
        /// Each change of sort key or direction rebuilds both comparers, so the view-model comparer
        /// and the plain item comparer always agree on order.
        /// </summary>
        public CollectionSort CurrentSort
        {
            get => currentSort;
            private set
            {
                Set( ref currentSort, value );
                CurrentComparer = CreateComparer();
                CurrentItemComparer = CreateItemComparer();
            }
        }

        public bool SortAscending
        {
            get => sortAscending;
            private set
            {
                Set( ref sortAscending, value );
                CurrentComparer = CreateComparer();
                CurrentItemComparer = CreateItemComparer();
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Generics are fine." )]
        public ItemViewModelComparer CurrentComparer
        {
            get => currentComparer;
            set
            {
                if( currentComparer != value )
                {
                    currentComparer = value;
                    OnPropertyChanged( nameof( CurrentComparer ) );
                }
            }
        }

        /// <summary>
        /// Subclasses can override both factories to change ordering; both are called from the
        /// constructor and on every sort change.
        /// </summary>
        protected virtual ItemViewModelComparer CreateComparer()
        {
            return ItemViewModelComparer.Create( SortAscending, CurrentSort );
        }

        public ItemComparer CurrentItemComparer
        {
            get => currentItemComparer;
            set
            {
                if( currentItemComparer != value )
                {
                    currentItemComparer = value;
                    OnPropertyChanged( nameof( CurrentItemComparer ) );
                }
            }
        }

        protected virtual ItemComparer CreateItemComparer()
        {
            return ItemComparer.Create( SortAscending, CurrentSort );
        }

        [NotNull]
        public ObservableCollection<ItemViewModel> SelectedItems { get; } = new ObservableCollection<ItemViewModel>();

        public bool CredentialsAdded
        {
            get => credentialsAdded;
            set
            {
                if( credentialsAdded != value )
                {
                    credentialsAdded = value;
                    OnPropertyChanged( nameof( CredentialsAdded ) );
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>" )]
        public CredentialStatusMessage CredentialMessage
        {
            get => credentialMessage;
            set
            {
                if( credentialMessage != value )
                {
                    credentialMessage = value;
                    OnPropertyChanged( nameof( CredentialMessage ) );
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>" )]
        public CapabilityService Capabilities
        {
            get => capabilities;
            protected set
            {
                if( capabilities != value )
                {
                    capabilities = value;
                    OnPropertyChanged( nameof( Capabilities ) );
                }
            }
        }

        public bool MoveCommandFailed
        {
            get => moveCommandFailed;
            private set
            {
                if( moveCommandFailed != value )
                {
                    moveCommandFailed = value;
                    OnPropertyChanged( nameof( MoveCommandFailed ) );
                }
            }
        }

        public CheckInMode SupportedCheckInMode
        {
            get => supportedCheckInMode;
            private set
            {
                if( !supportedCheckInMode.Equals( value ) )
                {
                    supportedCheckInMode = value;
                    OnPropertyChanged( nameof( SupportedCheckInMode ) );
                }
            }
        }

        /// <summary>
        /// True when nothing has been loaded yet or when connectivity has changed since the last
        /// load; for example a folder loaded online reads as stale once the connection service
        /// reports offline, because Online differs from Offline.
        /// </summary>
        public bool IsStale
        {
            get
            {
                var oldMode = lastLoadMode;
                var curMode = GetCurrentLoadMode();

                // A null lastLoadMode never equals the non-null current mode, so a never-loaded
                // folder is always stale.
                return oldMode != curMode ||
                       !oldMode.HasValue;
            }
        }

        public Func<IEnumerable<Item>, IEnumerable<Item>> CustomChildrenTransform
        {
            get => customChildrenTransform;
            set
            {
                if( customChildrenTransform != value )
                {
                    customChildrenTransform = value;
                    OnPropertyChanged( nameof( CustomChildrenTransform ) );
                }
            }
        }

        #endregion

        #region Command Implementations

        /// <summary>
        /// Each command property creates its command once on first read and returns the same
        /// instance afterwards, so XAML bindings and code reading the property share one object.
        /// </summary>
        [AutoCommand]
        public RelayCommand LoadCommand
            => loadCommand ?? ( loadCommand = new RelayCommand( ExecuteLoadCommand ) );

        [AutoCommand]
        public RelayCommand<bool> RefreshCommand
            => refreshCommand ?? ( refreshCommand = new RelayCommand<bool>( ExecuteRefreshCommand ) );

        [AutoCommand]
        public OptionalRelayCommand<ItemViewModel> DownloadCommand
            => downloadCommand ?? ( downloadCommand = new OptionalRelayCommand<ItemViewModel>( ExecuteDownloadCommand, CanExecuteDownloadCommand ) );

        [AutoCommand]
        public RelayCommand CreateFolderCommand
            => createFolderCommand ?? ( createFolderCommand = new RelayCommand( ExecuteCreateFolderCommand, CanExecuteCreateFolderCommand ) );

        [AutoCommand]
        public RelayCommand BroadcastDeleteSelectedCommand
            => broadcastDeleteSelectedCommand ?? ( broadcastDeleteSelectedCommand = new RelayCommand( ExecuteBroadcastDeleteSelectedCommand, CanExecuteBroadcastDeleteSelectedCommand ) );

        [AutoCommand]
        public OptionalRelayCommand<ItemViewModel> DeleteSelectedCommand
            => deleteSelectedCommand ?? ( deleteSelectedCommand = new OptionalRelayCommand<ItemViewModel>( ExecuteDeleteSelectedCommand, CanExecuteDeleteSelectedCommand ) );

        [AutoCommand]
        public AsyncRelayCommand<CollectionSort> SortCommand
            => sortCommand ?? ( sortCommand = new AsyncRelayCommand<CollectionSort>( ExecuteSortCommand ) );

        [AutoCommand]
        public OptionalRelayCommand<Item> NavigateToMoveSelectedCommand
            => navigateToMoveSelectedCommand ?? ( navigateToMoveSelectedCommand = new OptionalRelayCommand<Item>( ExecuteNavigateToMoveSelectedCommand, CanExecuteNavigateToMoveSelectedCommand ) );

        [AutoCommand]
        public OptionalRelayCommand<Item> NavigateToCopySelectedCommand
            => navigateToCopySelectedCommand ?? ( navigateToCopySelectedCommand = new OptionalRelayCommand<Item>( ExecuteNavigateToCopySelectedCommand, CanExecuteNavigateToCopySelectedCommand ) );

        [AutoCommand]
        public RelayCommand CopySelectedItemsCommand
            => copySelectedItemsCommand ?? ( copySelectedItemsCommand = new RelayCommand( ExecuteCopySelectedItemsCommand, CanExecuteCopySelectedItemsCommand ) );

        [AutoCommand]
        public RelayCommand CheckOutCommand
            => checkOutCommand ?? ( checkOutCommand = new RelayCommand( ExecuteCheckOutCommand, CanExecuteCheckOutCommand ) );

        [AutoCommand]
        public RelayCommand DiscardCheckOutCommand
            => discardCheckOutCommand ?? ( discardCheckOutCommand = new RelayCommand( ExecuteDiscardCheckOutCommand, CanExecuteDiscardCheckOutCommand ) );

        [AutoCommand]
        public RelayCommand ViewSelectedDetailsCommand
            => viewSelectedDetailsCommand ?? ( viewSelectedDetailsCommand = new RelayCommand( ExecuteViewSelectedDetailsCommand, CanExecuteViewSelectedDetailsCommand ) );

        [AutoCommand]
        public RelayCommand<Folder> MoveSelectedItemsCommand
            => moveSelectedItemsCommand ?? ( moveSelectedItemsCommand = new RelayCommand<Folder>( ExecuteMoveSelectedItemsCommand, CanExecuteMoveSelectedItemsCommand ) );

        [AutoCommand]
        public OptionalRelayCommand<ItemViewModel> SendCommand
            => sendCommand ?? ( sendCommand = new OptionalRelayCommand<ItemViewModel>( ExecuteSendCommand, CanExecuteSendCommand ) );

        [AutoCommand]
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Generics are fine." )]
        public RelayCommand ToggleFavoriteSelectedCommand
            => toggleFavoriteSelectedCommand ?? ( toggleFavoriteSelectedCommand = new RelayCommand( ExecuteToggleFavoriteSelectedCommand, CanExecuteToggleFavoriteSelectedCommand ) );

        [AutoCommand]
        public RelayCommand GenerateOpenInWebLinkCommand
            => generateOpenInWebLinkCommand ?? ( generateOpenInWebLinkCommand = new RelayCommand( ExecuteGenerateOpenInWebLinkCommand, CanExecuteGenerateOpenInWebLinkCommand ) );

        [AutoCommand]
        public RelayCommand UnlinkAccountCommand
            => unlinkAccountCommand ?? ( unlinkAccountCommand = new RelayCommand( ExecuteUnlinkAccountCommand, CanExecuteUnlinkAccountCommand ) );

        [AutoCommand]
        public RelayCommand StartUnlinkAccountCommand
            => startUnlinkAccountCommand ?? ( startUnlinkAccountCommand = new RelayCommand( ExecuteStartUnlinkAccountCommand, CanExecuteStartUnlinkAccountCommand ) );

        #endregion

        #region base implementations

        /// <summary>
        /// Clears per-load state on top of the base reset; clearing lastLoadMode makes the next
        /// LoadAsync treat the folder as unloaded and fetch it again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            CredentialsAdded = false;
            CredentialMessage = null;
            MoveCommandFailed = false;
            ClearSelectionOnNavigation = true;
            lastLoadMode = null;
        }

        /// <summary>
        /// Reading the command properties here creates any missing command, so every listed command
        /// re-evaluates its CanExecute after a connection change, and a refresh then reloads the
        /// folder under the new mode.
        /// </summary>
        protected override void ConnectionChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            base.ConnectionChanged( sender, connectionChangedEventArgs );
            DownloadCommand?.RaiseCanExecuteChanged();
            SendCommand?.RaiseCanExecuteChanged();
            CreateFolderCommand?.RaiseCanExecuteChanged();
            DeleteSelectedCommand?.RaiseCanExecuteChanged();
            BroadcastDeleteSelectedCommand?.RaiseCanExecuteChanged();
            // Runs without re-evaluating the connection, since this handler already reacts to a
            // connection change; the returned task is not awaited.
            RefreshAsync().Forget();
        }

        protected override void ExecuteUploadCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.Upload.Breadcrumb );
            MessengerInstance.Send( new UploadItemMessage( Folder ) );
        }

        /// <summary>
        /// The check result carries a Reason as well as a pass/fail value; it converts to bool on
        /// return.
        /// </summary>
        protected override bool CanExecuteUploadCommand()
        {
            var res = ActionService.FolderActions.CanUpload( Folder, Capabilities );

            // For Favorites folder, enable upload button when users chose a target folder to copy to. It bypasses
            // "can upload" check, since favorites is a virtualized view.
            if( res.Reason == Reason.Favorite && Folder.IsFavorites() && SelectedItems.Count != 0 )
            {
                return true;
            }

            return res;
        }

        /// <summary>
        /// Deletes the folder itself, then clears this view model's state and navigates back, so a
        /// later visit to the same key starts from an empty, unloaded instance.
        /// </summary>
        protected override async void ExecuteDeleteCommand()
        {
            IsBusy = true;
            await ExecuteActionAsync( ActionService.FolderActions.DeleteFolderAsync( Folder ), FolderBreadcrumb.Delete ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            // Cleanup and Reset run before GoBack, so the page being left no longer holds the
            // deleted folder's data.
            Cleanup();
            Reset();
            ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
            IsBusy = false;
        }

        protected override bool CanExecuteDeleteCommand()
        {
            return ActionService.FolderActions.CanDeleteFolder( Folder );
        }

        #endregion

        /// <summary>
        /// Adds or refreshes one child in sorted position; a child already present with the same
        /// StreamID has its Item replaced instead, so duplicates by StreamID never appear.
        /// </summary>
        public void InsertChild( Item item )
        {
            // Outside the favorites folder the item is re-parented to this folder; favorites keeps
            // each item's own parent, which later move code reads as the source folder.
            if( Folder.Id != "favorites" )
            {
                item.Parent = Folder;
            }

            var existingItem = Children.FirstOrDefault( i => i.Item.StreamID == item.StreamID );
            if( existingItem != null )
            {
                existingItem.Item = item;
            }
            else
            {
                Children.InsertSorted( item.ToViewModel( Folder ), CurrentComparer );
            }
        }


        #region DownloadCommand


        /// <summary>
        /// An explicit item overrides the selection; with no item and an empty selection nothing is
        /// sent and no breadcrumb is left.
        /// </summary>
        protected virtual void ExecuteDownloadCommand( ItemViewModel item = null )
        {
            List<Item> items;
            if( item != null )
            {
                items = new List<Item> { item.Item };
            }
            else
            {
                if( !SelectedItems.Any() )
                {
                    return;
                }
                items = SelectedItems.Select( x => x.Item ).ToList();
                // Only selected items are re-parented to this folder before download; an
                // explicitly passed item keeps its existing Parent.
                foreach( var i in items )
                {
                    i.Parent = Folder;
                }
            }

            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.Download.Breadcrumb );
            // The sender is passed as a weak reference, so the message does not by itself keep
            // this view model alive.
            MessengerInstance.Send( new DownloadItemsMessage( items ) { Source = new WeakReference<SFViewModelBase>( this ) } );
        }

        protected virtual bool CanExecuteDownloadCommand( ItemViewModel item = null )
        {
            return ActionService.FolderActions.CanDownload( folder, GetSelectedItems( item?.Item ) );
        }

        #endregion

        #region SendCommand

        /// <summary>
        /// With no explicit item and no selection the folder itself becomes the single item to
        /// share, while still being passed as the context folder.
        /// </summary>
        protected virtual void ExecuteSendCommand(ItemViewModel item)
        {
            var items = GetSelectedItems( item?.Item );

            if (items.Count == 0)
            {
                items = new List<Item>{Folder};
            }

            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.Send.Breadcrumb );
            MessengerInstance.Send( new SendItemsMessage(Folder, items ) );
        }

        protected virtual bool CanExecuteSendCommand(ItemViewModel item)
        {
            var items = GetSelectedItems( item?.Item );

            return ActionService.FolderActions.CanShare( Capabilities, Folder, items );
        }

		#endregion

		#region CheckInCommand

        /// <summary>
        /// Assumes exactly one selected item, which CanExecuteCheckOutCommand requires; the item
        /// view model is updated and a completion message sent only when the action succeeded.
        /// </summary>
        [Interceptor]
		protected async void ExecuteCheckOutCommand()
        {
            IsBusy = true;
            var file = SelectedItems[0];
            var action = ActionService.CheckInActions.CheckOutAsync( file.Item as File, SupportedCheckInMode );
            var res = await ExecuteActionAsync( action, FolderBreadcrumb.CheckOut ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            // IsBusy is cleared before the success handling, so commands re-enable even when the
            // check-out failed.
            IsBusy = false;

            if( res.Success )
            {
                file.OnFileCheckedOut();
                MessengerInstance.Send( new CheckOutCompleteMessage( ( File )file.Item ) );
            }
        }

        /// <summary>
        /// Disabled while busy and unless exactly one item is selected; a selected folder reaches
        /// CanCheckOut as null because of the as-cast.
        /// </summary>
        protected bool CanExecuteCheckOutCommand()
        {
            if( IsBusy || SelectedItems.Count != 1 )
            {
                return false;
            }

            var file = SelectedItems[0].Item as File;

            return ActionService.CheckInActions.CanCheckOut( file, SupportedCheckInMode );
        }

        #endregion

        #region DiscardCheckOutCommand

        /// <summary>
        /// Mirrors check-out but uses a direct cast to File, and clears IsBusy only after the
        /// success handling has run.
        /// </summary>
        [Interceptor]
        protected async void ExecuteDiscardCheckOutCommand()
        {
            IsBusy = true;
            var file = SelectedItems[0];
            var item = ( File )file.Item;
            var action = ActionService.CheckInActions.DiscardCheckOutAsync( item , SupportedCheckInMode );
            var res = await ExecuteActionAsync( action, FolderBreadcrumb.DiscardCheckOut ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            if( res.Success )
            {
                file.OnFileCheckedIn();
                MessengerInstance.Send( new DiscardCheckOutCompleteMessage( item ) );
            }

            IsBusy = false;
        }

        protected bool CanExecuteDiscardCheckOutCommand()
        {
            if( IsBusy || SelectedItems.Count != 1 )
            {
                return false;
            }

            var file = SelectedItems[0].Item as File;

            return ActionService.CheckInActions.CanDiscardCheckOut( file, SupportedCheckInMode );
        }

        #endregion

        #region NavigateCommand

        /// <summary>
        /// App-specific items decide for themselves through CanLoad; other items need to be
        /// non-null and not hidden, with an unknown IsHidden value counting as visible.
        /// </summary>
        [Interceptor]
        protected virtual bool CanExecuteNavigateCommand( Item item )
        {
            if( item is IAppItem appItem )
            {
                return appItem.CanLoad;
            }

            return item != null && !item.IsHidden.GetValueOrDefault();
        }

        /// <summary>
        /// Folders carrying a supported bundle open an external link instead of being navigated
        /// into; when TryNavigateToBundleAsync returns false the normal breadcrumb, selection
        /// clearing and navigation follow.
        /// </summary>
        [Interceptor]
        protected virtual async void ExecuteNavigateCommand( Item item )
        {
            if( item is Folder folder && folder.Bundle != null && await TryNavigateToBundleAsync( folder ) )
            {
                return;
            }

            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.Navigate.Breadcrumb );

            if( ClearSelectionOnNavigation )
            {
                ClearSelection();
            }

            // prevent LoadCapabilities from being triggered when we nav to the folder as we're about to clobber capabilities once we know if we're capable of showing the folder or not
            item.ToViewModel( Folder ).IsLoaded = true;

            ServiceLocator.Current.GetInstance<INavigationService>().Navigate( item );
        }

        /// <summary>
        /// Maps the bundle type to an integration provider and action name; any other bundle type
        /// returns false so the caller navigates normally.
        /// </summary>
        private async Task<bool> TryNavigateToBundleAsync(Folder item)
        {
            if( item?.Bundle == null )
            {
                return false;
            }

            string integrationProvider;
            string action;
            switch(item.Bundle.BundleType.Enum)
            {
                case BundleType.ApprovalDocumentReadOnlyBundle:
                    integrationProvider = IntegrationProvider.Office365Validation.ToString();
                    action = DocumentApprovalWorkflowAction.OpenViewForBundle.ToString();
                    break;
                case BundleType.ApprovalDocumentBundle:
                    integrationProvider = IntegrationProvider.Office365Validation.ToString();
                    action = DocumentApprovalWorkflowAction.OpenDownloadForBundle.ToString();
                    break;
                case BundleType.ImageBundle:
                    integrationProvider = IntegrationProvider.Office365Filters.ToString();
                    action = Image32Action.OpenWithPlugin.ToString();
                    break;
                default:
                    return false;
            }

            IsBusy = true;

            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.RequestListLink.Breadcrumb );
            // The client is cast to its internal interface to reach Integrations; the link is
            // requested for the folder's StreamID with a fixed model type name and opened by
            // sending an OpenLinkMessage.
            await SafeActionExecute( async () =>
            {
                var integrationsClient = (IInternalMeldaRixClient)MeldaRixClient;
                var uri = integrationsClient.Integrations.GetEntityUriFromId( integrationProvider );
                var link = await integrationsClient.Integrations.Link( uri, action, item.StreamID, "MeldaRix.Api.Models.Folder" ).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                MessengerInstance.Send( new OpenLinkMessage( link ) );
            }, FolderBreadcrumb.RequestListLink ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            // Returns true once SafeActionExecute has returned, so the caller does not also
            // navigate into the folder.
            IsBusy = false;
            return true;
        }

        #endregion

        #region LoadCommand

        /// <summary>
        ///     Fetches the folder's data and notifies the View to update
        /// </summary>
        [Interceptor]
        protected virtual async void ExecuteLoadCommand()
        {
            // Reset clears lastLoadMode first, which forces LoadAsync to fetch the folder again
            // instead of reusing a loaded copy.
            Reset();
            await LoadAsync().ConfigureAwait( AppConfig.ContinueOnCapturedContext );
        }

        #endregion

        #region SortCommand

        /// <summary>
        /// Wraps Sort with the busy flag so sort-dependent UI is blocked during the reorder; Sort
        /// toggles direction when the same key is chosen again.
        /// </summary>
        [Interceptor]
        protected virtual async Task ExecuteSortCommand( CollectionSort sort )
        {
            IsBusy = true;
            await Sort( sort ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            IsBusy = false;
        }

        #endregion

        #region RefreshCommand 

        [Interceptor]
        protected virtual void ExecuteRefreshCommand( Boolean force )
        {

            RefreshAsync( true, force ).Forget();

        }

        private readonly Object refreshLockObject = new Object();
        private Boolean isRefreshing;
        /// <summary>
        /// Only one refresh runs at a time: the flag is checked and set under a lock, and a second
        /// call made while one is in progress returns a task that finishes at once without waiting
        /// for the first.
        /// </summary>
        public Task RefreshAsync(Boolean reevaluateConnectionState = false, Boolean force = false)
        {

            async Task DoRefreshAsync()
            {
                lock( refreshLockObject )
                {
                    if( isRefreshing )
                    {
                        return;
                    }
                    else
                    {
                        isRefreshing = true;
                    }

                }

                // Set by the refresh command so a manual refresh re-checks connectivity before
                // loading; ConnectionChanged passes false.
                if( reevaluateConnectionState )
                {
                    IsBusy = true;
                    AppService.ConnectionService.EvaluateConnectionState();
                    IsBusy = false;
                }

                // Marking each child and the folder unloaded makes LoadAsync take its fetch branch
                // even when the connection mode has not changed.
                foreach( var child in Children )
                {
                    child.IsLoaded = false;
                }

                IsLoaded = false;

                try
                {
                    await LoadAsync( true, forceReload: force ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
                }
                catch( Exception )
                {
                    // The flag is cleared before rethrowing so a failed refresh does not block
                    // every later refresh.
                    isRefreshing = false;
                    throw;
                }

                isRefreshing = false;

                // Sent only after a load that did not throw.
                MessengerInstance.Send( new RefreshCompleteMessage() );

            }
            return DoRefreshAsync();
            
        }

        #endregion

        #region CreateFolderCommand

        [Interceptor]
        protected virtual void ExecuteCreateFolderCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.CreateFolder.Breadcrumb );
            MessengerInstance.Send( new CreateFolderMessage( Folder ) );
        }

        protected virtual bool CanExecuteCreateFolderCommand()
        {
            return ActionService.FolderActions.CanCreateFolder( Folder, "non-empty-name" );
        }

        #endregion

        #region BroadcastDeleteSelectedCommand

        /// <summary>
        /// Only announces that the selected items are about to be deleted; nothing is removed here.
        /// </summary>
        [Interceptor]
        public virtual void ExecuteBroadcastDeleteSelectedCommand()
        {
            MessengerInstance.Send( new ItemsDeleteStartMessage( SelectedItems ) );
        }

        protected virtual bool CanExecuteBroadcastDeleteSelectedCommand()
        {
            return !IsBusy && ActionService.FolderActions.CanDeleteChildItems( Folder, SelectedItems.Select( i => i.Item ) );
        }

        #endregion

        #region DeleteSelectedCommand

        /// <summary>
        /// Deletes either the passed item or the whole selection and then removes from
        /// SelectedItems and Children only the items the action reports as deleted.
        /// </summary>
        [Interceptor]
        public virtual async void ExecuteDeleteSelectedCommand( ItemViewModel item )
        {
            IsBusy = true;
            Dictionary<string, ItemViewModel> correspondingViewModels;
            if( item != null )
            {
                // Maps item id to its view model so returned items can be matched back;
                // ToDictionary throws if two selected items share an Id.
                correspondingViewModels = new Dictionary<string, ItemViewModel> { { item.Item.Id, item } };
            }
            else
            {
                correspondingViewModels = SelectedItems.ToDictionary( i => i.Item.Id );
            }

            var items = GetSelectedItems( item?.Item );
            var deleteItemCount = items.Count;
            var result = await ActionService
                .FolderActions.DeleteChildItemsAsync( Folder, items, capabilities : Capabilities)
                .ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            HandleActionResult( result.Exception, FolderBreadcrumb.DeleteSelected );

            foreach( var itemToDelete in result.Result )
            {
                SelectedItems.Remove( correspondingViewModels[itemToDelete.Id] );
                Children.Remove( correspondingViewModels[itemToDelete.Id] );
            }

            // The completion message and toast appear only when every requested item was deleted;
            // for example deleting three items of which two succeed removes those two rows but
            // sends neither.
            if( result.Result.Count == deleteItemCount )
            {
                MessengerInstance.Send( new ItemsDeleteCompleteMessage( result.Result ) );
                if( result.Result.Count == 1 )
                {
                    // Exactly one deleted item gets the singular toast and more than one the
                    // plural; an empty request deletes nothing and shows no toast.
                    Messenger.Current.Send( new ToastMessage( ViewModelResources.Current.Toast_ItemDeletedSuccessfully ) );
                }
                else if( result.Result.Count > 1 )
                {
                    Messenger.Current.Send( new ToastMessage( ViewModelResources.Current.Toast_ItemsDeletedSuccessfully ) );
                }
            }

            IsBusy = false;
        }

        protected virtual bool CanExecuteDeleteSelectedCommand( ItemViewModel item )
        {
            return !IsBusy && ActionService.FolderActions.CanDeleteChildItems( Folder, GetSelectedItems( item?.Item ) );
        }
        

        #endregion

        #region NavigateToMoveFolder

        /// <summary>
        /// Starts a move flow by publishing the items and this view model as Parent; the actual
        /// move runs later through MoveItemsToAsync or MoveSelectedItemsCommand.
        /// </summary>
        [Interceptor]
        protected virtual void ExecuteNavigateToMoveSelectedCommand( Item item )
        {
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.NavigateToMoveSelection.Breadcrumb );
            var message = new MoveItemsStartMessage
            {
                ItemsToMove = GetSelectedItems(item),
                Parent = this
            };

            MessengerInstance.Send( message );
        }

        protected virtual bool CanExecuteNavigateToMoveSelectedCommand(Item item)
        {
            var selection = GetSelectedItems( item );
            return ActionService.FolderActions.CanMove( Capabilities, Folder, selection.ToList() );
        }
        #endregion

        #region NavigateToCopyFolder

        protected virtual void ExecuteNavigateToCopySelectedCommand( Item item )
        {
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.NavigateToCopySelection.Breadcrumb );
            var message = new CopyItemsStartMessage
            {
                ItemsToCopy = GetSelectedItems(item),
                Parent = this
            };

            MessengerInstance.Send( message );
        }

        protected virtual bool CanExecuteNavigateToCopySelectedCommand( Item item )
        {
            return ActionService.ItemActions.CanCopy( GetSelectedItems( item ) );
        }

        #endregion

        /// <summary>
        /// A non-null argument wins and is wrapped in a fixed-size one-element array; otherwise the
        /// current selection's items are copied into a new list.
        /// </summary>
        protected IList<Item> GetSelectedItems(Item overridden)
        {
            return overridden != null ? new[] {overridden} : SelectedItems.Select( i => i.Item ).ToList();
        }

        #region ViewSelectedDetailsCommand

        /// <summary>
        /// Relies on CanExecute allowing exactly one selection; marking the item loaded before
        /// navigating to its details page mirrors the folder navigation path.
        /// </summary>
        [Interceptor]
        protected virtual void ExecuteViewSelectedDetailsCommand()
        {
            var item = SelectedItems.First();
            item.IsLoaded = true;
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate( item.Item, "details" );
        }

        /// <summary>
        /// Enabled only for a single selected item that has an Id, is not a file box and is not a
        /// connector group id.
        /// </summary>
        protected virtual bool CanExecuteViewSelectedDetailsCommand()
        {
            return SelectedItems.Count == 1 &&
                !SelectedItems[0].Item.IsFileBox() &&
                SelectedItems[0].Item?.Id != null &&
                !CoreUtils.IsConnectorGroup( SelectedItems[0].Item.Id );
        }

		#endregion

		#region ToggleFavoriteSelectedCommand

		/// <summary>
		/// Raises IsFavorite on the item whether or not the toggle succeeded, so the view re-reads
		/// the current value; the message goes out only on success with the returned item.
		/// </summary>
		[Interceptor]
        protected virtual async void ExecuteToggleFavoriteSelectedCommand()
        {
            IsBusy = true;

            var item = SelectedItems.First();
            var res = await ActionService.FolderActions.ToggleFavoriteAsync( item.Item ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            item.OnPropertyChanged( nameof( item.IsFavorite ) );
            IsBusy = false;

            if( res.Success )
            {
                MessengerInstance.Send( new ToggleFavoriteMessage( res.Result ) );
            }
        }

        [Interceptor]
        protected virtual bool CanExecuteToggleFavoriteSelectedCommand()
        {
            return !IsBusy && SelectedItems.Count == 1 && ActionService.FolderActions.CanToggleFavorite( Capabilities, SelectedItems[0].Item );
        }

		#endregion

		#region GenerateOpenInWebLinkCommand

		/// <summary>
		/// One selected item is linked on its own; with zero or several selected the current folder
		/// is used instead.
		/// </summary>
		private Item GetOpenInWebItem()
        {
            return SelectedItems.Count == 1 ? SelectedItems[0].Item : Folder;
        }

        [Interceptor]
        protected bool CanExecuteGenerateOpenInWebLinkCommand()
        {
            return !IsBusy && ActionService.ItemActions.CanGetWebAppLink( GetOpenInWebItem() );
        }

        [Interceptor]
        protected async void ExecuteGenerateOpenInWebLinkCommand()
        {
            IsBusy = true;
            ReportingService.SendEvent( EventAction.GetOpenInMeldaRix() );

            var getWebAppLinkAction = ActionService.ItemActions.GetWebAppLinkAsync( GetOpenInWebItem() );
            var webLinkResult = await ExecuteActionAsync( getWebAppLinkAction, FolderBreadcrumb.GetWebAppLink ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            IsBusy = false;
            if( webLinkResult.Success )
            {
                MessengerInstance.Send( new OpenInWebMessage( webLinkResult.Result.Uri ) );
            }
        }

		#endregion

		#region MoveSelectedItemsCommand

		/// <summary>
		/// Moves the current selection into destination, or into this folder when destination is
		/// null.
		/// </summary>
		[Interceptor]
        protected virtual async void ExecuteMoveSelectedItemsCommand( Folder destination )
        {
            await MoveItemsToAsync( SelectedItems.Select( i => i.Item ), destination ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
        }

        [Interceptor]
        protected virtual bool CanExecuteMoveSelectedItemsCommand( Folder destination )
        {
            return !IsBusy && CanMoveItems( SelectedItems.Select( i => i.Item ), destination );
        }

        /// <summary>
        /// Returns false for an empty list; otherwise judges the whole batch by the first item's
        /// capabilities and parent, with destination defaulting to this folder.
        /// </summary>
        public ActionCheck CanMoveItems( IEnumerable<Item> items, Folder destination = null )
        {
            var list = items.ToList();
            if( list.Count == 0 )
            {
                return false;
            }

            return ActionService.FolderActions.CanMove( CapabilityFactory.GetInstance( AppService, list[0] ), list[0].Parent as Folder, list, destination ?? Folder );
        }

        /// <summary>
        /// Returns an empty list for null or empty input without calling the action; otherwise
        /// moves, then updates any registered view models of the source and destination folders.
        /// </summary>
        public async Task<List<MovedItemPair>> MoveItemsToAsync( IEnumerable<Item> items, Folder destination = null )
        {
            if( items == null )
            {
                return new List<MovedItemPair>();
            }

            var itemsList = items.ToList();
            if( itemsList.Count == 0 )
            {
                return new List<MovedItemPair>();
            }

            destination = destination ?? Folder;

            // The source folder is taken from the first item's Parent, so all items are assumed to
            // share one parent; InsertChild keeps the real parent for favorites items, which is
            // what this cast relies on.
            var sourceFolder = ( Folder )itemsList[0].Parent;
            var result = await InnerMove( itemsList, sourceFolder, destination ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            FolderViewModel source;
            FolderViewModel destinationVM;
            // Either lookup may find nothing when that folder has no live view model; MoveComplete
            // then skips that side.
            ViewModelLocator.Current.TryGetFolderViewModel( sourceFolder.GetObjectUri(), out source );
            ViewModelLocator.Current.TryGetFolderViewModel( destination.GetObjectUri(), out destinationVM );

            //update the viewmodels accordingly
            MoveComplete( result.ItemsMoved, source, destinationVM );

            return result.ItemsMoved;
        }

        /// <summary>
        /// Wraps the move action with IsBusy, substitutes an empty completion message when the
        /// action returned none, records failure in MoveCommandFailed and always publishes the
        /// message.
        /// </summary>
        private async Task<MoveItemsCompleteMessage> InnerMove( IEnumerable<Item> items, Folder source, Folder destination )
        {
            IsBusy = true;
            var result = await ExecuteActionAsync( ActionService.FolderActions.MoveAsync( source, destination, items ), MoveItemsBreadcrumb.MoveSelected ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            var resultMessage = result.Result ?? new MoveItemsCompleteMessage();
            MoveCommandFailed = resultMessage.Result != MoveItemsCompleteResult.Success;
            IsBusy = false;
            MessengerInstance.Send( resultMessage );
            return resultMessage;
        }

        /// <summary>
        /// For each moved pair the source item object is removed from the source list, rewritten
        /// with the moved copy's name, stream id, path and expiry, re-parented and inserted into
        /// the destination.
        /// </summary>
        private void MoveComplete( List<MovedItemPair> items, FolderViewModel source = null, FolderViewModel destination = null )
        {
            if( items.IsNullOrEmpty() )
            {
                return;
            }

            foreach( var movedItem in items )
            {
                var newItem = movedItem.SourceItem;

                // Favorites keeps moved items listed, since it shows items whose real parent lies
                // elsewhere; because the same Item object is mutated below, that listing then
                // points at the new location.
                if( source?.Folder != null && !source.Folder.IsFavorites() )
                {
                    source.Children.RemoveAll( i => i.Item.Id == newItem.Id );
                }

                if( destination != null )
                {
                    newItem.Name = movedItem.MovedItem.Name;
                    newItem.Parent = destination.Folder;
                    newItem.StreamID = movedItem.MovedItem.StreamID;
                    newItem.Path = movedItem.MovedItem.Path;
                    newItem.ExpirationDate = movedItem.MovedItem.ExpirationDate;
                    destination.InsertChild( newItem );
                }
            }
        }

        #endregion

        #region CopySelectedItemsCommand

        /// <summary>
        /// Copy availability includes the busy check inside CanCopyItems.
        /// </summary>
        protected virtual bool CanExecuteCopySelectedItemsCommand()
        {
            return CanCopyItems( SelectedItems.Select( i => i.Item ) );
        }

        protected virtual void ExecuteCopySelectedItemsCommand()
        {
            CopyItemsAsync( SelectedItems.Select( i => i.Item ) ).Forget();
        }

        public ActionCheck CanCopyItems( IEnumerable<Item> items, Folder destination = null )
        {
            return !IsBusy && ActionService.ItemActions.CanCopy( items.ToList(), destination );
        }

        /// <summary>
        /// Copies into destination or, when null, into this folder; returned copies are inserted
        /// into the destination's view model if one is registered, and a completion message with
        /// the full result is always sent.
        /// </summary>
        public async Task CopyItemsAsync( IEnumerable<Item> items, Folder destination = null )
        {
            destination = destination ?? Folder;

            IsBusy = true;
            var result = await ExecuteActionAsync( ActionService.ItemActions.CopyItemsAsync( items.ToList(), destination ), FolderBreadcrumb.Copy ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            if( !result.Result.IsNullOrEmpty() )
            {
                FolderViewModel destinationVm;
                // Copying within the current folder inserts into this instance directly instead of
                // looking it up.
                if( destination == Folder )
                {
                    destinationVm = this;
                }
                else
                {
                    ViewModelLocator.Current.TryGetFolderViewModel( destination.GetObjectUri(), out destinationVm );
                }

                if( destinationVm != null )
                {
                    foreach( var item in result.Result )
                    {
                        destinationVm.InsertChild( item );
                    }
                }
            }
            IsBusy = false;
            MessengerInstance.Send( new CopyItemsCompleteMessage( destination, result ) );
        }

        #endregion

        #region UnlinkAccountCommand

        /// <summary>
        /// The selected item may not be a folder, in which case null is passed to the unlink
        /// action; the completion message is sent whatever the outcome.
        /// </summary>
        protected virtual async void ExecuteUnlinkAccountCommand()
        {
            var folder = SelectedItems.FirstOrDefault()?.Item as Folder;

            IsBusy = true;
            await ExecuteActionAsync( ActionService.PersonalCloudActions.UnlinkAccountAsync( folder ), FolderBreadcrumb.UnlinkAccount ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            IsBusy = false;

            MessengerInstance.Send( new UnlinkCompleteMessage( folder ) );
        }

        protected virtual bool CanExecuteUnlinkAccountCommand()
        {
            if( SelectedItems.Count != 1 )
            {
                return false;
            }

            var folder = SelectedItems.FirstOrDefault()?.Item as Folder;

            return !IsBusy && ActionService.PersonalCloudActions.CanUnlinkAccount( folder );
        }

        #endregion

        #region StartUnlinkAccountCommand

        /// <summary>
        /// Only folders with a redirection URI start the flow; the target is probed with a request
        /// marked as expected to throw, any exception is swallowed, and the message reports whether
        /// the target could be read.
        /// </summary>
        protected virtual async void ExecuteStartUnlinkAccountCommand()
        {
            var folder = ( Folder )SelectedItems[0].Item;

            if( folder?.Redirection?.Uri != null )
            {
                IsBusy = true;

                Item redirectionFolder = null;
                try
                {
                    redirectionFolder = await MeldaRixClient.Items.Get( folder.Redirection.Uri ).WithMetadata( new QueryMetadata { IsExpectedToThrow = true } ).ExecuteAsync().ConfigureAwait( AppConfig.ContinueOnCapturedContext );
                }
                catch( Exception ) { }

                IsBusy = false;

                MessengerInstance.Send( new UnlinkAccountStartMessage( folder, redirectionFolder != null ) );
            }
        }

        /// <summary>
        /// Uses the same single-selection and CanUnlinkAccount rule as the unlink command itself.
        /// </summary>
        protected virtual bool CanExecuteStartUnlinkAccountCommand()
        {
            if( SelectedItems.Count != 1 )
            {
                return false;
            }

            var folder = SelectedItems.FirstOrDefault()?.Item as Folder;

            return !IsBusy && ActionService.PersonalCloudActions.CanUnlinkAccount( folder );
        }

        #endregion

        #region Folder/API methods

        /// <summary>
        /// Builds the folder from local data: the id parsed from FolderUrl fetches the folder and
        /// its children from the item service, and each child goes through InsertChild so it lands
        /// sorted and de-duplicated.
        /// </summary>
        public virtual async Task LoadOfflineDataAsync()
        {
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.LoadOffline.Breadcrumb );
            IsBusy = true;
            IsLoaded = false;

            // Delete -> Navigate to Parent cannot access api folder object and must query from db, so this uses uri
            var uri = CoreUtils.ParseIdFromUri( FolderUrl.ToString() );
            // Assigning a non-null Folder already sets IsLoaded to true through the setter; it is
            // set again after the children are in.
            Folder = ( Folder )await AppService.ItemService.GetAsync( uri ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            // When nothing is stored locally the method stops with IsBusy cleared and IsLoaded
            // left false by the null assignment.
            if( folder == null )
            {
                IsBusy = false;
                return;
            }
            
            await LoadCapabilities(true).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            var children = await AppService.ItemService.GetChildrenAsync( uri ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            foreach( var child in children.Feed )
            {
                InsertChild( child );
            }

            IsLoaded = true;
            IsBusy = false;
        }

        /// <summary>
        /// Fetches the folder only when it is not loaded or missing, then always reloads
        /// capabilities, derives the check-in mode and re-syncs Children from Folder.Children, so
        /// repeated calls with an unchanged mode skip the network fetch.
        /// </summary>
        [Interceptor]
        public virtual async Task LoadAsync( bool useCurrentSort = true,bool onlyLoadChildFolders = false, bool forceReload = false)
        {
            var loadMode = GetCurrentLoadMode();
            var lastMode = lastLoadMode;

            // A first load or a change between online and offline forces a refetch by clearing
            // IsLoaded.
            if( lastMode != loadMode ||
                lastMode == null )
            {
                IsLoaded = false;
            }

            lastLoadMode = loadMode;

            IsBusy = true;

            // The fetcher also exposes the credential status after a fetch, which is read whether
            // the fetch succeeded or threw.
            var fetcher = FolderFetcher.Create( AppService, FolderUrl, CredentialsAdded );
            try
            {
                if( !IsLoaded || Folder == null )
                {
                    var fetchedFolder = await fetcher.FetchAsync( Folder, onlyLoadChildFolders ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
                    // When the fetcher returns the same instance the setter is bypassed and a
                    // Folder change is raised directly, so command state and bindings refresh
                    // anyway.
                    if( fetchedFolder != Folder )
                    {
                        Folder = fetchedFolder;
                    }
                    else
                    {
                        RaisePropertyChanged( nameof( Folder ) );
                    }

                    // The URL checks below only run for a non-top parent while online, or while
                    // offline if LoadWhenOffline allows; they report a handled exception and let
                    // the load continue.
                    var shouldLoadWhileOffline = loadMode == LoadMode.Offline && LoadWhenOffline();
                    if( Folder.Parent != null &&
                        Folder.Parent.Id != "top" &&
                        ( loadMode == LoadMode.Online || shouldLoadWhileOffline ) )
                    {
                        if( Folder.Parent.url == null )
                        {
                            var exception = new ItemUrlNullException( "Folder.Parent.url is null in ViewModels.LoadAsync" );
                            AppService.ReportingService.HandledException( exception, false,
                                                                          new Dictionary<string, string>
                                                                          {
                                                                              {
                                                                                  "Account",
                                                                                  Folder.Parent.Account?.Id ?? "null"
                                                                                  },
                                                                              {
                                                                                  "Passed In FolderUrl", FolderUrl.ToString() ?? "null"
                                                                                  },
                                                                              {
                                                                                  "Folder StreamId", Folder.StreamID
                                                                                  },
                                                                              {
                                                                                  "Folder.Url", Folder.url?.ToString() ?? "null"
                                                                                  },
                                                                              {
                                                                                  "Parent Folder StreamId", Folder.Parent.StreamID ?? "null"
                                                                                  }
                                                                          } );
                        }

                        if( Folder.url == null )
                        {
                            var exception = new ItemUrlNullException( "Folder.url is null in ViewModels.LoadAsync" );
                            AppService.ReportingService.HandledException( exception, false,
                                                                          new Dictionary<string, string>
                                                                          {
                                                                              {
                                                                                  "Account",
                                                                                  Folder.Account?.Id ?? "null"
                                                                                  },
                                                                              {
                                                                                  "Passed In FolderUrl", FolderUrl.ToString() ?? "null"
                                                                                  },
                                                                              {
                                                                                  "Parent Folder.Url", Folder.Parent?.url?.ToString() ?? "null"
                                                                                  },
                                                                              {
                                                                                  "Folder StreamId", Folder.StreamID
                                                                                  }
                                                                          } );
                        }
                    }

                    SetCredentialMessage( fetcher.CredentialMessage );
                }
            }
            catch( Exception e )
            {
                // A 404 from the API means the folder no longer exists, which is handled as a
                // deletion instead of an error.
                var apiEx = ( e as ODataException );
                if( apiEx != null && apiEx.Code == HttpStatusCode.NotFound )
                {
                    OnFolderDeleted(apiEx.Message);
                }
                else
                {
                    if( !e.IsIgnorableException() )
                    {
                        AppService.ReportingService.HandledException( e );
                    }

                    // After an authentication failure the folder's children are emptied, so the
                    // later sync clears the visible list.
                    if( e is WebAuthenticationException && Folder != null )
                    {
                        Folder.Children = new List<Item>();
                    }

                    SetCredentialMessage( fetcher.CredentialMessage );

                    // A generic error is shown only when there is no credential status or it is
                    // unchanged; a credential prompt or result takes its place otherwise.
                    if( CredentialMessage == null || CredentialMessage.Status == CredentialStatus.Unchanged )
                    {
                        MessengerInstance.Send( new ErrorMessage( FolderBreadcrumb.Load.ToException( e ), FolderBreadcrumb.Load.Breadcrumb, this ) );
                    }
                }
            }

            // Capabilities are always reloaded, even after a failed fetch; with no folder url they
            // fall back to FolderUrl.
            await LoadCapabilities(true).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            SupportedCheckInMode = ActionService.CheckInActions.GetSupportedCheckInMode( Capabilities, Folder );

            if( Folder != null )
            {
                DisplayName = Folder.Name;
                if( Folder.Children != null )
                {
                    // Materialising into a List lets the next step sort it in place through the
                    // cast.
                    Folder.Children = Folder.Children.ToList();
                    if( !string.Equals( Folder.Id, "top", StringComparison.OrdinalIgnoreCase ) &&
                        !string.Equals( Folder.Id, "favorites", StringComparison.OrdinalIgnoreCase ) )
                    {
                        // Preloaded Getchildren RPH will set the appropriate sorting, so don't bother.
                        (( List<Item> )Folder.Children).Sort( CurrentItemComparer );
                    }

                    // Passes forceReload through so the sync can treat every child as changed
                    // instead of reusing equal ones.
                    await UpdateChildrenAsync( Folder.Children, forceReload ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
                }

                IsLoaded = true;
            }
            else
            {
                IsLoaded = false;
            }
            // Credentials only affect the one fetch they were added for, so the flag is cleared
            // after each load.
            CredentialsAdded = false;
            IsBusy = false;
        }

        /// <summary>
        /// The message is stored even when null; it is broadcast unless it is null or reports a
        /// cancel.
        /// </summary>
        private void SetCredentialMessage( CredentialStatusMessage message )
        {
            CredentialMessage = message;

            if( CredentialMessage != null &&
                CredentialMessage.Status != CredentialStatus.Canceled )
            {
                MessengerInstance.Send( CredentialMessage );
            }
        }

        /// <summary>
        /// Logs the folder's stream id with the server message and lets subscribers react to the
        /// deleted folder.
        /// </summary>
        protected virtual void OnFolderDeleted(String errorMessage)
        {
            AppService.LoggingService.Warn(
                $"Current Folder Probably Deleted: {Folder?.StreamID}.  Actual Message:  {errorMessage}" );

            MessengerInstance.Send( new FolderDeletedMessage( this ) );
        }

        /// <summary>
        /// Brings Children into line with newChildren on the dispatcher, unregisters view models
        /// that dropped out, then re-parents every child and loads its capabilities one at a time.
        /// </summary>
        private async Task UpdateChildrenAsync( IEnumerable<Item> newChildren, Boolean forceReload)
        {
            if( CustomChildrenTransform != null )
            {
                // The transform result is materialised once so SyncWith does not re-run it during
                // enumeration.
                newChildren = CustomChildrenTransform( newChildren ).ToList();
            }

            // Detaching the handler avoids reassigning Folder.Children and rewriting paths for
            // every single insert or removal during the bulk sync.
            Children.CollectionChanged -= Children_CollectionChanged;

            await GetDispatcher().RunAsync(() =>
            {
                Children.Lock(() =>
                {
                    // With forceReload no ItemEqualityComparer is supplied to SyncWith, otherwise
                    // the default one is.
                    using( var enumerator = Children.SyncWith( newChildren, i => i.Item,
                                                               j => j.ToViewModel(Folder), forceReload ? null : ItemEqualityComparer.Default ).GetEnumerator() )
                    {
                        while( enumerator.MoveNext() )
                        {
                            var child = enumerator.Current;
                            // A yielded view model with no item, or whose StreamID no longer
                            // appears in Children, is removed from the locator's registry.
                            if( child.Item == null || Children.All( i => i.Item.StreamID != child.Item.StreamID ) )
                            {
                                ViewModelLocator.Current.UnregisterItemViewModel( child.Key );
                            }
                        }
                    }
                });
            }).ConfigureAwait( AppConfig.ContinueOnCapturedContext );

            // After reattaching, one call with null arguments mirrors the list into
            // Folder.Children and, for connector folders, updates the path of every child, because
            // null args leave NewItems empty.
            Children.CollectionChanged += Children_CollectionChanged;
            Children_CollectionChanged( null, null );

            // Iterates a snapshot instead of the live collection, since awaiting capability loads
            // lets other code change Children meanwhile.
            foreach( var child in Children.Snapshot() )
            {
                if( child.Item == null )
                {
                    continue;
                }

                child.Item.Parent = Folder;
                await child.LoadCapabilities().ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            }
        }

        /// <summary>
        /// Skips the reload when capabilities are already loaded unless forced; every call that
        /// does not skip replaces Capabilities with a new instance before loading it.
        /// </summary>
        public async Task LoadCapabilities( bool forceLoad = false )
        {
            if(!forceLoad &&
               Capabilities != null &&
               Capabilities.IsLoaded )
            {
               return;
            }

            // Virtual favorites folder's capabilities fail because it stops at client validation for
            // favorite folders. Use capability referencing base folder
            if( Folder?.url == null )
            {
                Capabilities = CapabilityFactory.GetInstance( AppService, FolderUrl );
            }
            else
            {
                Capabilities = CapabilityFactory.GetInstance( AppService, Folder );
            }
            
            await Capabilities.LoadAsync().ConfigureAwait( AppConfig.ContinueOnCapturedContext );
        }

        #endregion

        #region CanceledCredentials

        /// <summary>
        /// Clears the credentials flag; the aborted finish event is sent only when a link timing
        /// was actually running and got stopped.
        /// </summary>
        public void CanceledCredentials()
        {
            CredentialsAdded = false;

            if( AppService.ReportingService.StopAndSendTiming( EventTiming.GetConnectorAccountLinkTiming( EventResult.Aborted ) ) != null )
            {
                AppService.ReportingService.SendEvent( EventAction.GetConnectorAccountLinkFinish( EventResult.Aborted ) );
            }
        }

        #endregion

        /// <summary>
        /// Sends at most one top-folder analytics event: the user's home folder first, then the
        /// all-shared folder, then favorites; other folders send nothing.
        /// </summary>
        public void OnNavigatedTo()
        {
            if( Folder.Info != null )
            {
                if( Folder.Info.IsMyHomeFolder.GetValueOrDefault() )
                {
                    ReportingService.SendEvent( EventAction.GetTopFolderEvent( TopFolderType.MyFiles ) );
                    return;
                }
            }

            if( "allshared".Equals( Folder.Id, StringComparison.OrdinalIgnoreCase ) )
            {
                ReportingService.SendEvent( EventAction.GetTopFolderEvent( TopFolderType.AllShared ) );
                return;
            }

            if( "favorites".Equals( Folder.Id, StringComparison.OrdinalIgnoreCase ) )
            {
                ReportingService.SendEvent( EventAction.GetTopFolderEvent( TopFolderType.Favorites ) );
            }
        }
        /// <summary>
        /// Sets key and direction explicitly, unlike Sort which toggles; each setter rebuilds the
        /// comparers, and the reorder runs on a pool thread only when there are children.
        /// </summary>
        public async Task SortWithDirection(CollectionSort sort, Boolean ascending)
        {
            IsBusy = true;
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.Sort.Breadcrumb );
            CurrentSort = sort;
            SortAscending = ascending;

            if(Children.Count > 0)
            {
                await Task.Run( () => SortChildren() ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
            }

            IsBusy = false;
        }

        /// <summary>
        /// Unless reSort is set, choosing the current key flips the direction and choosing a new
        /// key resets to ascending; for example Name ascending then Name again gives descending,
        /// then Date gives Date ascending. With reSort the current settings are reapplied.
        /// </summary>
        [Interceptor]
        public virtual async Task Sort( CollectionSort sort, Boolean reSort = false )
        {
            if(!reSort)
            {

                if( sort == CurrentSort )
                {
                    SortAscending = !SortAscending;
                }
                else
                {
                    SortAscending = true;
                }

                CurrentSort = sort;
            }

            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.Sort.Breadcrumb );

            // Exceptions from the reorder are caught and dropped, so the sort command always
            // completes.
            try
            {
                if(Children.Count > 0)
                {
                    await Task.Run( () => SortChildren() ).ConfigureAwait( AppConfig.ContinueOnCapturedContext );
				}

			}
            catch( Exception)
            {
			}
		}

        /// <summary>
        /// The top-level folder keeps its order; other folders copy the children, sort the copy
        /// with CurrentComparer, replace the whole range and then send a reset event on the UI
        /// thread so the view redraws.
        /// </summary>
        [Interceptor]
        protected virtual void SortChildren()
        {
            if( !Folder.Id.Equals( "top", StringComparison.OrdinalIgnoreCase ) )
            {
                var children = new List<ItemViewModel>( Children );
                children.QuickSort( CurrentComparer );
                Children.ReplaceRange( children, false );
                GetDispatcher().CheckBeginInvokeOnUI( () => Children.SendResetEvent() );
            }
        }

        /// <summary>
        /// Clearing the selection fires SelectedItems_CollectionChanged, which re-queries the
        /// selection-based commands.
        /// </summary>
        protected virtual void ClearSelection()
        {
            AppService.ReportingService.LeaveBreadcrumb( FolderBreadcrumb.ClearSelection.Breadcrumb );
            SelectedItems.Clear();
        }

        /// <summary>
        /// Subclasses can return false to skip the parent and folder URL reporting in LoadAsync
        /// while offline.
        /// </summary>
        protected virtual Boolean LoadWhenOffline()
        {
            return true;
        }

        /// <summary>
        /// Keeps Folder.Children as a deferred projection of the visible children, so it reflects
        /// the current list each time it is enumerated until LoadAsync materialises it again.
        /// </summary>
        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if( Folder == null )
            {
                return;
            }

            Folder.Children = Children.Select( i => i.Item );

            // Removals need only the mirroring above; path updates apply to added or reset
            // content.
            if( e != null &&
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove )
            {
                return;
            }

            var contextFolder = Folder;
            if( CoreUtils.IsConnectorItem( contextFolder ) )
            {
                var changedViewModels = e?.NewItems?.Cast<ItemViewModel>();

                // NotifyCollectionChanged is terribly broken in Xamarin Forms, so if NewItems isn't set, fallback to
                // updating everything (At current scale)
                if( changedViewModels == null )
                {
                    changedViewModels = Children.Snapshot();
                }

                var path = CoreUtils.GetPathOfItem( Folder );

                // Update all added item paths with their parent folder path since connector folders don't update the child item as
                // even though they might come from two entirely differnet systems
                foreach( var vm in changedViewModels )
                {
                    // Every affected child gets the same combined path; for example a Folder.Path
                    // of "root" and a computed path of "Docs" give "root/Docs".
                    vm.Item.Path = $"{Folder.Path}/{path}";
                }
            }
        }

        /// <summary>
        /// Reads each command through its property, so this also creates any command not yet bound.
        /// </summary>
        private void SelectedItems_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            BroadcastDeleteSelectedCommand?.RaiseCanExecuteChanged();
            DeleteSelectedCommand?.RaiseCanExecuteChanged();
            NavigateToMoveSelectedCommand?.RaiseCanExecuteChanged();
            SendCommand?.RaiseCanExecuteChanged();
            ViewSelectedDetailsCommand?.RaiseCanExecuteChanged();
            DownloadCommand?.RaiseCanExecuteChanged();
            ToggleFavoriteSelectedCommand?.RaiseCanExecuteChanged();
            CheckOutCommand?.RaiseCanExecuteChanged();
            DiscardCheckOutCommand?.RaiseCanExecuteChanged();
            UnlinkAccountCommand?.RaiseCanExecuteChanged();
            StartUnlinkAccountCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Check-in requires exactly one selected app file and capabilities that support check-out;
        /// an unknown checked-out-by-me flag is treated as true.
        /// </summary>
        public Boolean CanCheckIn()
        {
            if( SelectedItems.Count != 1 )
            {
                return false;
            }

            var selectedFile = SelectedItems[ 0 ].Item as AppFile;

            return Capabilities.SupportsCheckOut() && selectedFile != null && ( selectedFile.IsCheckedOutByCurrentUser ?? true );
        }

        #region SharedMethods

        /// <summary>
        /// The mode used both by IsStale and by LoadAsync to decide when a cached load is no longer
        /// valid.
        /// </summary>
        private LoadMode GetCurrentLoadMode()
        {
            return AppService.ConnectionService.IsConnected() ? LoadMode.Online : LoadMode.Offline;
        }

        #endregion
        
        /// <summary>
        /// Subscribes this instance to folder-creation results so a folder created here appears
        /// without a reload.
        /// </summary>
        protected override void RegisterMessages()
        {
            MessengerInstance.Register<CreateFolderCompleteMessage>( this, HandleCreateFolderComplete );
        }

        /// <summary>
        /// Acts only when the new folder's parent equals this Folder and no child already has its
        /// StreamID; capabilities load before insertion, and the insert runs under the collection
        /// lock.
        /// </summary>
        private async void HandleCreateFolderComplete(CreateFolderCompleteMessage msg)
        {
            if( msg.Parent == Folder )
            {
                var newFolder = msg.Folder;

                if( !Children.Any( i => i.Item?.StreamID == newFolder.StreamID ) )
                {
                    var folderVM = newFolder.ToViewModel( Folder );
                    await folderVM.LoadCapabilities().ConfigureAwait( AppConfig.ContinueOnCapturedContext );
                    Children.Lock(() =>
                    {
                        Children.InsertSorted(folderVM, CurrentComparer);
                    });
                }
            }
        }

        /// <summary>
        /// Finds the renamed row by the old StreamID and any row already holding the new StreamID,
        /// then copies the new identity onto the old item.
        /// </summary>
        public virtual void HandleRenameCompleteMessage( RenameCompleteMessage message )
        {
            var oldItem = Children.FirstOrDefault( i => i.Item.StreamID == message.OldItem.StreamID );
            // Taken from the old item before its fields are overwritten, so the old registration
            // can still be removed below.
            var oldId = message.OldItem.GetObjectUri().ToString();
            var newItem = Children.FirstOrDefault( i => i.Item.StreamID == message.NewItem.StreamID );
            if( oldItem == null )
            {
                return;
            }

            oldItem.Item.Name = message.NewItem.Name;
            oldItem.Item.FileName = message.NewItem.FileName;
            oldItem.Item.Id = message.NewItem.Id;
            oldItem.Item.StreamID = message.NewItem.StreamID;
            oldItem.Item.url = message.NewItem.url;
            // Same row means the StreamID did not change: only a Name notification is raised, and
            // the method returns before unregistering, so the registration stays.
            if( oldItem == newItem )
            {
                ( oldItem.Item as IAutoNotifier )?.OnPropertyChanged( nameof( oldItem.Item.Name ) );
                return;
            }
            else if( newItem != null )
            {
                // When another row already holds the new StreamID the old row is dropped and the
                // surviving row is marked as having multiple versions if it is a file.
                newItem.Item.HasMultipleVersions = newItem.Item as File != null;
                Children.Lock(() =>
                {
                    Children.Remove(oldItem);
                });
            }
            else
            {
                // A new child added because ex. a file was slated for recursive cleanup and was renamed. It was nav'd to but the folderVM isn't in the
                // list of children/cached anymore, so there is no oldItem to locate.
                var child = ViewModelLocator.Current.GetItemViewModel( oldItem.Item );
                child.IsLoaded = true;
                child.AccessControls = oldItem.AccessControls;
                child.Item = oldItem.Item;
                child.Capabilities = oldItem.Capabilities;
                child.LoadCapabilities().Forget();
                child.Description = oldItem.Description;
                Children.Lock(() =>
                {
                    Children.Remove(oldItem);
                    Children.InsertSorted(child, CurrentComparer);
                });
            }

            // Removes the item view model registered under the item's old URI after the row has
            // been merged or replaced.
            ServiceLocator.Current.Unregister<ItemViewModel>( oldId );

            //try to see if we can find a folder viewmodel and update the name.
            if( message.NewItem is Folder )
            {
                // A renamed folder may also have its own live folder view model; its Folder name
                // is updated so that screen shows the new name.
                ViewModelLocator.Current.TryGetFolderViewModel( message.Item.GetObjectUri(), out FolderViewModel fVm );
                if( fVm != null && fVm.Folder != null )
                {
                    fVm.Folder.Name = message.NewItem.Name;
                }
            }
        }

        /// <summary>
        /// Only two states; the nullable lastLoadMode uses null for "not loaded yet".
        /// </summary>
        private enum LoadMode
        {
            Online,
            Offline
        }
    }
}
