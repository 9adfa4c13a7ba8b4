/*
 * Decides whether delete, note editing, rename, web-link, copy and thumbnail actions are allowed
 * for items, and runs them against the MeldaRix API. The Can… checks combine the connection
 * service's capability flags, per-item info, provider and parent or destination folder into a
 * Reason set or a boolean. The matching async methods send requests through the shared
 * MeldaRixClient inside SafeAction and return its ActionResult. Rename and copy send start and
 * finish events and a timing around the request. Thumbnail requests first resolve a redirection,
 * then download the image, and keep a bounded list of item ids whose thumbnails were found
 * unavailable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Enums;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using NullGuardEx;

namespace MeldaRix.Client.Core.Actions
{
    public class ItemActions : IItemActions
    {
        /// <summary>
        /// Trim threshold for badThumbnails: AddBadThumbnail removes only when Count is above 50
        /// before appending, so the list levels off at 51 entries.
        /// </summary>
        private const int BadThumbnailCacheSize = 50;

        protected readonly ICoreAppService AppService;

        /// <summary>
        /// Item ids whose thumbnail fetch was judged unavailable, oldest at the front;
        /// GetThumbnailAsync checks it with a linear Contains before making any request.
        /// </summary>
        private readonly LinkedList<string> badThumbnails = new LinkedList<string>();

        public ItemActions(ICoreAppService appService) { AppService = appService; }

        protected IMeldaRixClient MeldaRixClient => AppService.MeldaRixClient;

        /// <summary>
        /// Collects every blocking reason as flags rather than stopping at the first one, so
        /// Allowed is returned only when no check adds a flag.
        /// </summary>
        public ActionCheck CanDelete(Item item, Folder parentFolder)
        {
            Reason reasons = Reason.Allowed;
            ItemInfo itemInfo = item.GetItemInfo();

            // Comparing to false means missing info adds nothing here; that case falls back to the
            // parent folder's child permission further down.
            if (itemInfo?.CanDeleteCurrentItem == false)
                reasons |= Reason.NoPermission;
            if (!((ConnectionCapability) AppService.ConnectionService.ConnectionCapabilities).HasFlag(
                ConnectionCapability.ExecuteModifyRequests))
                reasons |= Reason.NoConnection;

            AppFile appFile = item as AppFile;
            // A locked or checked-out file blocks deletion only when IsCheckedOutByCurrentUser is
            // explicitly false, so the current user's own checkout does not block it.
            if (appFile?.FileLockInfo != null || appFile?.LockedBy != null)
                if (appFile.IsCheckedOutByCurrentUser == false)
                    reasons |= Reason.IsCheckedOut;
            if (item is SymbolicLink)
                reasons |= Reason.IsConnector;

            if (itemInfo == null)
                if (parentFolder?.Info?.CanDeleteChildItems == false)
                    reasons |= Reason.NoPermission;

            return reasons;
        }

        /// <summary>
        /// The breadcrumb is left before the request. singleversion is passed straight to the
        /// Delete request.
        /// </summary>
        public async Task<ActionResult> DeleteAsync([CheckNull] Item itemToDelete, bool singleversion = false)
        {
            AppService.ReportingService.LeaveBreadcrumb(FolderBreadcrumb.Delete.Breadcrumb);

            return await new SafeAction(async delegate
            {
                await AppService.MeldaRixClient.Items
                    .Delete(itemToDelete.GetObjectUri(), singleversion)
                    .ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            });
        }


        /// <summary>
        /// A null item passes the SymbolicLink test, so the result then depends only on the
        /// capabilities and the modify-request connection flag.
        /// </summary>
        public bool CanEditNotes(CapabilityService capabilities, Item item = null)
        {
            return capabilities != null && !(item is SymbolicLink) && capabilities.SupportsDescription() &&
                   ((ConnectionCapability) AppService.ConnectionService.ConnectionCapabilities).HasFlag(
                       ConnectionCapability.ExecuteModifyRequests);
        }

        public async Task<ActionResult<Item>> EditNotesAsync([CheckNull] Item item, string description)
        {
            // An unchanged description short-circuits to a result holding the same item, with no
            // request sent.
            if (item.Description == description)
                return ActionResult.Create(item, null);
            return await new SafeAction<Item>(async delegate
            {
                // The update body carries only Description. The local item is changed afterwards,
                // so it stays untouched if ExecuteAsync throws.
                Item response = await MeldaRixClient.Items.Update(item.url, new Item {Description = description})
                    .ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                item.Description = description;
                return response;
            });
        }
        
        /// <summary>
        /// Checks run in order and return at the first decisive one: null item, no modify
        /// connection, blocked provider, file box, folder permission, then parent permission.
        /// </summary>
        public bool CanRename(Item item, Folder parentFolder = null, CapabilityService capabilities = null)
        {
            if (item == null)
                return false;

            if (!((ConnectionCapability)AppService.ConnectionService.ConnectionCapabilities).HasFlag(ConnectionCapability.ExecuteModifyRequests))
                return false;

            // The provider blocklist applies only when capabilities are missing, not loaded, or
            // don't report rename support; loaded rename support bypasses it.
            if (capabilities?.IsLoaded != true || !capabilities.SupportsRename())
            {
                string provider = CoreUtils.GetProvider(item);
                if (Providers.IsOffice365Connector(provider) || Providers.IsPersonalCloudConnector(provider) || 
                    string.Equals(provider, "documentum", StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            if (item.IsFileBox())
                return false;

            // A folder is renamable only when its own info reports CanDeleteCurrentItem as true;
            // null info yields false.
            if (item is Folder folder)
                return folder.Info?.CanDeleteCurrentItem == true;

            // For other items, a parent with info that isn't the favorites folder decides through
            // CanDeleteChildItems. Otherwise rename falls through to allowed.
            if (!parentFolder.IsFavorites() && parentFolder?.Info != null)
                return parentFolder.Info.CanDeleteChildItems == true;

            return true;
        }

        public async Task<ActionResult<Item>> RenameAsync([CheckNull] Item item, string newName)
        {
            // Skips the request only when both Name and FileName already equal newName; if just
            // one differs, both are sent.
            if (item.Name == newName && item.FileName == newName)
                return ActionResult.Create(item, null);

            AppService.ReportingService.LeaveBreadcrumb(ItemBreadcrumb.Rename.Breadcrumb);

            AppService.ReportingService.SendEvent(EventAction.GetRenameStart(item));
            // The timing starts labelled Done and is relabelled with the real outcome once the
            // action finishes.
            EventTiming timing = EventTiming.GetRenameTiming(EventResult.Done);
            AppService.ReportingService.StartTiming(timing);

            ActionResult<Item> result = await new SafeAction<Item>(async delegate
            {
                Constraint.NotNull(() => item.url);
                // The boolean passed to GetObjectUri is true only for a File whose url is not a
                // connector item.
                Item renamedItem = await AppService.MeldaRixClient.Items.Update(
                    item.GetObjectUri(
                        item as MeldaRix.Api.Client.Models.File != null && !CoreUtils.IsConnectorItem(item.url)),
                    new Item { Name = newName, FileName = newName })
                    .ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // query the server for an up-to-date item
                renamedItem = await MeldaRixClient.Items.Get(renamedItem.GetObjectUri(true)).ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Both local fields take the server's Name, so FileName follows the name the
                // server settled on, not newName.
                item.Name = renamedItem.Name;
                item.FileName = renamedItem.Name;

                // return the up-to-date item
                return renamedItem;
            });

            // The finish event and timing are sent after SafeAction returns, whether or not the
            // rename succeeded.
            AppService.ReportingService.SendEvent(EventAction.GetRenameFinish(result.EventResult));
            timing.SetLabel(result.EventResult);
            AppService.ReportingService.StopAndSendTiming(timing);

            return result;
        }

        /// <summary>
        /// Needs url and Id, excludes connector groups and items, and requires both the
        /// read-request flag and a live connection.
        /// </summary>
        public bool CanGetWebAppLink(Item item)
        {
            return item != null &&
                   item.url != null && item.Id != null &&
                   !CoreUtils.IsConnectorGroup(item.Id) &&
                   !CoreUtils.IsConnectorItem(item.url) &&
                   ((ConnectionCapability)AppService.ConnectionService.ConnectionCapabilities).HasFlag(ConnectionCapability.ExecuteReadRequests) &&
                   AppService.ConnectionService.IsConnected();
        }

        public async Task<ActionResult<Redirection>> GetWebAppLinkAsync([CheckNull] Item item)
        {
            // The delegate returns the request task directly instead of awaiting it inside.
            return await new SafeAction<Redirection>(delegate
            {
                return AppService.MeldaRixClient.Items.WebAppLink(item.GetObjectUri(true)).ExecuteAsync();
            });
        }

        public ActionCheck CanCopy(IList<Item> items, Folder destination = null)
        {
            // An empty list or a null first item stops early. Capabilities are taken from the
            // first item only.
            if (items.IsNullOrEmpty() || items[0] == null)
                return Reason.NotLoaded;

            CapabilityService capabilities = CapabilityFactory.GetInstance(AppService, items[0]);

            if (!capabilities.IsLoaded)
                return Reason.NotLoaded;

            Reason reasons = Reason.Allowed;

            if (!((ConnectionCapability)AppService.ConnectionService.ConnectionCapabilities).HasFlag(ConnectionCapability.ExecuteModifyRequests))
                reasons |= Reason.NoConnection;

            if (!capabilities.SupportsCopy(CoreUtils.GetEndpointUri(destination)))
                reasons |= Reason.NoCapability;

            if (items.Any(i => i.IsFileBox()))
                reasons |= Reason.IsFileBox;

            // Only info that explicitly denies download adds NoPermission; items without info
            // pass.
            if (items.Select(i => i.GetItemInfo()).Any(i => i != null && i.CanDownload == false))
                reasons |= Reason.NoPermission;

            if (items.Any(i => i is SymbolicLink))
                reasons |= Reason.IsConnector;

            // check if all items are from the same provider
            if (items.Select(CoreUtils.GetProvider).Distinct().Count() > 1)
                reasons |= Reason.Unspecified;

            // Any not-loaded destination returns NotLoaded alone, discarding reasons gathered so
            // far.
            if (destination != null)
            {
                CapabilityService destCapabilities = CapabilityFactory.GetInstance(AppService, destination);

                if (destination.Info == null || !destCapabilities.IsLoaded)
                    return Reason.NotLoaded;

                // The all-shared destination accepts only folders and needs CanAddFolder. Copying
                // one file there adds NoPermission even if CanUpload is true.
                if (destination.IsAllShared())
                {
                    if (destination.Info.CanAddFolder != true || !items.All(i => i is Folder))
                        reasons |= Reason.NoPermission;
                }
                else if (destination.Info.CanUpload != true)
                {
                    reasons |= Reason.NoPermission;
                }

                if (!destCapabilities.SupportsCopy())
                    reasons |= Reason.NoCapability;
            }

            return reasons;
        }

        /// <summary>
        /// Items are copied one at a time in list order. A scheduled asynchronous operation for one
        /// item is recorded and the loop continues with the next.
        /// </summary>
        public async Task<ActionResult<List<Item>>> CopyItemsAsync(IList<Item> items, Folder destination)
        {
            AsyncOperationScheduledException asyncOperation = null;

            async Task<List<Item>> copyItems()
            {
                // A connector source is addressed by the destination url string, anything else by
                // the destination Id.
                string destinationId = CoreUtils.IsConnectorItem(items[0])
                    ? destination.url.ToString()
                    : destination.Id;

                var copies = new List<Item>();
                foreach (Item item in items)
                {
                    try
                    {
                        var copiedItem = await AppService.MeldaRixClient.Items
                            .Copy(item.GetObjectUri(), destinationId)
                            .ExecuteAsync()
                            .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                        // workaround for item-copy, where folder connector's info.Id != id of the copied item
                        if (destination.Id == item.Parent?.Id && copiedItem is AppFile appFile && item is AppFile oldItem)
                        {
                            // Carries lock and checkout state from the source file onto the copy
                            // made in the same folder.
                            appFile.FileLockInfo = oldItem.FileLockInfo;
                            appFile.LockedBy = oldItem.LockedBy;
                            appFile.IsCheckedOutByCurrentUser = oldItem.IsCheckedOutByCurrentUser;
                        }

                        copies.Add(copiedItem);
                    }
                    catch (AsyncOperationScheduledException exception)
                    {
                        asyncOperation = exception;
                    }
                }

                return copies;
            }

            // A null or empty list returns an empty success result without sending events or
            // timing.
            if (items.IsNullOrEmpty())
                return ActionResult.Create(new List<Item>(), null);

            AppService.ReportingService.SendEvent(EventAction.GetCopyItemStart(items));
            EventTiming timing = EventTiming.GetCopyItemTiming(EventResult.Done);
            AppService.ReportingService.StartTiming(timing);

            asyncOperation = null;
            var result = await new SafeAction<List<Item>>(copyItems);
            // A scheduled operation replaces the whole result. For three items where the second is
            // scheduled, the two finished copies are dropped and the last recorded exception is
            // returned.
            if (asyncOperation != null)
                result = ActionResult.Create<List<Item>>(asyncOperation);

            AppService.ReportingService.SendEvent(EventAction.GetCopyItemFinish(result.EventResult));
            timing.SetLabel(result.EventResult);
            AppService.ReportingService.StopAndSendTiming(timing);
            return result;
        }

        public async Task<ActionResult<Stream>> GetThumbnailAsync([CheckNull] Item item,
            ThumbnailSize size, CancellationToken? cancellationToken = null)
        {
            async Task<HttpResponseMessage> GetResponse()
            {
                // Small_75 maps to 75; every other ThumbnailSize value requests 600.
                int selectedSize = size == ThumbnailSize.Small_75 ? 75 : 600;
                // redirect=false asks the Thumbnail action for a Redirection object carrying the
                // image URI, instead of following it.
                var redirection = await new Query<Redirection>(AppService.MeldaRixClient)
                    .Uri(item.GetObjectUri())
                    .Action("Thumbnail")
                    .QueryString("redirect", false)
                    .QueryString("size", selectedSize)
                    .ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // The image URI comes from the Redirection, so it is fetched with a plain
                // HttpClient rather than through MeldaRixClient.
                var client = new HttpClient();
                // The cancellation token applies only to this image download, not to the
                // redirection query above.
                return await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, redirection.Uri), cancellationToken ?? CancellationToken.None)
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // A previously failed id returns unavailable immediately, with no network call.
            if (badThumbnails.Contains(item.Id))
                return ActionResult.Create<Stream>(new ThumbnailUnavailableException());

            var uri = item.GetObjectUri();

            // Items without a URI and connector items never get thumbnails.
            if (uri == null || CoreUtils.IsConnectorItem(uri))
                return ActionResult.Create<Stream>(new ThumbnailUnavailableException());

            if (!AppService.ConnectionService.IsConnected())
                return ActionResult.Create<Stream>(new ThumbnailUnavailableException());

            var responseAction = await new SafeAction<HttpResponseMessage>(GetResponse);

            if (!responseAction.Success)
            {
                // Only ODataException failures are remembered; other failures leave the id
                // retryable on the next call.
                if (responseAction.Exception is ODataException)
                    AddBadThumbnail(item.Id);
                return ActionResult.Create<Stream>(new ThumbnailUnavailableException(responseAction.Exception));
            }

            // The server can mark a thumbnail invalid through this header even on a successful
            // response; that id is then cached as bad.
            if (responseAction.Result.Headers.TryGetValues("X-Valid-Thumbnail", out var validThumbnail) && validThumbnail.Contains("false"))
            {
                AddBadThumbnail(item.Id);
                return ActionResult.Create<Stream>(new ThumbnailUnavailableException());
            }

            var result = await responseAction.Result.Content.ReadAsStreamAsync()
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            return ActionResult.Create(result, null);
        }

        /// <summary>
        /// Appends id at the end after dropping the oldest when more than 50 are held. Duplicates
        /// are not checked, since callers reach this only after Contains has already returned false
        /// for the id.
        /// </summary>
        private void AddBadThumbnail(string id)
        {
            if (badThumbnails.Count > BadThumbnailCacheSize)
                badThumbnails.RemoveFirst();

            badThumbnails.AddLast(id);
        }
    }
}
