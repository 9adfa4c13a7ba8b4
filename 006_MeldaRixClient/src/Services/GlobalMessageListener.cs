/*
 * Listens on a messenger for five message types and keeps folder view models, the local item
 * store, the sync queue and stored credentials in step with deletes, favorite toggles, moves,
 * finished uploads and credential changes. The constructor registers every handler with this
 * instance as recipient, and Reset removes them all at once. Services are looked up in the
 * container each time a property is read, not cached. Handlers that change child collections after
 * an upload marshal that work onto the UI thread through the dispatcher service, and sync work is
 * started without being awaited.
 */
using System;
using System.Linq;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Enums;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Messages;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.ViewModels.Extensions;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Messages;

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

using INavigationService = MeldaRix.Client.ViewModels.Services.INavigationService;

namespace MeldaRix.Client.Services
{
    public class GlobalMessageListener
    {
        /// <summary>
        /// Container behind every service property; each property read does a fresh GetInstance
        /// lookup.
        /// </summary>
        private readonly SimpleIoc serviceLocator;

        [NotNull]
        public IMeldaRixDataClient MeldaRixClient
        {
            get
            {
                return serviceLocator.GetInstance<IMeldaRixDataClient>();
            }
        }

        public IConnectionService ConnectionService
        {
            get
            {
                return serviceLocator.GetInstance<IConnectionService>();
            }
        }

        public IAppService AppService
        {
            get
            {
                return serviceLocator.GetInstance<IAppService>();
            }
        }

        public virtual INavigationService NavigationService
        {
            get
            {
                return serviceLocator.GetInstance<INavigationService>();
            }
        }

        public virtual ILoginService CurrentApp
        {
            get
            {
                return serviceLocator.GetInstance<ILoginService>();
            }
        }

        /// <summary>
        /// Messenger the handlers are registered on; registrations are keyed to this instance so
        /// Unregister(this) can remove them.
        /// </summary>
        protected IMessenger Messenger { get; }

        public GlobalMessageListener(SimpleIoc serviceLocator, IMessenger messenger)
        {
            this.serviceLocator = serviceLocator;
            this.Messenger = messenger;

            // All five registrations use this instance as recipient, so a single Unregister call
            // in Reset undoes every one of them.
            Messenger.Register<ItemsDeleteCompleteMessage>(this, OnItemsDeleteCompleteMessage);
            Messenger.Register<ToggleFavoriteMessage>(this, OnToggleFavoriteMessage);
            Messenger.Register<MoveItemsCompleteMessage>(this, OnMoveItemsCompleteMessage);
            Messenger.Register<QueueItemCompleteMessage>(this, OnQueueItemCompleteMessage);
            Messenger.Register<CredentialStatusMessage>(this, OnCredentialStatusMessage);
        }

        /// <summary>
        /// After this call no handler runs; the constructor is the only place handlers are
        /// registered, so this instance is not re-registered afterwards.
        /// </summary>
        public void Reset()
        {
            Messenger.Unregister(this);
        }

        /// <summary>
        /// For each deleted item, removes its entry by StreamID from the parent folder's view
        /// model, and from the Favorites view model when the item was a favorite held outside
        /// Favorites; then queues the last resolved parent folder for sync.
        /// </summary>
        protected virtual void OnItemsDeleteCompleteMessage(ItemsDeleteCompleteMessage msg)
        {
            var syncService = ServiceLocator.Current.GetInstance<BaseSyncService>();

            // Reused across iterations, so consecutive items with the same parent share one
            // lookup; for items from folders A, A, B, A is looked up once, then B, and only B is
            // queued at the end.
            FolderViewModel parentFolderModel = null;
            foreach (var item in msg.Items)
            {
                // Items whose parent has no url are skipped entirely and are not removed from any
                // view.
                if (ReferenceEquals(item.Parent?.url, null))
                {
                    continue;
                }

                // Looks the parent up again only when this item's parent id differs from the
                // cached folder's id.
                if (parentFolderModel == null || parentFolderModel.Folder?.Id != item.Parent.Id)
                {
                    ViewModelLocator.Current.TryGetFolderViewModel(item.Parent.GetObjectUri(), out parentFolderModel);
                }

                if (parentFolderModel != null)
                {
                    parentFolderModel.Children.RemoveAll(i => item.StreamID == i.Item?.StreamID);
                }

                // A favorite also appears as a child of the Favorites folder, so it is removed
                // there too unless its parent already is Favorites.
                if (item.Favorite != null && !item.Parent.IsFavorites())
                {
                    FolderViewModel folderViewModel;
                    ViewModelLocator.Current.TryGetFolderViewModel(MeldaRixClient.Items.GetAlias(ItemAlias.Favorites), out folderViewModel);
                    if (folderViewModel != null)
                    {
                        folderViewModel.Children.RemoveAll(i => item.StreamID == i.Item?.StreamID);
                    }
                }
            }

            if (parentFolderModel != null)
            {
                syncService.TryAddFolderContentsToQueue(parentFolderModel.Folder).Forget();
            }
        }

        /// <summary>
        /// Writes the item back to the local item service when it carries local data, then mirrors
        /// its new favorite state into the Favorites folder view model if one exists.
        /// </summary>
        protected virtual void OnToggleFavoriteMessage(ToggleFavoriteMessage msg)
        {
            if (msg.Item is ILocalItem && ((ILocalItem)msg.Item).HasLocalData)
            {
                this.AppService.ItemService.InsertOrUpdate(msg.Item.Id, msg.Item);
            }

            FolderViewModel folderModel;
            if (ViewModelLocator.Current.TryGetFolderViewModel(MeldaRixClient.Items.GetAlias(ItemAlias.Favorites), out folderModel))
            {
                // A Favorites view model whose folder is not loaded yet is left untouched.
                if (folderModel.Folder == null)
                {
                    return;
                }

                // A null Favorite means the item was unfavorited; the entry is matched by Id here,
                // not by StreamID as in the delete handler.
                if (msg.Item.Favorite == null)
                {
                    var toRemove = folderModel.Children.FirstOrDefault(i => i.Item != null && i.Item.Id == msg.Item.Id);
                    folderModel.Children.Remove(toRemove);
                }
                else
                {
                    folderModel.InsertChild(msg.Item);
                }
            }
        }

        protected virtual void OnMoveItemsCompleteMessage(MoveItemsCompleteMessage msg)
        {
            // Starts the sync service's processing of the move without awaiting it.
            serviceLocator.GetInstance<BaseSyncService>().ProcessMessageAsync(msg).Forget();
        }

        /// <summary>
        /// Acts only on completed uploads whose group has a parent, and only while connected. For
        /// each child it finds the open folder view model for the child's parent and either swaps
        /// in a freshly fetched copy of the uploaded item on the UI thread or falls back to a full
        /// refresh of that folder.
        /// </summary>
        protected virtual async void OnQueueItemCompleteMessage(QueueItemCompleteMessage msg) 
        {
            if (msg.Status == TransferStatus.Complete && msg.Type.IsUpload() && msg.Group.Parent != null)
            {
                if (msg.Group?.Parent == null)
                {
                    return;
                }

                if (!ConnectionService.IsConnected())
                {
                    return;
                }

                // Set to the first folder that needs a full refresh; the loop stops there, so
                // later children are not handled one by one.
                FolderViewModel folderToFullRefresh = null;

                foreach (var child in msg.Children)
                {
                    Constraint.NotNull(() => child.ParentUrl);

                    var parentId = CoreUtils.ParseIdFromUri(child.ParentUrl);
                    // Scans every FolderViewModel already created in ServiceLocator.Current and
                    // takes the first whose parsed folder id equals the child's parent id.
                    var folder = ServiceLocator.Current.GetAllCreatedInstances<FolderViewModel>().FirstOrDefault(i => i.Folder != null && CoreUtils.ParseIdFromItem(i.Folder) == parentId);
                    if (folder?.Folder == null)
                    {
                        continue;
                    }

                    // If the item has been replaced, the properties might have changed.
                    // Modify the old item if it exists and remove/create a new one
                    var uploadSyncQueueitem = child.SyncQueueItem as UploadSyncQueueItem;
                    // A full refresh is used when the child is not an upload queue item, when the
                    // folder is a connector item, or when the uploaded file has no ParentId.
                    if (uploadSyncQueueitem == null || CoreUtils.IsConnectorItem(folder.Folder) || uploadSyncQueueitem.UploadedFile.ParentId == null)
                    {
                        folderToFullRefresh = folder;
                        break;
                    }

                    // Builds the item's URI by substituting the file id for the parent id in the
                    // parent URL, e.g. parent URL ".../Items(p1)" with ParentId "p1" and Id "f9"
                    // gives ".../Items(f9)"; Replace changes every occurrence of the parent id.
                    var uri = new Uri(child.ParentUrl.Replace(uploadSyncQueueitem.UploadedFile.ParentId, uploadSyncQueueitem.UploadedFile.Id));

                    // Fetches the uploaded item with the folder's usual expansions plus LockedBy,
                    // which the check-out flag below is computed from.
                    var file = await AppService.MeldaRixClient.Items
                        .Get(uri)
                        .Expand(FolderFetcher.ItemExpandsString + ",LockedBy")
                        .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    Constraint.NotNull(() => file.url);

                    // Attaches locally stored data, looked up by StreamID, when any exists.
                    var localItem = await AppService.MeldaRixClient.EntityQueryProvider.ItemsService.GetLocalAsync(file.StreamID).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (localItem != null)
                    {
                        ((ILocalItem)file).SetLocalData(localItem);
                    }
                    
                    // The lambda captures this iteration's folder and file, which are declared
                    // inside the loop, so each queued UI action works on its own pair.
                    AppService.DispatcherService.CheckBeginInvokeOnUI(
                        () =>
                        {
                            folder.Children.Lock(
                                () =>
                                {
                                    // The old entry is matched by StreamID.
                                    var oldFile = folder.Children.FirstOrDefault(x => x.Item?.StreamID == file.StreamID);
                                    if (oldFile != null)
                                    {
                                        // The check-out flag is set only when an existing entry is
                                        // being replaced.
                                        if (file is AppFile)
                                        {
                                            ((AppFile)file).IsCheckedOutByCurrentUser = CoreUtils.IsCheckedOutByCurrentUser((AppFile)file, MeldaRixClient, AppService.CurrentUser);
                                        }

                                        // Unregisters the old view model by its key before
                                        // removing it from the children.
                                        ViewModelLocator.Current.UnregisterItemViewModel(oldFile.Key);
                                        folder.Children.Remove(oldFile);
                                    }

                                    // The new entry is inserted whether or not an old one was
                                    // found, at the position given by the folder's current
                                    // comparer.
                                    var newChild = file.ToViewModel(folder.Folder);
                                    newChild.LoadCapabilities().Forget();
                                    folder.Children.InsertSorted(newChild, folder.CurrentComparer);
                                });

                            // Queues the folder's contents for sync after its children have been
                            // updated.
                            serviceLocator.GetInstance<BaseSyncService>().TryAddFolderContentsToQueue(folder.Folder).Forget();
                        });
                }

                if (folderToFullRefresh != null)
                {
                    // The full refresh is also dispatched to the UI thread.
                    AppService.DispatcherService.CheckBeginInvokeOnUI(
                        async () =>
                        {
                            await folderToFullRefresh.RefreshAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        });
                }
            }
        }

        /// <summary>
        /// Forwards the message to the sync service, then stores or deletes network credentials as
        /// the status requires, and on an authentication failure reports a login error or opens the
        /// connector sign-in dialog.
        /// </summary>
        protected virtual void OnCredentialStatusMessage(CredentialStatusMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            serviceLocator.GetInstance<BaseSyncService>().ProcessMessage(msg);

            // Other credential types skip storage handling but still reach the authentication
            // handling below.
            SFNetworkCredential credential = msg.Credential as SFNetworkCredential;
            if (credential != null)
            {
                var storageProvider = serviceLocator.GetInstance<ICredentialStorageProvider>();
                // Only client instances already created in the container are affected.
                var iMeldaRixClients = serviceLocator.GetAllCreatedInstances<IMeldaRixClient>();

                if (msg.Status == CredentialStatus.Added)
                {
                    // Stored only when the user allows credential caching; a null setting counts
                    // as false.
                    if (((ILocalUser)msg.User).CanCacheCredentials.GetValueOrDefault())
                    {
                        storageProvider.StoreNetworkCredential(credential, msg.User);
                    }
                }
                else if (msg.Status == CredentialStatus.Authentication)
                {
                    // On an authentication failure the credential is removed from every created
                    // client for this resource and authentication type, then deleted from storage.
                    foreach (IMeldaRixClient client in iMeldaRixClients)
                    {
                        client.RemoveCredentials(msg.ResourceUri, credential.AuthenticationType);
                    }

                    storageProvider.DeleteNetworkCredential(credential, msg.User);
                }
            }

            if (msg.Status == CredentialStatus.Authentication)
            {
                // Failures against the provider itself go out as an error message tagged "Login";
                // any other resource opens the connector authentication dialog through the login
                // service.
                if (msg.ResourceUri.IsMeldaRixProvider())
                {
                    // The exception carries the message's schemes and the failing URI and is
                    // wrapped in a user-displayable exception.
                    WebAuthenticationException webAuthenticationException = new WebAuthenticationException(ViewModelResources.Current.InvalidAuthenticationToken, msg.Schemes);
                    webAuthenticationException.RequestUri = msg.ResourceUri;
                    var exception = new UserDisplayableException(ViewModelResources.Current.InvalidAuthenticationToken, webAuthenticationException);
                    Messenger.Send(new ErrorMessage(exception, "Login"));
                }
                else
                {
                    CurrentApp.DisplayConnectorAuthDialog(msg);
                }
            }
        }
    }
}
