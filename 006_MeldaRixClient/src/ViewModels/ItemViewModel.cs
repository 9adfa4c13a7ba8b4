/*
 * Presents one remote item (a file, folder or link) to the UI and runs the actions a user can take
 * on it. The constructor turns the key string into an initial URI. LoadAsync loads capabilities
 * first, then fetches the item with its related data, then, when online, its owner, zone, parent
 * info and access controls. Commands are created lazily and share the Item, Capabilities,
 * SupportedCheckInMode and IsBusy state. The PropertyChanged handler set up in the constructor
 * re-raises each command's CanExecute when one of these changes. Most actions set IsBusy, run
 * through ExecuteActionAsync, and send a messenger message only when the action succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AutoNotifier;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client.Entities;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Extensions;
using MeldaRix.Client.ViewModels.Messages;
using MeldaRix.Client.ViewModels.Services;
using File = MeldaRix.Api.Client.Models.File;

namespace MeldaRix.Client.ViewModels
{
    [DebuggerDisplay("{GetType().Name}: Item = {Item.Name}, IsLoaded = {IsLoaded}")]
    public partial class ItemViewModel : SFActionViewModelBase, INoteProvider
    {
        /// <summary>
        /// Holds either a link or an open stream for viewing a file. Each constructor sets only one
        /// of the two members.
        /// </summary>
        public class FileStream
        {
            public Uri Uri { get; }
            public Stream Stream { get; }

            /// <summary>
            /// True only when both members are null. Because each constructor sets just one member,
            /// this happens when that constructor was given null, as GetFileStreamLinkAsync does
            /// when the action returns no result.
            /// </summary>
            public bool IsEmpty
            {
                get { return Uri == null && Stream == null; }
            }

            public FileStream(Uri uri)
            {
                Uri = uri;
            }

            public FileStream(Stream stream)
            {
                Stream = stream;
            }
        }

        /// <summary>
        /// Filled by LoadVersions, which clears it and refills it in place, so bindings keep the
        /// same collection instance.
        /// </summary>
        private readonly ObservableCollection<ItemVersionViewModel> itemVersions = new ObservableCollection<ItemVersionViewModel>();

        /// <summary>
        /// Built from the constructor key. ItemUrl falls back to it until a loaded Item can supply
        /// its own URI.
        /// </summary>
        [NotNull]
        private readonly Uri initialUri;

        /// <summary>
        /// Commands are created on first access of their properties. The constructor's change
        /// handler null-checks each field, so a command that has never been created gets no
        /// CanExecute notification.
        /// </summary>
        private RelayCommand<CancellationToken> tempDownloadCommand;
        private RelayCommand downloadCommand;
        private RelayCommand sendCommand;
        private RelayCommand toggleFavoriteCommand;
        private AsyncRelayCommand editDescriptionCommand;
        private RelayCommand<string> renameCommand;
        private RelayCommand checkOutCommand;
        private RelayCommand discardCheckOutCommand;
        private RelayCommand generateOpenInWebLinkCommand;
        private RelayCommand editAccessControlsCommand;
        private RelayCommand broadcastDeleteCommand;

        private double percentDownloaded;
        private bool isDownloading;
        private bool isSelected;

        private Item item;
        /// <summary>
        /// Caches the one-element array that ItemAsArray returns, so repeated reads hand out the
        /// same instance until Item changes.
        /// </summary>
        private Item[] itemAsArray;
        private string description;
        private bool preserveFileExtensionForRename;
        /// <summary>
        /// Guards the null-to-empty change of checkedOutStatus in LoadCheckedOutStatusAsync and the
        /// resets in OnFileCheckedIn and OnFileCheckedOut.
        /// </summary>
        private readonly object checkedOutStatusLock = new object();
        /// <summary>
        /// Null means the status has not been requested. An empty string means a load is running,
        /// or it finished with no text or failed.
        /// </summary>
        private string checkedOutStatus;
        private CapabilityService capabilities;
        private CheckInMode supportedCheckInMode;
        private ObservableCollection<AccessControlViewModel> accessControls;

        /// <summary>
        /// The raw constructor argument, kept as given even when it was an id rather than a URI.
        /// </summary>
        [NotNull]
        public string Key { get; }

        [NotNull]
        public Uri ItemUrl
        {
            // Uses the loaded item's object URI when there is one, and otherwise initialUri, so it
            // can be used before LoadAsync has fetched anything.
            get
            {
                return Item?.GetObjectUri() ?? initialUri;
            }
        }

        /// <summary>
        /// The key is either an absolute URI or an id that the items client can turn into an entity
        /// URI.
        /// </summary>
        public ItemViewModel([NotNull, ServiceKey] string streamUri, IAppService appService)
            : base(appService)
        {
            // Maps each property name to the commands whose CanExecute reads that property. If a
            // CanExecute method starts depending on another property, it needs a matching case
            // here, or its enabled state goes stale in the UI.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "Item":

                        if (tempDownloadCommand != null) tempDownloadCommand.RaiseCanExecuteChanged();
                        if (downloadCommand != null) downloadCommand.RaiseCanExecuteChanged();
                        if (sendCommand != null) sendCommand.RaiseCanExecuteChanged();
                        if (toggleFavoriteCommand != null) toggleFavoriteCommand.RaiseCanExecuteChanged();
                        if (editDescriptionCommand != null) editDescriptionCommand.RaiseCanExecuteChanged();
                        if (renameCommand != null) renameCommand.RaiseCanExecuteChanged();
                        if (checkOutCommand != null) checkOutCommand.RaiseCanExecuteChanged();
                        if (discardCheckOutCommand != null) discardCheckOutCommand.RaiseCanExecuteChanged();
                        if (generateOpenInWebLinkCommand != null) generateOpenInWebLinkCommand.RaiseCanExecuteChanged();

                        if (editAccessControlsCommand != null) editAccessControlsCommand.RaiseCanExecuteChanged();
                        if (broadcastDeleteCommand != null) broadcastDeleteCommand.RaiseCanExecuteChanged();

                        break;

                    case "IsBusy":
                        if (tempDownloadCommand != null) tempDownloadCommand.RaiseCanExecuteChanged();
                        if (downloadCommand != null) downloadCommand.RaiseCanExecuteChanged();
                        if (toggleFavoriteCommand != null) toggleFavoriteCommand.RaiseCanExecuteChanged();
                        if (editDescriptionCommand != null) editDescriptionCommand.RaiseCanExecuteChanged();
                        if (renameCommand != null) renameCommand.RaiseCanExecuteChanged();
                        if (checkOutCommand != null) checkOutCommand.RaiseCanExecuteChanged();
                        if (discardCheckOutCommand != null) discardCheckOutCommand.RaiseCanExecuteChanged();
                        if (generateOpenInWebLinkCommand != null) generateOpenInWebLinkCommand.RaiseCanExecuteChanged();
                        if (editAccessControlsCommand != null) editAccessControlsCommand.RaiseCanExecuteChanged();
                        break;

                    // Temp download reads the connection service and access-control editing reads
                    // the current user, both through AppService.
                    case "AppService":
                        if (tempDownloadCommand != null) tempDownloadCommand.RaiseCanExecuteChanged();
                        if (editAccessControlsCommand != null) editAccessControlsCommand.RaiseCanExecuteChanged();
                        break;
                    // When offline, CanExecuteTempDownloadCommand delegates to
                    // DownloadCommand.CanExecute, so a change to DownloadCommand affects it as
                    // well.
                    case "DownloadCommand":
                        if (tempDownloadCommand != null) tempDownloadCommand.RaiseCanExecuteChanged();
                        break;

                    case "Capabilities":
                        if (sendCommand != null) sendCommand.RaiseCanExecuteChanged();
                        if (toggleFavoriteCommand != null) toggleFavoriteCommand.RaiseCanExecuteChanged();
                        if (editDescriptionCommand != null) editDescriptionCommand.RaiseCanExecuteChanged();
                        if (renameCommand != null) renameCommand.RaiseCanExecuteChanged();
                        break;

                    case "ItemAsArray":
                        if (sendCommand != null)
                        {
                            sendCommand.RaiseCanExecuteChanged();
                        }
                        break;

                    case "SupportedCheckInMode":
                        if (checkOutCommand != null) checkOutCommand.RaiseCanExecuteChanged();
                        if (discardCheckOutCommand != null) discardCheckOutCommand.RaiseCanExecuteChanged();
                        break;
                }
            };

            Key = streamUri;

            Uri uri;
            if (!Uri.TryCreate(streamUri, UriKind.Absolute, out uri))
            {
                uri = appService.MeldaRixClient.Items.GetEntityUriFromId(streamUri);
            }

            // Checked with Constraint.NotNull before it is stored in the NotNull field that
            // ItemUrl relies on.
            initialUri = Constraint.NotNull(uri, "uri");
        }

        public ObservableCollection<ItemVersionViewModel> ItemVersions
        {
            get { return itemVersions; }
        }

        /// <summary>
        /// Raised by OnDownloadComplete after a temp download. Reset drops all subscribers.
        /// </summary>
        public event DownloadCompleteEvent DownloadComplete;

        [Interceptor]
        protected override void ExecuteUploadCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Upload.Breadcrumb);
            MessengerInstance.Send(new UploadItemMessage(Item.Parent, Item));
        }

        [Interceptor]
        protected override bool CanExecuteUploadCommand()
        {
            // A missing CanUpload value counts as false. Both the parent's permission and a
            // connection able to make modify requests are required.
            return GetParentItemInfo().CanUpload.GetValueOrDefault(false) && AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests);
        }

        [Interceptor]
        protected virtual async void ExecuteTempDownloadCommand(CancellationToken cancellationToken)
        {
            if (Item == null)
            {
                throw new InvalidOperationException("Cannot call TempDownload on an item that is null");
            }

            if (!(Item is File))
            {
                throw new InvalidCastException("Invalid Cast: Cannot call TempDownload on an item that is not a MeldaRix.Api.Models.File. Item type: " + Item.GetType());
            }

            var file = (File)Item;

            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.TempDownload.Breadcrumb);
            // Setting IsBusy disables the other commands through the IsBusy case of the
            // constructor's handler.
            IsBusy = true;

            // SafeActionExecute returns whether the download succeeded. The progress handler is
            // passed through a WeakReference, so the download service does not keep this view
            // model alive.
            bool success = await SafeActionExecute(async () =>
            {
                await AppService.DownloadService.DownloadAsync(
                    file,
                    new WeakReference<EventHandler<TransferEventArgs>>(DownloadProgress),
                    transferMetadata: GetDownloadTransferMetadata(true),
                    cancellationToken: cancellationToken)
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }, ItemBreadcrumb.TempDownload).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Raised on both success and failure. Subscribers read the success flag from FileArgs.
            OnDownloadComplete(file, success);

            IsBusy = false;
        }

        [Interceptor]
        protected bool CanExecuteTempDownloadCommand(CancellationToken cancellationToken)
        {
            if (!(Item is File))
            {
                return false;
            }

            if (IsBusy)
            {
                return false;
            }

            if (AppService.ConnectionService.IsConnected())
            {
                return ActionService.FolderActions.CanDownload(Item.Parent as Folder, new[] { Item });
            }

            return DownloadCommand.CanExecute();
        }

        public RelayCommand DownloadCommand
        {
            get
            {
                // Created on first use and cached, so later reads return the same command.
                return downloadCommand ?? (downloadCommand = new RelayCommand(ExecuteDownloadCommand, CanExecuteDownloadCommand));
            }
        }

        [Interceptor]
        protected virtual void ExecuteDownloadCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Download.Breadcrumb);

            var message = new DownloadItemsMessage(new[] { Item })
            {
                DownloadProgressEventHandler = new WeakReference<EventHandler<TransferEventArgs>>(DownloadProgress),
                TransferMetadata = GetDownloadTransferMetadata(),
                Source = new WeakReference<SFViewModelBase>(this)
            };

            MessengerInstance.Send(message);
        }

        [Interceptor]
        protected virtual bool CanExecuteDownloadCommand()
        {
            if (Item is SymbolicLink)
            {
                return false;
            }

            if (IsBusy)
            {
                return false;
            }

            return (Item is File || Item is Folder) && ActionService.FolderActions.CanDownload(Item.Parent as Folder, new[] { Item });
        }

        [Interceptor]
        protected override async void ExecuteDeleteCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Delete.Breadcrumb);

            var item = Item;

            var result = await ExecuteActionAsync(
                ActionService.ItemActions.DeleteAsync(item),
                ItemBreadcrumb.Delete).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // The finish event and its timing are reported for every outcome. The delete-complete
            // message and the toast are sent only on success.
            var eventResult = result.EventResult;
            ReportingService.SendEvent(EventAction.GetDeleteItemFinish(eventResult));
            ReportingService.StopAndSendTiming(EventTiming.GetDeleteItemTiming(eventResult));

            if (result.Success)
            {
                MessengerInstance.Send(new ItemsDeleteCompleteMessage(new[] { item }));
                Messenger.Current.Send(new ToastMessage(ViewModelResources.Current.Toast_ItemDeletedSuccessfully));
            }
        }

        [Interceptor]
        protected override bool CanExecuteDeleteCommand()
        {
            return ActionService.ItemActions.CanDelete(Item, Item.Parent as Folder);
        }

        [Interceptor]
        protected virtual void ExecuteSendCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Send.Breadcrumb);
            // Uses the cached ItemAsArray, so CanExecuteSendCommand and this method pass the same
            // array instance.
            MessengerInstance.Send(new SendItemsMessage(Item.Parent as Folder, ItemAsArray));
        }

        [Interceptor]
        protected virtual bool CanExecuteSendCommand()
        {
            return ActionService.FolderActions.CanShare(Capabilities, Item.Parent as Folder, ItemAsArray);
        }

        public override void Reset()
        {
            base.Reset();
            DownloadComplete = null;
            Description = null;
            SupportedCheckInMode = CheckInMode.NotSupported;
            AccessControls?.Clear();
        }

        #region File CheckIn/Out
        public void OnFileCheckedIn()
        {
            var file = Item as AppFile;
            if (file != null)
            {
                file.ClearCheckOutInfo();
                file.IsCheckedOutByCurrentUser = false;
            }
            lock (checkedOutStatusLock)
            {
                checkedOutStatus = null;
            }
            OnPropertyChanged("IsCheckedOut");
            OnPropertyChanged("CheckedOutStatus");
        }

        public void OnFileCheckedOut(File newFile = null)
        {
            var file = Item as File;
            if (file != null && newFile != null)
            {
                file.FileLockInfo = newFile.FileLockInfo;
                file.LockedBy = newFile.LockedBy;
            }
            lock (checkedOutStatusLock)
            {
                checkedOutStatus = null;
            }
            OnPropertyChanged("IsCheckedOut");
            OnPropertyChanged("CheckedOutStatus");
        }
        #endregion

        public virtual ActionCheck CanStreamFile()
        {
            ActionCheck canStream = !IsBusy;
            return canStream && ActionService.FolderActions.CanStreamFile(Item as File);
        }

        public virtual async Task<FileStream> GetFileStreamLinkAsync()
        {
            var file = Item as File;

            if (file == null)
            {
                return null;
            }

            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.ViewOnline.Breadcrumb);

            IsBusy = true;

            var result = await ExecuteActionAsync(
                ActionService.FolderActions.GetFileStreamLinkAsync(file),
                ItemBreadcrumb.GetStreamLink).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IsBusy = false;
            return new FileStream(result?.Result);
        }

        [Interceptor]
        protected virtual async void ExecuteToggleFavoriteCommand()
        {
            IsBusy = true;

            var result = await ExecuteActionAsync(
                ActionService.FolderActions.ToggleFavoriteAsync(Item),
                ItemBreadcrumb.Favorite).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IsBusy = false;
            if (result.Success)
            {
                MessengerInstance.Send(new ToggleFavoriteMessage(result.Result));
            }

            RaisePropertyChanged("IsFavorite");
        }

        [Interceptor]
        protected virtual bool CanExecuteToggleFavoriteCommand()
        {
            return !IsBusy && ActionService.FolderActions.CanToggleFavorite(Capabilities, Item);
        }

        [Interceptor]
        protected virtual async Task ExecuteEditDescriptionCommand()
        {
            Description = Description.Trim();

            if (Encoding.UTF8.GetByteCount(Description) > 4000)
            {
                MessengerInstance.Send(new ErrorMessage(new UserDisplayableException(ViewModelResources.Current.NotesTooLongError), ItemBreadcrumb.EditNote.Breadcrumb));
                return;
            }

            IsBusy = true;
            var result = await ExecuteActionAsync(
                ActionService.ItemActions.EditNotesAsync(Item, Description),
                ItemBreadcrumb.EditNote).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // On success the model is told its Description changed, when it supports that. On
            // failure the edited text is replaced with the item's stored description.
            if (result.Success)
            {
                var modelWithPropertyChanged = Item as IAutoNotifier;
                if (modelWithPropertyChanged != null)
                {
                    modelWithPropertyChanged.OnPropertyChanged("Description");
                }

                IsBusy = false;
                MessengerInstance.Send(new NoteSavedMessage(result.Result));
                return;
            }

            Description = Item.Description;
            IsBusy = false;
        }

        [Interceptor]
        protected virtual bool CanExecuteEditDescriptionCommand()
        {
            return !IsBusy && ActionService.ItemActions.CanEditNotes(Capabilities, Item);
        }

        public AsyncRelayCommand EditDescriptionCommand
        {
            get
            {
                // Created on first use. OnDescriptionChanged reads this property, so setting
                // Description also creates the command.
                return editDescriptionCommand ?? (editDescriptionCommand = new AsyncRelayCommand(ExecuteEditDescriptionCommand, CanExecuteEditDescriptionCommand));
            }
        }

        [AutoNotifierChanged("OnDescriptionChanged")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                // The change is raised and the command refreshed only when the text actually
                // differs, so setting the same value twice does nothing.
                if (description != value)
                {
                    description = value;
                    this.OnPropertyChanged("Description");
                    OnDescriptionChanged();
                }
            }
        }

        /// <summary>
        /// Re-evaluates whether the description can be saved. The getter it goes through always
        /// returns a command.
        /// </summary>
        private void OnDescriptionChanged()
        {
            EditDescriptionCommand?.RaiseCanExecuteChanged();
        }

        [AutoCommand]
        public RelayCommand<string> RenameCommand
        {
            get
            {
                return renameCommand ?? (renameCommand = new RelayCommand<string>(ExecuteRenameCommand, CanExecuteRenameCommand));
            }
        }

        protected void ExecuteRenameCommand(string newName)
        {
            // Starts the rename without awaiting it. RenameAsync handles IsBusy and the success
            // message itself.
            RenameAsync(newName).Forget();
        }

        protected virtual async Task RenameAsync(string newName)
        {
            // Puts the original extension back on the name the user typed. For example, Item.Name
            // "report.pdf" and newName "summary" become "summary.pdf". This pairs with
            // NameWithoutExtension, which shows the name without it.
            if (PreserveFileExtensionForRename && Item is File)
            {
                newName = newName + System.IO.Path.GetExtension(Item.Name);
            }

            IsBusy = true;
            var result = await ExecuteActionAsync(
                ActionService.ItemActions.RenameAsync(Item, newName),
                ItemBreadcrumb.Rename).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Name and NameWithoutExtension are raised because both read from the renamed Item.
            // The message carries the item field together with the action's result.
            if (result.Success)
            {
                RaisePropertyChanged("Name");
                RaisePropertyChanged("NameWithoutExtension");
                IsBusy = false;
                MessengerInstance.Send(new RenameCompleteMessage(item, result.Result));
                return;
            }

            IsBusy = false;
        }

        protected bool CanExecuteRenameCommand(string newName)
        {
            // Editing is allowed only when nothing is running and the rename rules accept the
            // item, its parent and the capabilities.
            return !IsBusy && ActionService.ItemActions.CanRename(Item, (Folder)Item.Parent, Capabilities);
        }

        public string Name
        {
            get
            {
                return Item?.Name;
            }
        }

        public string NameWithoutExtension
        {
            get
            {
                // Only files lose their extension, and only the last one: "archive.tar.gz" becomes
                // "archive.tar". Folders and other items keep their full name, and a null Item
                // gives null.
                if (Item is File)
                {
                    return System.IO.Path.GetFileNameWithoutExtension(Item.Name);
                }

                return Item?.Name;
            }
        }

        /// <summary>
        /// Read by RenameAsync to decide whether to append the original extension to the new name.
        /// </summary>
        public bool PreserveFileExtensionForRename
        {
            get
            {
                return preserveFileExtensionForRename;
            }
            set
            {
                if (preserveFileExtensionForRename != value)
                {
                    preserveFileExtensionForRename = value;
                    OnPropertyChanged("PreserveFileExtensionForRename");
                }
            }
        }

        /// <summary>
        /// Set by DownloadProgress as a percentage, normally from 0 to 100.
        /// </summary>
        public double PercentDownloaded
        {
            get
            {
                return percentDownloaded;
            }
            set
            {
                if (percentDownloaded != value)
                {
                    percentDownloaded = value;
                    OnPropertyChanged("PercentDownloaded");
                }
            }
        }

        public bool IsDownloading
        {
            get
            {
                return isDownloading;
            }
            set
            {
                if (isDownloading != value)
                {
                    isDownloading = value;
                    OnPropertyChanged("IsDownloading");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public Item Item
        {
            get
            {
                return item;
            }

            set
            {
                // Both notifiers are read before Set replaces the field, so the old item can still
                // be unsubscribed afterwards.
                var oldNotifier = item as INotifyPropertyChanged;
                var newNotifier = value as INotifyPropertyChanged;

                // The block runs only when Set reports an actual change, so assigning the same
                // item again does not resubscribe or reload anything.
                if (Set(ref item, value, "Item"))
                {
                    if (oldNotifier != null)
                    {
                        oldNotifier.PropertyChanged -= Item_PropertyChanged;
                    }

                    if (newNotifier != null)
                    {
                        // Removing the handler before adding it stops the same handler from being
                        // attached twice.
                        newNotifier.PropertyChanged -= Item_PropertyChanged;
                        newNotifier.PropertyChanged += Item_PropertyChanged;
                        // IsLoaded is set here only when the new item supports change
                        // notification.
                        IsLoaded = true;
                    }

                    // oldItem is passed as null when the previous item did not implement
                    // INotifyPropertyChanged.
                    ItemChanged((Item)oldNotifier, item);

                    RaisePropertyChanged("Name");
                    RaisePropertyChanged("NameWithoutExtension");
                }
            }
        }

        internal Item[] ItemAsArray
        {
            get
            {
                // The cache is rebuilt whenever its element is no longer the same object as Item.
                // A null Item produces an array holding one null.
                if (itemAsArray == null || itemAsArray[0] != Item)
                {
                    itemAsArray = new[] { Item };
                }

                return itemAsArray;
            }
        }

        public DateTime? LastModified
        {
            get
            {
                // Any year of 100 or less counts as no date. A DateTime.MinValue edit date (year
                // 1) falls through to CreationDate, and null is returned when both are missing or
                // too early. Item must be non-null.
                if (Item.ProgenyEditDate.HasValue && Item.ProgenyEditDate.Value.Year > 100)
                {
                    return Item.ProgenyEditDate;
                }

                if (Item.CreationDate.HasValue && Item.CreationDate.Value.Year > 100)
                {
                    return Item.CreationDate;
                }

                return null;
            }
        }

        /// <summary>
        /// An empty hook for subclasses, subscribed to the current item's PropertyChanged by the
        /// Item setter.
        /// </summary>
        protected virtual void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// An empty hook for subclasses, called after each real change of Item with the old and new
        /// item.
        /// </summary>
        protected virtual void ItemChanged(Item oldItem, Item newItem)
        {
        }

        [Interceptor]
        protected virtual void DownloadProgress(object sender, TransferEventArgs eventArgs)
        {
            // Progress is ignored unless IsVisible is true, and a null value counts as false. The
            // update is moved to the UI thread.
            if (IsVisible.GetValueOrDefault())
            {
                if (AppService.DispatcherService != null)
                {
                    AppService.DispatcherService.CheckBeginInvokeOnUI(() =>
                    {
                        // For example, 512 of 2,048 bytes gives 25. These are double divisions, so
                        // a zero TotalBytes gives NaN or infinity instead of throwing.
                        PercentDownloaded = ((double)eventArgs.Progress.BytesTransferred / (double)eventArgs.Progress.TotalBytes) * 100;
                    });
                }
            }
        }

        [Interceptor]
        protected virtual Dictionary<string, object> GetDownloadTransferMetadata(bool storedTemporarily = false)
        {
            // With no current user the dictionary is empty. Otherwise it holds account and user
            // ids, plus StoredTemporarily only for temp downloads.
            var user = AppService.CurrentUser;

            var metadata = new Dictionary<string, object>();
            if (user != null)
            {
                metadata.Add("AccountId", user.Account.Id);
                metadata.Add("UserId", user.Id);

                if (storedTemporarily)
                {
                    metadata.Add("StoredTemporarily", true);
                }
            }
            return metadata;
        }

        #region Item Info
        [Interceptor]
        protected virtual ItemInfo GetParentItemInfo()
        {
            // Returns a blank ItemInfo when there is no item or no parent. If the parent has no
            // info yet, the new one carries only the parent's id. Callers therefore always get an
            // object and only have to deal with its nullable fields.
            if (Item?.Parent == null)
            {
                return new ItemInfo();
            }

            var itemInfo = Item.Parent.GetItemInfo();
            if (itemInfo == null)
            {
                itemInfo = new ItemInfo
                {
                    Id = Item.Parent.Id
                };
            }

            return itemInfo;
        }
        #endregion

        #region Favorite
        public bool IsFavorite
        {
            get
            {
                // False for any item that cannot be a favorite.
                var favoriteable = Item as IFavoriteable;
                return favoriteable != null && favoriteable.IsFavorite;
            }

            set
            {
                // Setting the current value does nothing. Otherwise the toggle is started without
                // being awaited, and the getter shows the new state only once the item itself has
                // changed.
                if (IsFavorite == value)
                {
                    return;
                }

                if (CanExecuteToggleFavoriteCommand())
                {
                    ExecuteToggleFavoriteCommand();
                    return;
                }

                // The toggle is not allowed, so the change is raised anyway to let a two-way
                // binding return to the real value.
                RaisePropertyChanged("IsFavorite");
            }
        }

        protected void OnDownloadComplete(File file, bool success)
        {
            // Subscribers receive this view model as the sender and the file with its success
            // flag.
            if (DownloadComplete != null)
            {
                DownloadComplete(this, new FileArgs(file, success));
            }
        }
        #endregion

        #region Check In/ Check Out

        /// <summary>
        /// Set once by LoadCapabilities when it is still null. The constructor's handler then
        /// re-raises send, favorite, description and rename.
        /// </summary>
        public CapabilityService Capabilities
        {
            get
            {
                return capabilities;
            }

            set
            {
                if (capabilities != value)
                {
                    capabilities = value;
                    OnPropertyChanged("Capabilities");
                }
            }
        }

        public CheckInMode SupportedCheckInMode
        {
            get
            {
                return supportedCheckInMode;
            }

            // Also raises CanCheckInCheckOut, because that property's value depends on the mode.
            private set
            {
                if (!supportedCheckInMode.Equals(value))
                {
                    supportedCheckInMode = value;
                    OnPropertyChanged("CanCheckInCheckOut");
                    OnPropertyChanged("SupportedCheckInMode");
                }
            }
        }

        public bool CanCheckInCheckOut
        {
            get
            {
                // False for anything that is not a File. True when either check-in or check-out is
                // allowed in the current mode.
                var file = Item as File;
                if (file == null)
                {
                    return false;
                }

                return ActionService.CheckInActions.CanCheckIn(file, SupportedCheckInMode)
                    || ActionService.CheckInActions.CanCheckOut(file, SupportedCheckInMode);
            }
        }

        public string CheckedOutStatus
        {
            get
            {
                // Starts a load the first time a checked-out item's status is read. It returns the
                // current value (null, or "" while loading) at once, and the loader raises the
                // change when it finishes.
                if (checkedOutStatus == null && IsCheckedOut)
                {
                    LoadCheckedOutStatusAsync().Forget();
                }

                return checkedOutStatus;
            }
        }

        private async Task LoadCheckedOutStatusAsync()
        {
            // Setting "" inside the lock marks the load as running, so a second getter read cannot
            // start another load. The lock is released before the await, because C# does not allow
            // an await inside a lock.
            lock (checkedOutStatusLock)
            {
                if (checkedOutStatus != null)
                {
                    return;
                }
                checkedOutStatus = string.Empty;
            }
            // For anything that is not an AppFile, the status stays "" and is not requested again
            // until a check-in or check-out resets it.
            var file = Item as AppFile;
            if (file == null)
            {
                return;
            }

            var result = await ExecuteActionAsync(
                ActionService.CheckInActions.LoadStatusAsync(file, SupportedCheckInMode),
                ItemBreadcrumb.CheckOutStatus).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // A failed load leaves "" in place. The change is raised in both cases so bindings
            // pick up the final value.
            if (result.Success)
            {
                checkedOutStatus = result.Result ?? "";
            }
            RaisePropertyChanged("CheckedOutStatus");
        }

        public bool IsCheckedOut
        {
            get
            {
                // When the parent has versioning disabled, an item is never reported as checked
                // out. Otherwise it is checked out if it is an AppFile with either a lock info or
                // a LockedBy value.
                var itemInfo = GetParentItemInfo();
                if (itemInfo.Versioning == Versioning.Disabled)
                {
                    return false;
                }

                var file = Item as AppFile;
                return file != null && (file.FileLockInfo != null || file.LockedBy != null);
            }
        }

        [AutoCommand]
        public RelayCommand CheckOutCommand
        {
            get
            {
                // Created on first use. The SupportedCheckInMode and IsBusy cases re-raise its
                // CanExecute.
                return checkOutCommand ?? (checkOutCommand = new RelayCommand(ExecuteCheckOutCommand, CanExecuteCheckOutCommand));
            }
        }

        [Interceptor]
        protected async void ExecuteCheckOutCommand()
        {
            IsBusy = true;
            AppService.ReportingService.SendEvent(EventAction.GetCheckOutStart());

            var result = await ExecuteActionAsync(
                ActionService.CheckInActions.CheckOutAsync(Item as File, SupportedCheckInMode),
                ItemBreadcrumb.CheckOut).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            AppService.ReportingService.SendEvent(EventAction.GetCheckOutFinish(result.EventResult));

            IsBusy = false;

            if (result.Success)
            {
                OnFileCheckedOut(Item as File);
                MessengerInstance.Send(new CheckOutCompleteMessage((File)Item));
            }
        }

        [Interceptor]
        protected bool CanExecuteCheckOutCommand()
        {
            // The check-out rules receive the item and the mode worked out from capabilities. It
            // is disabled while busy.
            return !IsBusy && ActionService.CheckInActions.CanCheckOut(Item, SupportedCheckInMode);
        }

        [AutoCommand]
        public RelayCommand DiscardCheckOutCommand
        {
            get
            {
                return discardCheckOutCommand ?? (discardCheckOutCommand = new RelayCommand(ExecuteDiscardCheckOutCommand, CanExecuteDiscardCheckOutCommand));
            }
        }

        [Interceptor]
        protected async void ExecuteDiscardCheckOutCommand()
        {
            IsBusy = true;
            var file = (File)Item;
            var result = await ExecuteActionAsync(
                ActionService.CheckInActions.DiscardCheckOutAsync(file, SupportedCheckInMode),
                ItemBreadcrumb.DiscardCheckOut).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IsBusy = false;

            if (result.Success)
            {
                OnFileCheckedIn();
                MessengerInstance.Send(new DiscardCheckOutCompleteMessage(file));
            }
        }

        protected bool CanExecuteDiscardCheckOutCommand()
        {
            // Passes null to the rules when the item is not a File.
            return !IsBusy && ActionService.CheckInActions.CanDiscardCheckOut(Item as File, SupportedCheckInMode);
        }

        #endregion

        #region Open In Browser

        [AutoCommand]
        public RelayCommand GenerateOpenInWebLinkCommand
        {
            get
            {
                return generateOpenInWebLinkCommand ?? (generateOpenInWebLinkCommand = new RelayCommand(ExecuteGenerateOpenInWebLinkCommand, CanExecuteGenerateOpenInWebLinkCommand));
            }
        }

        [Interceptor]
        protected bool CanExecuteGenerateOpenInWebLinkCommand()
        {
            // Available only while nothing else is running and the item rules allow a web app link
            // for this item.
            return !IsBusy && ActionService.ItemActions.CanGetWebAppLink(Item);
        }

        [Interceptor]
        protected async void ExecuteGenerateOpenInWebLinkCommand()
        {
            IsBusy = true;
            ReportingService.SendEvent(EventAction.GetOpenInMeldaRix());
            var result = await ExecuteActionAsync(
                ActionService.ItemActions.GetWebAppLinkAsync(Item),
                ItemBreadcrumb.GetWebAppLink).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IsBusy = false;

            if (result.Success)
            {
                MessengerInstance.Send(new OpenInWebMessage(result.Result.Uri));
            }
        }
        #endregion
        #region AccessControl

        /// <summary>
        /// Gets or sets the cached user access controls and related data
        /// </summary>
        /// <value>
        /// The access controls.
        /// </value>
        public ObservableCollection<AccessControlViewModel> AccessControls
        {
            get { return accessControls; }
            // Nothing happens when the same collection is assigned again. The old collection is
            // unsubscribed, and the new one is subscribed after the change is raised.
            set
            {
                if (accessControls == value)
                {
                    return;
                }
                if (accessControls != null)
                {
                    accessControls.CollectionChanged -= AccessControls_CollectionChanged;
                }
                accessControls = value;
                RaisePropertyChanged("AccessControls");
                if (value != null)
                {
                    // Removing before adding stops the handler from being attached twice to a
                    // collection that was assigned before.
                    value.CollectionChanged -= AccessControls_CollectionChanged;

                    // Catch new access controls and update the can manage permissions reference
                    value.CollectionChanged += AccessControls_CollectionChanged;
                }
            }
        }

        private void AccessControls_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no new items, so they are ignored.
            if (e.NewItems == null)
            {
                return;
            }
            // Finds the current user's own entry in the whole collection by principal id. Unlike
            // LoadAccessControlsAsync, it does not search group memberships, so a user with access
            // only through a group gives null here.
            var creator = AccessControls.FirstOrDefault(x => x.AccessControl?.Principal?.Id == AppService.CurrentUser.Id);
            foreach (var accessControl in e.NewItems.OfType<AccessControlViewModel>())
            {
                InitializeAccessControl(creator?.AccessControl, accessControl);
            }
        }

        [AutoCommand]
        public RelayCommand EditAccessControlsCommand
        {
            get
            {
                return editAccessControlsCommand ?? (editAccessControlsCommand = new RelayCommand(ExecuteEditAccessControlsCommand, CanExecuteEditAccessControlsCommand));
            }
        }

        [Interceptor]
        protected bool CanExecuteEditAccessControlsCommand()
        {
            // Access is checked against the item as a Folder, which is null for files, and against
            // the current user. It is disabled while busy.
            ActionCheck canEdit = !IsBusy;
            return canEdit && ActionService.AccessControlActions.CanManagePermissions(Item as Folder, AppService.CurrentUser);
        }

        [Interceptor]
        protected void ExecuteEditAccessControlsCommand()
        {
            // Passes the current collection, which stays null until LoadAsync has loaded access
            // controls for a folder.
            MessengerInstance.Send(new EditAccessControlsMessage(AccessControls));
        }

        public ActionCheck CanCopyItem(Folder destination = null)
        {
            // The destination is optional. The item rules receive null when none is given.
            ActionCheck copyItem = !IsBusy;
            return copyItem && ActionService.ItemActions.CanCopy(ItemAsArray, destination);
        }

        public async Task CopyItemAsync(Folder destination)
        {
            IsBusy = true;
            // When the copy returns items and a view model for the destination folder already
            // exists in the locator, the copies are inserted into it so it does not need a reload.
            // destination must be non-null on that path.
            var result = await ExecuteActionAsync(ActionService.ItemActions.CopyItemsAsync(ItemAsArray, destination), FolderBreadcrumb.Copy).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Update the view model if the destination is cached
            if (!result.Result.IsNullOrEmpty())
            {
                FolderViewModel destinationViewModel;
                ViewModelLocator.Current.TryGetFolderViewModel(destination.GetObjectUri(), out destinationViewModel);

                if (destinationViewModel != null)
                {
                    foreach (var item in result.Result)
                    {
                        destinationViewModel.InsertChild(item);
                    }
                }
            }

            IsBusy = false;
            // Sent whatever the outcome, with the full action result, after IsBusy is cleared.
            MessengerInstance.Send(new CopyItemsCompleteMessage(destination, result));
        }

        public virtual void ExecuteBroadcastDeleteCommand()
        {
            // Deletes nothing. It announces this view model, not the item, in an
            // ItemsDeleteStartMessage.
            MessengerInstance.Send(new ItemsDeleteStartMessage(new[] { this }));
        }

        protected virtual bool CanExecuteBroadcastDeleteCommand()
        {
            // Uses the same rule as CanExecuteDeleteCommand, so both delete paths are enabled in
            // the same cases.
            return ActionService.ItemActions.CanDelete(Item, Item.Parent as Folder);
        }
        #endregion

        #region Load
        /// <summary>
        /// Matches an access control whose principal id equals the current user's id.
        /// </summary>
        private bool IsCurrentUser(AccessControl x)
        {
            return x.Principal.Id == AppService.CurrentUser.Id;
        }

        /// <summary>
        /// Applied to a group's contacts to tell whether the current user belongs to that group.
        /// </summary>
        private bool IsCurrentUserGroup(Contact c)
        {
            return c.Id == AppService.CurrentUser.Id;
        }

        public bool CanLoad
        {
            get
            {
                // An IAppItem's own CanLoad takes priority. Other items can be loaded unless
                // marked hidden, and a missing IsHidden value counts as not hidden.
                var item = this.item as IAppItem;
                if (item != null)
                {
                    return item.CanLoad;
                }

                // No Item? Nothing to do!
                if (this.item == null)
                {
                    return false;
                }

                // Fallback to Item.IsHidden
                return !this.item.IsHidden.GetValueOrDefault();
            }
        }

        [Interceptor]
        public virtual async Task LoadAsync()
        {
            IsBusy = true;

            // Capabilities are loaded before the item. SupportedCheckInMode is worked out from the
            // Item at this point, which may still be null on the first load, and again once the
            // item has been fetched.
            await LoadCapabilities().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // The item is fetched only when it is not loaded or missing, with its info, zone,
            // parent, parent info, favorite and owner expanded. IsVisible is set so that
            // DownloadProgress updates are applied.
            if (!IsLoaded || Item == null)
            {
                AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Load.Breadcrumb);
                IsLoaded = false;
                IsVisible = true;

                var item = await AppService.MeldaRixClient.Items.Get(ItemUrl).Expand("Info,Zone,Parent,Parent/Info,Favorite,Owner")
                    .ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                Item = item;
                // The mode is worked out again now that Item is known, because LoadCapabilities
                // may have run while it was still null.
                SupportedCheckInMode = ActionService.CheckInActions.GetSupportedCheckInMode(Capabilities, Item);
            }

            if (IsOnline == true)
            {
                // Failures in the sub-property load are handled by SafeAction. A null description
                // becomes "", so the Description copied below is not null when online.
                await new SafeAction(LoadSubPropertiesAsync);
                Item.Description = Item.Description ?? "";

                if (Item is Folder)
                {
                    // Access controls are loaded without being awaited, so IsBusy can clear before
                    // AccessControls is filled.
                    LoadAccessControlsAsync(Item).Forget();
                }
            }

            Description = Item.Description;

            IsBusy = false;
            IsLoaded = true;
        }

        private async Task LoadSubPropertiesAsync()
        {
            // Connector items skip every extra fetch. Owner and Zone are fetched again when the
            // zone is missing, or when a folder has no owner, and only those two values are copied
            // back.
            Constraint.NotNull(() => Item.url);

            if (!CoreUtils.IsConnectorItem(Item.url))
            {
                Item item;

                if (Item.Zone == null || Item is Folder && Item.Owner == null)
                {
                    item = await AppService.MeldaRixClient.Items.Get(Item.GetObjectUri()).Expand("Owner,Zone")
                        .ExecuteAsync()
                        .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    Item.Owner = item.Owner;
                    Item.Zone = item.Zone;
                }

                // The parent is fetched again with its info when its info is missing or its id is
                // "favorites". A file box parent takes its Info from FolderFetcher.GetBox.
                if (Item.Parent.GetItemInfo() == null || Item.Parent.Id == "favorites")
                {
                    var parent = await AppService.MeldaRixClient.Items.GetParent(Item.GetObjectUri(false)).Expand("Info").ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (parent.IsFileBox())
                    {
                        ((Folder)parent).Info = FolderFetcher.GetBox(null, AppService).Info;
                    }

                    Item.Parent = parent;
                }
            }
        }

        public async Task LoadCapabilities()
        {
            // Capabilities are created and loaded only once per view model. The check-in mode is
            // recalculated on every call, with whatever Item holds at that moment.
            if (Capabilities == null)
            {
                Capabilities = CapabilityFactory.GetInstance(AppService, ItemUrl);
                await Capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            SupportedCheckInMode = ActionService.CheckInActions.GetSupportedCheckInMode(Capabilities, Item);
        }

        public async Task LoadVersions(int numberOfVersionsToLoad = 20)
        {
            // Throws ArgumentException when there is no Item.
            if (Item == null)
            {
                throw new ArgumentException("Cannot load versions for a null Item");
            }

            IsBusy = true;
            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.ViewVersions.Breadcrumb);
            ReportingService.SendEvent(EventAction.GetViewVersions());

            // Requests the item's stream newest first, limited to numberOfVersionsToLoad entries
            // (20 by default).
            var folder = await AppService.MeldaRixClient.Items.Stream(Item.GetObjectUri())
                .OrderBy("CreationDate desc")
                .Top(numberOfVersionsToLoad)
                .ExecuteAsync()
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // A null result leaves the current version list unchanged.
            if (folder == null)
            {
                IsBusy = false;
                return;
            }

            ItemVersions.Clear();

            foreach (var child in folder.Feed)
            {
                // Each version gets the item's parent so actions on it can apply the same folder
                // rules.
                child.Parent = Item.Parent;
                ItemVersions.Add(new ItemVersionViewModel(AppService, child));
            }

            // The list is ordered by creation date, newest first, so the first entry is marked as
            // the current version.
            if (ItemVersions.Count > 0)
            {
                ItemVersions[0].IsCurrent = true;
            }

            IsBusy = false;
        }

        [Interceptor]
        private async Task LoadAccessControlsAsync(Item item)
        {
            // Connector items have no access controls to load. A null feed is logged and leaves
            // AccessControls unchanged.
            Constraint.NotNull(() => item.url);

            if (CoreUtils.IsConnectorItem(item.url))
            {
                return;
            }

            var accessControlsFeed = await AppService.MeldaRixClient.AccessControls.GetByItem(item.GetObjectUri(false))
                .Expand("Principal")
                .ExecuteAsync()
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            if (accessControlsFeed == null || accessControlsFeed.Feed == null)
            {
                AppService.LoggingService.Info("ItemViewModel-LoadAccessControlsAsync: API returned no items");
                return;
            }

            // Get the current users access control to use for can manage permissions
            var currentUserAccessControl = accessControlsFeed.Feed.FirstOrDefault(IsCurrentUser);
            // If we didn't find the user, the user may be a member of one of the groups
            if (currentUserAccessControl == null && accessControlsFeed.Feed.Any(x => x.Principal.Id.StartsWith("g")))
            {
                var groups = accessControlsFeed.Feed.Where(x => x.Principal.Id.StartsWith("g"));

                foreach (var group in groups)
                {
                    var contacts = await AppService.MeldaRixClient.Groups.GetContacts(group.Principal.url).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (contacts?.Feed != null && contacts.Feed.Any(IsCurrentUserGroup))
                    {
                        currentUserAccessControl = group;
                        break;
                    }
                }
            }

            // false sorts before true, so owners come first, then super users, then everyone else.
            // Within each group the sort uses the user's FullName, then LastName, then FirstName,
            // falling back to the principal's Name. For example, a user with no FullName but
            // LastName "Ng" sorts under "Ng".
            AccessControls = new ObservableCollection<AccessControlViewModel>(
                accessControlsFeed.Feed.Select(x => GetAccessControlViewModel(currentUserAccessControl, x))
                .OrderBy(x => !x.IsOwner)
                .ThenBy(x => !x.IsSuperUsers)
                .ThenBy(x =>
                {
                    var user = x.AccessControl.Principal as User;
                    if (user != null)
                    {
                        if (!string.IsNullOrEmpty(user.FullName))
                        {
                            return user.FullName;
                        }
                        if (!string.IsNullOrEmpty(user.LastName))
                        {
                            return user.LastName;
                        }
                        if (!string.IsNullOrEmpty(user.FirstName))
                        {
                            return user.FirstName;
                        }
                    }

                    return x.AccessControl.Principal.Name;
                }));
        }

        private AccessControlViewModel GetAccessControlViewModel(AccessControl currentUser, AccessControl accessControl)
        {
            // The view model comes from the locator by access control id, and its AccessControl is
            // then replaced with the newly fetched one.
            var accessControlViewModel = ViewModelLocator.Current.GetAccessControlViewModel(accessControl.Id);

            accessControlViewModel.AccessControl = accessControl;
            InitializeAccessControl(currentUser, accessControlViewModel);

            return accessControlViewModel;
        }

        private void InitializeAccessControl(AccessControl currentUser, AccessControlViewModel accessControl)
        {
            // IsOwner is set only when the item's owner is known. Otherwise it keeps whatever
            // value it had.
            if (Item.Owner != null)
            {
                accessControl.IsOwner = accessControl.AccessControl.Principal.Id == Item.Owner.Id;
            }

            // Folder is null when the item is not a Folder. PrincipalToContact runs last, after
            // the access control and the current user's entry have been assigned.
            accessControl.Folder = Item as Folder;

            accessControl.CurrentUserAccessControl = currentUser;
            accessControl.PrincipalToContact();
        }

        #endregion
    }
}
