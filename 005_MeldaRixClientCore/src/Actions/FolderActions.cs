/*
 * Decides whether folder operations are allowed and carries them out through the MeldaRix API
 * client held by the app service. The Can* checks build a Reason flag set: some stop at the first
 * blocking condition, while others OR every failing condition together, so callers can see all the
 * reasons at once. HasValidSelection holds the shared per-item rules used by the download, delete,
 * share and move checks. The async actions wrap their requests in SafeAction, leave breadcrumbs
 * and, in several cases, send analytics events and timings. None of the async actions calls its
 * matching check, and several change the model objects passed in (Parent, Favorite, Zone).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using AutoNotifier;

using NullGuardEx;

using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;

using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Enums;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;

namespace MeldaRix.Client.Core.Actions {
    public class FolderActions : IFolderActions {
        /// <summary>
        /// Shared service giving access to the API client, connection state, current user and
        /// reporting. Every check and action in this class reads through it.
        /// </summary>
        protected readonly ICoreAppService AppService;

        /// <summary>
        /// Stores the app service as given. Nothing else is set up here, and no member caches
        /// anything from the service.
        /// </summary>
        public FolderActions(ICoreAppService appService) {
            AppService = appService;
        }

        /// <summary>
        /// Reads the client from the app service on each access instead of keeping its own copy.
        /// </summary>
        protected Api.Client.IMeldaRixClient MeldaRixClient { get { return AppService.MeldaRixClient; } }

        [Interceptor]
        public virtual ActionCheck CanCreateFolder(Folder destination, string name, string description = null) {
            if (destination?.Info == null)
                return Reason.NotLoaded;

            var reason = Reason.Allowed;

            if (destination.IsFileBox())
                reason |= Reason.IsFileBox;

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                reason |= Reason.NoConnection;

            if (destination.Info.CanAddFolder != true)
                reason |= Reason.NoPermission;

            // A blank or whitespace-only name is reported as Unspecified next to any other flags.
            if (String.IsNullOrWhiteSpace(name))
                reason |= Reason.Unspecified;

            return reason;
        }

        [Interceptor]
        public virtual async Task<ActionResult<Folder>> CreateFolderAsync([CheckNull] Folder destination, [CheckNull]string name, string description = null) {
            // The timing object is created even when default timings are off, so the later label
            // and stop calls only run inside the same UseDefaultTimings guard.
            var eventTiming = EventTiming.GetCreateFolderTiming(EventResult.Done);

            // Declared outside the lambda so the lambda can assign it while building the folder.
            Folder folder = null;

            if (MeldaRixAnalyticsService.UseDefaultTimings) {
                AppService.ReportingService.SendEvent(EventAction.GetCreateFolder(destination.Zone));
                AppService.ReportingService.StartTiming(eventTiming);
            }


            AppService.ReportingService.LeaveBreadcrumb(CreateFolderBreadcrumb.Create.Breadcrumb);
            var result = await new SafeAction<Folder>(async () => {
                // The request carries only the name and description; the server fills in the other
                // fields of the returned folder.
                var folderRequest = new Folder { Name = name, Description = description };
                folder = await MeldaRixClient.Items.CreateFolder(destination.GetEndpointUri(), folderRequest).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Throwing here lets SafeAction report the null response as a failed result.
                if (folder == null)
                    throw new Exceptions.MeldaRixException("Folder could not be created");

                // The folder is fetched again when its Info is missing, or when it has remote
                // children but no Redirection. Only Info and Redirection are copied from the
                // second fetch; the rest of the created folder is kept.
                if (folder.Info == null || (folder.HasRemoteChildren == true && folder.Redirection == null)) {
                    //get the folder again because the csf needs the info for the side bar
                    var refreshed = await MeldaRixClient.Items.Get(folder.GetEndpointUri())
                    .Expand("Info,Redirection")
                    .Select("Info/*,Redirection/*")
                    .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    var folderSkeleton = (Folder)refreshed;
                    folder.Info = folderSkeleton.Info;
                    folder.Redirection = folderSkeleton.Redirection;       
                }

                // Links the new folder to the destination model so callers can walk up from it.
                folder.Parent = destination;
                
                return folder;
            });

            if (MeldaRixAnalyticsService.UseDefaultTimings) {
                // The timing label and the finish event both use the wrapped result, so they show
                // Done or Error to match the outcome.
                eventTiming.SetLabel(result.EventResult);
                AppService.ReportingService.StopAndSendTiming(eventTiming);
                    AppService.ReportingService.SendEvent(EventAction.GetCreateFolderFinish(result.EventResult));
            }

            return result;
        }

        /// <summary>
        /// Returns NotLoaded for a null destination and NoPermission for the "allshared" id before
        /// Info is even looked at. Otherwise the permission, connection and capability flags are
        /// ORed together.
        /// </summary>
        public virtual ActionCheck CanUpload(Folder destination, CapabilityService capabilities = null) {
            if (destination == null)
                return Reason.NotLoaded;

            var commonDescendantId = destination.Id;
            if (commonDescendantId == "allshared")
                return Reason.NoPermission;

            if (destination.Info == null)
                return Reason.NotLoaded;

            var reason = Reason.Allowed;

            if (destination.Info.CanUpload != true)
                reason |= Reason.NoPermission;

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.FileUploadRequests))
                reason |= Reason.NoConnection;

            // Without loaded capabilities, the capability rule is skipped when the static lookup
            // finds none for the destination. Otherwise a capability service is obtained from the
            // factory for the destination.
            if (capabilities == null || capabilities.IsLoaded == false) {
                if (CapabilityService.GetCapabilities(destination).Count == 0)
                    return reason;

                capabilities = CapabilityFactory.GetInstance(AppService,destination);
            }

            // A missing upload capability is forgiven only for the "proxyservice" provider, and
            // that comparison ignores case.
            if (!capabilities.SupportsUpload() && 
                !string.Equals("proxyservice", CoreUtils.GetProvider(destination), StringComparison.OrdinalIgnoreCase))
                reason |= Reason.NoCapability;

            return reason;
        }

        /// <summary>
        /// Checks the folder first. Favorites folders skip the folder-level CanDownload flag. When
        /// items are given, the per-item download rules are ORed in. With a null items argument
        /// only the folder-level flags are returned, while an empty list adds NoSelection.
        /// </summary>
        public virtual ActionCheck CanDownload(Folder folder, IEnumerable<Item> items = null) {
            if (folder?.Info == null)
                return Reason.NotLoaded;

            var reason = Reason.Allowed;

            if(!folder.IsFavorites() && folder.Info.CanDownload != true)
                reason |= Reason.NoPermission;

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.FileDownloadRequests))
                reason |= Reason.NoConnection;

            if (items == null)
                return reason;

            var list = items.ToList();
            return reason | HasValidSelection(folder, list, FolderOperation.Download);
        }

        /// <summary>
        /// Any file whose Info is missing, or whose CanDownload is anything other than an explicit
        /// false, is allowed. An explicit false is then explained by DLP or virus status where
        /// possible. For example, CanDownload false with DLP Passed and no infection gives plain
        /// NoPermission.
        /// </summary>
        public virtual ActionCheck CheckInfoForDownload(File file) {
            if (file == null)
                return Reason.NotLoaded;

            if (file.Info?.CanDownload != false)
                return Reason.Allowed;

            var reason = Reason.Allowed;

            // A DLP status that is set but is anything other than Passed counts as restricted.
            if (file.DlpInfo != null) {
                if(file.DlpInfo.Status.Enum != null && file.DlpInfo.Status != DlpStatus.Passed)
                    reason |= Reason.DlpRestricted;
            }

            if(file.VirusStatus.Enum != null && file.VirusStatus == FileVirusStatus.Infected)
                reason |= Reason.Virus;

            // NoPermission is the fallback so that a file the server refused never comes back as
            // Allowed.
            if (reason == Reason.Allowed) //haven't assigned a failure reason yet
                reason |= Reason.NoPermission;

            return reason;
        }

        /// <summary>
        /// A missing Info or a null CanDeleteCurrentItem counts as not allowed.
        /// </summary>
        public virtual bool CanDeleteFolder(Folder folderToDelete) {
            return folderToDelete != null &&
                   folderToDelete.Info != null &&
                   (folderToDelete.Info.CanDeleteCurrentItem ?? false);
        }

        /// <summary>
        /// Deletes the folder by its object URI. Unlike the bulk delete and move actions, it sends
        /// no analytics event or timing.
        /// </summary>
        public virtual async Task<ActionResult> DeleteFolderAsync([CheckNull]Folder folderToDelete) {
            AppService.ReportingService.LeaveBreadcrumb(FolderBreadcrumb.Delete.Breadcrumb);
            return await new SafeAction(async () => {
                await MeldaRixClient.Items.Delete(folderToDelete.GetObjectUri()).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            });
        }

        /// <summary>
        /// Only NotLoaded short-circuits here. The connection flag and the per-item delete rules
        /// are ORed together.
        /// </summary>
        public virtual ActionCheck CanDeleteChildItems(Folder parentFolder, IEnumerable<Item> itemsToDelete) {
            if (parentFolder?.Info == null)
                return Reason.NotLoaded;

            var reason = Reason.Allowed;

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                reason |= Reason.NoConnection;

            return reason | HasValidSelection(parentFolder, itemsToDelete.ToList(), FolderOperation.DeleteChildItems);
        }

        /// <summary>
        /// Returns the list of items actually deleted along with any exception. When a per-item
        /// delete fails partway, the list holds only the items deleted before the failure.
        /// </summary>
        public virtual async Task<ActionResult<IList<Item>>> DeleteChildItemsAsync(
            Folder parentFolder,
            IEnumerable<Item> itemsToDelete,
            bool singleVersion = false,
            CapabilityService capabilities = null
        ) {
            AppService.ReportingService.LeaveBreadcrumb(FolderBreadcrumb.DeleteSelected.Breadcrumb);

            // The input is materialized once, so the events, the bulk request and the loop all see
            // the same items.
            var temp = itemsToDelete.ToList();
            if (MeldaRixAnalyticsService.UseDefaultTimings) {
                AppService.ReportingService.SendEvent(EventAction.GetDeleteItemStart(temp));
                AppService.ReportingService.StartTiming(EventTiming.GetDeleteItemTiming());
            }

            var itemsDeleted = new List<Item>(temp.Count);
            var result = await new SafeAction(async () => {
                // The bulk request is used only when capabilities are passed in, loaded and
                // support bulk delete. Otherwise each item is deleted one at a time.
                if (capabilities != null && capabilities.IsLoaded &&
                    capabilities.SupportsBulkDelete()) {
                    await MeldaRixClient.Items.BulkDelete(
                        parentFolder.GetObjectUri(),
                        temp.Select(x => singleVersion ? x.Id : x.StreamID)
                    ).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    // Bulk delete is all or nothing here: items are recorded only after the whole
                    // request returns.
                    itemsDeleted.AddRange(temp);
                } else {
                    foreach (var item in temp) {
                        // The negated flag is passed to GetObjectUri, while Delete gets
                        // singleVersion as is.
                        var uri = item.GetObjectUri(!singleVersion);
                        await AppService.MeldaRixClient.Items.Delete(uri, singleVersion)
                           .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        // An item is recorded only after its own delete returns, so a failure
                        // leaves the earlier items in the list.
                        itemsDeleted.Add(item);
                    }
                }
            });

            if (MeldaRixAnalyticsService.UseDefaultTimings) {
                AppService.ReportingService.SendEvent(EventAction.GetDeleteItemFinish(result.EventResult));
                AppService.ReportingService.StopAndSendTiming(EventTiming.GetDeleteItemTiming(result.EventResult));
            }

            // Combines the deleted items with the wrapper's exception, so callers get partial
            // progress and the error together.
            return ActionResult.Create<IList<Item>>(itemsDeleted, result.Exception);
        }

        /// <summary>
        /// Runs the rules for the given operation on each item and ORs the results. For example,
        /// one file that lacks permission and one FileBox item give NoPermission|IsFileBox. Each
        /// item stops at its first failing rule.
        /// </summary>
        private ActionCheck HasValidSelection(Folder parentFolder, IList<Item> items, FolderOperation operation) {

            // An empty list returns early, which also keeps Aggregate below from running on an
            // empty sequence.
            if (items == null || items.Count == 0)
                return Reason.NoSelection;

            if (parentFolder.Info == null) //should never get here
                return Reason.NotLoaded;

            // For each item: a null item is NotLoaded, a FileBox item is IsFileBox, and a folder
            // with no Info is NotLoaded.
            return items.Select(x => {
                if (x == null)
                    return Reason.NotLoaded;

                if (x.IsFileBox())
                    return Reason.IsFileBox;

                var folder = x as Folder;
                if (folder != null && folder.Info == null)
                    return Reason.NotLoaded;

                switch (operation) {
                    case FolderOperation.Send:
                        if (x is SymbolicLink)
                            return Reason.IsConnector;

                        // The item's own Info is used when present; otherwise the parent folder's
                        // Info decides CanSend.
                        if ((x.GetItemInfo() ?? parentFolder.Info).CanSend != true)
                            return Reason.NoPermission;
                        break;
                    case FolderOperation.Download:
                        var file = x as File;
                        // Files go through CheckInfoForDownload, which may add several flags, such
                        // as DlpRestricted or Virus, for one file.
                        if (file != null)
                            return CheckInfoForDownload(file).Reason;

                        if ((x.GetItemInfo() ?? parentFolder.Info).CanDownload != true)
                            return Reason.NoPermission;
                        break;
                    case FolderOperation.DeleteChildItems:
                    case FolderOperation.MoveChildItems:
                        // A locked file blocks the delete or move only when it reports it is not
                        // checked out by the current user.
                        var fileInfo = x as AppFile;
                        if (fileInfo?.FileLockInfo != null || fileInfo?.LockedBy != null) {
                            if (fileInfo.IsCheckedOutByCurrentUser == false)
                                return Reason.IsCheckedOut;
                        }

                        if (x is SymbolicLink)
                            return Reason.IsConnector;

                        var info = x.GetItemInfo();

                        // An item with its own Info is judged by CanDeleteCurrentItem. Without it,
                        // the parent's CanDeleteChildItems decides.
                        if (info != null) {
                            if (info.CanDeleteCurrentItem != true)
                                return Reason.NoPermission;
                        }
                        else {
                            if (parentFolder.Info.CanDeleteChildItems != true)
                                return Reason.NoPermission;
                        }
                        break;
                    default:
                        // Only Send, Download, DeleteChildItems and MoveChildItems are handled;
                        // any other operation throws.
                        throw new ArgumentOutOfRangeException("operation");
                }

                return Reason.Allowed;
            }).Aggregate((r1, r2) => r1 | r2);
        }

        /// <summary>
        /// Returns false at the first disqualifying condition: capabilities not loaded or no
        /// favorites support, no item id, a symbolic link, a connector group id, the "shareconnect"
        /// provider, a FileBox item, or no modify connection.
        /// </summary>
        public virtual bool CanToggleFavorite(CapabilityService capabilities, Item item) {
            if (capabilities == null || capabilities.IsLoaded == false || capabilities.SupportsFavorites(item) == false)
                return false;

            if (item?.Id == null)
                return false;

            if (item is SymbolicLink)
                return false;

            if (item.Id.IsConnectorGroup())
                return false;
             if (string.Equals(CoreUtils.GetProvider(item), "shareconnect"))
                return false;
            return item.IsFileBox() == false &&
                AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests);
        }

        /// <summary>
        /// Flips the favorite state of the given item and returns that same instance, now updated.
        /// </summary>
        public virtual async Task<ActionResult<Item>> ToggleFavoriteAsync([CheckNull]Item item) {
            return await new SafeAction<Item>(async () => {
                var currentUser = AppService.CurrentUser;
                // An existing Favorite means removal, done through the favorite's own url.
                if (item.Favorite != null) {
                    await AppService.MeldaRixClient.Favorites.Delete(item.Favorite.url)
                        .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    item.Favorite = null;
                    // Raises change notices for Favorite and IsFavorite only when the item
                    // implements IAutoNotifier.
                    var notifier = item as IAutoNotifier;
                    if (notifier != null) {
                        notifier.OnPropertyChanged("Favorite");
                        notifier.OnPropertyChanged("IsFavorite");
                    }

                    AppService.ReportingService.SendEvent(EventAction.GetRemoveFavorite());
                }
                else {
                    // The new favorite carries only the item's StreamID and is created under the
                    // current user's URI.
                    var favorite = new Favorite {
                        Item = new Item {
                            StreamID = item.StreamID
                        }
                    };

                    var favoritedItem = await AppService.MeldaRixClient.Favorites.CreateByUser(currentUser.GetObjectUri(), favorite)
                        .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    item.Favorite = favoritedItem;

                    var notifier = item as IAutoNotifier;
                    if(notifier != null) {
                        notifier.OnPropertyChanged("Favorite");
                        notifier.OnPropertyChanged("IsFavorite");
                    }

                    AppService.ReportingService.SendEvent(EventAction.GetAddFavorite());
                }

                return item;
            });
        }

        /// <summary>
        /// Unlike CanCreateFolder, missing capabilities or Info and a lack of connection return a
        /// single reason right away.
        /// </summary>
        public virtual ActionCheck CanShare(
            CapabilityService capabilities,
            Folder parentFolder,
            IEnumerable<Item> items = null,
            ShareMode mode = ShareMode.Any,
            AccountPreferences accountPreferences = null
        ) {
            if (capabilities == null || capabilities.IsLoaded == false || parentFolder?.Info == null)
                return Reason.NotLoaded;

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                return Reason.NoConnection;

            var itemsList = items?.ToList();
            var reason = Reason.Allowed;

            // Direct links take a separate path: they need the capability and exactly one selected
            // item, and they skip the selection rules.
            if (mode == ShareMode.GetDirectLink) {
                if (capabilities.SupportsDirectSendLink() == false)
                    reason |= Reason.NoCapability;

                if (itemsList == null || itemsList.Count != 1)
                    reason |= Reason.Unspecified;

                return reason;
            }

            // Modes not listed in this switch add no capability flag.
            switch (mode) {
                case ShareMode.Any:
                    if (capabilities.SupportsGetSendLink() == false && capabilities.SupportsSharingSend() == false)
                        reason |= Reason.NoCapability;
                    break;

                case ShareMode.Send:
                    if (capabilities.SupportsSharingSend() == false )
                        reason |= Reason.NoCapability;
                    break;

                case ShareMode.GetSendLink:
                    if (capabilities.SupportsGetSendLink() == false)
                        reason |= Reason.NoCapability;
                    // Explicit preferences win; otherwise the current user's account preferences
                    // are used. Requiring a login on download blocks a send link.
                    accountPreferences = accountPreferences ?? AppService.CurrentUser?.Account?.Preferences;
                    if (accountPreferences?.RequireLoginOnDownload == true)
                        reason |= Reason.NoPermission;
                    break;
            }

            // With no selected items, the current folder's CanSend flag decides whether sharing is
            // allowed.
            if (itemsList.IsNullOrEmpty()) {
                //no selection- use the current folder
                if (parentFolder.Info.CanSend == true)
                    return reason;

                return reason | Reason.NoPermission;
            }

            // check for mixed providers
            if (itemsList.Select(CoreUtils.GetProvider).Distinct().Count() > 1)
                reason |= Reason.IsConnector;

            // For example, two items from different providers give Distinct count 2, so
            // IsConnector is set and the Send rules are still ORed in.
            return reason | HasValidSelection(parentFolder, itemsList, FolderOperation.Send);
        }

        /// <summary>
        /// Loads every child of the destination and returns the first whose Name or FileName
        /// matches exactly, or null if none match. A match gets its Parent set to the destination.
        /// </summary>
        public async Task<ActionResult<Item>> FindChildAsync([CheckNull] Folder destination, [CheckNull] string name) {
            return await new SafeAction<Item>(async () => {
                var item = (await AppService.MeldaRixClient.Items.GetChildren(destination.url).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                    .Feed.FirstOrDefault(child => child.Name == name || child.FileName == name);

                if (item != null)
                    item.Parent = destination;

                return item;
            });
        }

        /// <summary>
        /// Missing inputs and a lack of connection return a single reason. Beyond that, the move
        /// capability for the destination, the per-item move rules and the destination checks are
        /// ORed together.
        /// </summary>
        public ActionCheck CanMove(CapabilityService capabilities, Folder source, IEnumerable<Item> items, Folder destination = null) {
            if (source == null || items == null || capabilities == null || capabilities.IsLoaded == false)
                return new ActionCheck(Reason.NotLoaded);

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                return new ActionCheck(Reason.NoConnection);

            var reason = Reason.Allowed;
            if (!capabilities.SupportsMove(CoreUtils.GetEndpointUri(destination)))
                reason |= Reason.NoCapability;

            var selection = items.ToList();
            var selectionCheck = this.HasValidSelection(source, selection, FolderOperation.MoveChildItems);

            // The selection flags are merged only when the selection check converts to false.
            if (!selectionCheck)
                reason |= (Reason)selectionCheck;

            // With no destination chosen yet, only the source and selection checks apply.
            if (destination == null)
                return new ActionCheck(reason);

            // Check for recursive move
            var parent = (Item)destination;
            // Walks up from the destination through Parent links. For example, moving folder A
            // into A/B finds A among B's ancestors and sets RecursiveMove. The walk only reaches
            // as far as the loaded Parent chain.
            while (parent != null) {
                if (selection.Any(i => i.Id == parent.Id)) {
                    reason |= Reason.RecursiveMove;
                    break;
                }
                parent = parent.Parent;
            }

            // Check if destination and source is the same
            if (destination.Id == source.Id)
                reason |= Reason.SameSourceAndDestination;

            // Check if destination is FileBox
            if (destination.IsFileBox())
                reason |= Reason.IsFileBox;

            // Handle AllShared
            if (destination.IsAllShared()) {
                // Viewers moving only folders into AllShared keep the flags found so far. Any
                // other AllShared move adds NoPermission. Both paths return before the upload
                // check.
                if (AppService.CurrentUser.Roles.Any(i => i == UserRole.IsViewer)) {
                    if (selection.All(i => i is Folder)) {
                        return (ActionCheck)reason;
                    }
                }
                return reason |= Reason.NoPermission;
            }

            // The destination must accept uploads, but NoCapability from that check is dropped, so
            // only the move capability test above sets that flag.
            var uploadCheck = this.CanUpload(destination, capabilities);
            if (uploadCheck.Reason.HasFlag(Reason.NoCapability))
                uploadCheck = new ActionCheck(uploadCheck.Reason & ~Reason.NoCapability);

            return reason | (Reason)uploadCheck;
        }

        /// <summary>
        /// Moves each item by updating its parent, one request per item. It returns the moved pairs
        /// along with an overall result and any exception.
        /// </summary>
        public async Task<ActionResult<MoveItemsCompleteMessage>> MoveAsync(
            Folder source,
            Folder destination,
            IEnumerable<Item> itemsToMove
        ) {
            AppService.ReportingService.LeaveBreadcrumb(MoveItemsBreadcrumb.MoveSelected.Breadcrumb);

            var items = itemsToMove.ToList();
            var movedItems = new List<MovedItemPair>();

            var result = await new SafeAction(async () => {
                // A destination without Zone is fetched again with Zone expanded, and the model is
                // updated in place.
                if (destination.Zone == null) {
                    var zoneItem = await AppService.MeldaRixClient.Items.Get(destination.GetObjectUri(true))
                        .Expand("Zone")
                        .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    destination.Zone = zoneItem.Zone;
                }

                // The start event and timing are sent after the zone lookup, inside the wrapped
                // work. The finish event below is always sent.
                AppService.ReportingService.SendEvent(EventAction.GetMoveItemStart(items));
                AppService.ReportingService.StartTiming(EventTiming.GetMoveItemTiming(EventResult.Done));

                var endpointUri = CoreUtils.GetEndpointUri(destination);
                // The parent id is parsed from the endpoint URI rather than taken from
                // destination.Id.
                var id = CoreUtils.ParseIdFromUri(endpointUri.ToString());

                foreach (var i in items) {
                    var parent = new Item {
                        Id = id,
                        url = endpointUri
                    };
                    // The update payload carries only the new parent, plus the name fields for
                    // MeldaRix-provider items and a template id when one is set.
                    var updateItem = new Item {
                        Parent = parent
                    };

                    // Account folders also have names. In this case we do not want to change the name
                    // which is why we check first
                    if (CoreUtils.IsMeldaRixProvider(i)) {
                        updateItem.Name = i.Name;
                        updateItem.FileName = i.Name;
                    }


                    //Save the AssociatedFolderTemplateID if needed
                    if (!string.IsNullOrEmpty(i.AssociatedFolderTemplateID)) {
                        updateItem.AssociatedFolderTemplateID = i.AssociatedFolderTemplateID;
                    }

                    // The server's returned item gets the stub parent; the caller's original item
                    // is pointed at the destination model.
                    var item = await AppService.MeldaRixClient.Items.Update(i.GetObjectUri(true), updateItem).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    item.Parent = parent;

                    // Set the parent for the existing item too to be updated.
                    i.Parent = destination;

                    movedItems.Add(new MovedItemPair(i, item));
                }
            });

            var itemCount = items.Count;
            MoveItemsCompleteResult moveResult;
            EventResult eventResult;

            // The outcome comes from counts. For example, three items with a failure on the third
            // leave two pairs, giving PartialSuccess. None moved, including an empty selection,
            // gives Failed, and both of those cases report Error.
            if (movedItems.Count == 0) {
                moveResult = MoveItemsCompleteResult.Failed;
                eventResult = EventResult.Error;
            }
            else if (movedItems.Count < itemCount) {
                moveResult = MoveItemsCompleteResult.PartialSuccess;
                eventResult = EventResult.Error;
            }
            else {
                moveResult = MoveItemsCompleteResult.Success;
                eventResult = EventResult.Done;
            }

            AppService.ReportingService.SendEvent(EventAction.GetMoveItemFinish(eventResult));
            AppService.ReportingService.StopAndSendTiming(EventTiming.GetMoveItemTiming(eventResult));

            return ActionResult.Create(new MoveItemsCompleteMessage(destination, movedItems, moveResult), result.Exception);
        }

        /// <summary>
        /// Missing Info or capabilities and a lack of connection return at once. Only an
        /// AccountUser may request files.
        /// </summary>
        public virtual ActionCheck CanRequestFiles(
            CapabilityService capabilities,
            Folder destination,
            ShareMode mode = ShareMode.Any,
            AccountPreferences accountPreferences = null
        ) {
            if (destination?.Info == null || capabilities == null || capabilities.IsLoaded == false)
                return Reason.NotLoaded;

            if(!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                return Reason.NoConnection;

            var user = AppService.CurrentUser as AccountUser;
            if (user == null)
                return Reason.NoPermission;

            var reason = Reason.Allowed;

            switch (mode) {
                case ShareMode.Any:
                    if (capabilities.SupportsGetRequestLink() == false && capabilities.SupportsSharingRequest() == false)
                        reason |= Reason.NoCapability;
                    break;
                case ShareMode.Request:
                    if (capabilities.SupportsSharingRequest() == false)
                        reason |= Reason.NoCapability;
                    break;
                case ShareMode.GetRequestLink:
                    if (capabilities.SupportsGetRequestLink() == false)
                        reason |= Reason.NoCapability;
                    // Explicit preferences win; requiring a login on upload blocks a request link.
                    accountPreferences = accountPreferences ?? AppService.CurrentUser.Account?.Preferences;
                    if (accountPreferences?.RequireLoginOnUpload == true)
                        reason |= Reason.NoPermission;
                    break;
            }

            // The destination must allow uploads and must not be the "allshared" id.
            if (destination.Info.CanUpload != true || 
                destination.Id == "allshared")
                reason |= Reason.NoPermission;

            return reason;
        }


        /// <summary>
        /// Connector items cannot be streamed. Other files go through the download check with their
        /// parent, and a parent that is not a loaded Folder gives NotLoaded.
        /// </summary>
        public ActionCheck CanStreamFile(File file) {
            if (file == null) {
                return Reason.NotLoaded;
            }
            if (file.IsConnectorItem()) {
                return Reason.IsConnector;
            }

            return this.CanDownload(file.Parent as Folder, new[] { file });
        }


        #region Stream Link

        /// <summary>
        /// Asks the download endpoint for a DownloadSpecification and returns its URL instead of
        /// the file content.
        /// </summary>
        public async Task<ActionResult<Uri>> GetFileStreamLinkAsync(File file) {
            return await new SafeAction<Uri>(async () => {
                var downloadSpec = await MeldaRixClient.Items.Download(file.GetObjectUri())
                    .Expect<DownloadSpecification>()
                    .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return downloadSpec.DownloadUrl;
            });
        }

        #endregion

        #region Direct Links
        
        /// <summary>
        /// Creates a share for a stub carrying only the item's Id and url, sending the request
        /// against the item's own url as the base.
        /// </summary>
        public async Task<ActionResult<Share>> CreateDirectLinkAsync(Item item) {
            return await new SafeAction<Share>(async () => {
                var request = new Share {
                    Items = new[] {
                            new Item {
                                Id = item.Id,
                                url = item.url
                            }
                        }
                };

                var result = await MeldaRixClient.Shares.Create(request, false, true)
                .WithBaseUri(item.url)
                .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                return result;
            });
        }

        #endregion
    }
}
