using NullGuardEx;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Base implementation that can be overriden. Performs business logic that should be consistent across all 
    /// apps platforms. Do not show UI in these class. The AppServices shouldn't be as they should make the same
    /// API calls regardless of platform.
    /// </summary>
    public class AccessControlActions : IAccessControlActions
    {
        protected readonly ICoreAppService AppService;
        
        public AccessControlActions(ICoreAppService appService)
        {
            AppService = appService;
        }

        /// <summary>
        /// Check if the AccessControl object allows editing the permissions for the folder.  
        /// 
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public ActionCheck CanManagePermissions(Folder folder, User currentUser)
        {
            // A missing folder, folder Info or user is reported as NotLoaded rather than
            // NoPermission, so callers can tell "still loading" apart from "denied".
            if (folder == null || folder.Info == null || currentUser == null)
            {
                return Reason.NotLoaded;
            }
            
            // Symbolic links are rejected before Info is read, so a link never reports Allowed
            // even when its Info says it can manage permissions.
            if (folder is SymbolicLink)
            {
                return Reason.IsConnector;
            }
            
            // A null CanManagePermissions flag counts as false, giving NoPermission.
            return folder.Info.CanManagePermissions.GetValueOrDefault() ? Reason.Allowed : Reason.NoPermission;
        }


        /// <summary>
        /// This Action asks if this item can use the add user functionality.  This will be useful to 
        /// disable that feature if say the folder is not loaded or has no ID.
        /// </summary>
        /// <param name="folders">Collection of objects we are verifying.</param>
        /// <returns>Boolean if the objects are able to add users to them.</returns>
        public bool CanAddToFolder(IEnumerable<Folder> folders)
        {
            if (folders == null)
            {
                return false;
            }

            // The sequence is materialised once so that the count check, the Any scan and the loop
            // below enumerate it only one time.
            var list = folders.ToList();

            // An empty selection is treated as nothing to add to and returns false.
            if (list.Count == 0)
            {
                return false;
            }

            // Any folder lacking a url or Id, or that is a connector item, connector group or
            // symbolic link, blocks the whole selection; one bad folder makes the answer false for
            // all.
            if (list.Any(i => i.url == null || i.Id == null || CoreUtils.IsConnectorItem(i.url) || CoreUtils.IsConnectorGroup(i.Id) || i is SymbolicLink))
            {
                return false;
            }

            foreach (var folder in list)
            {
                if (folder.IsFileBox())
                {
                    return false;
                }
                
                // A folder whose Info is not loaded is not rejected here; only a loaded Info can
                // veto adding people.
                if (folder.Info != null)
                {
                    // Adding people needs both rules on a loaded folder: it is not the home folder
                    // and the user can manage permissions. A missing flag counts as false.
                    if (!folder.Info.IsMyHomeFolder.GetValueOrDefault() && folder.Info.CanManagePermissions.GetValueOrDefault())
                    {
                        continue;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Apply a list of <see cref="AccessControl"/> onto multiple <see cref="Folder"/>s.
        /// Typically called with the list of the current selected users 
        /// </summary>
        /// <param name="folders">List of folders we are applying the users to.</param>
        /// <param name="accessControl"><see cref="AccessControl"/> we are applying to the folder.</param>
        /// <param name="notifyUser">If we should notify the user they may now access the folder.</param>
        /// <param name="message">Message to put in the notification.</param>
        /// <param name="recursive">True if we should apply this to the folder that exists in the folder we applied the<see cref="AccessControl"/> to.</param>
        /// <returns>List of <see cref="AccessControl"/> returned from CreateAccessControlByFolder.</returns>
        [Interceptor]
        public virtual async Task<ActionResult<List<AccessControl>>> AddToFoldersAsync([CheckNull] IEnumerable<Folder> folders, [CheckNull] AccessControl accessControl, bool notifyUser,
                                         string message = null, bool recursive = false)
        {
            AppService.ReportingService.LeaveBreadcrumb(AccessControlBreadcrumb.AddToFolders.Breadcrumb);

            var returnList = new List<ActionResult<AccessControl>>();
            // Folders are processed one at a time, awaiting each request before starting the next,
            // so the requests are never in flight together and the results keep the order of the
            // input.
            foreach (var folder in folders)
            {
                returnList.Add(await AddToFolderAsync(folder, accessControl, notifyUser, message, recursive).ConfigureAwait(AppConfig.ContinueOnCapturedContext));
            }
            // If any folder failed, the whole call fails with an AggregateException holding every
            // failure, and the results of folders that succeeded are discarded; the grants on
            // those folders are not undone.
            return returnList.Any(x => x.Success == false) ? ActionResult.Create<List<AccessControl>>(new AggregateException(returnList.Where(x =>x.Success == false).Select(x => x.Exception))) : ActionResult.Create(returnList.Select(i => i.Result).ToList());
        }

        /// <summary>
        /// This Action asks if this item can use the add user functionality.  This will be useful to 
        /// disable that feature if say the folder is not loaded or has no ID.
        /// </summary>
        /// <param name="folder">Folders we are verifying.</param>
        /// <returns>Boolean if the objects are able to add users to them.</returns>
        public bool CanAddToFolder(Folder folder)
        {
            if (folder == null)
            {
                return false;
            }
            // The single-folder check goes through the list overload so both apply the same rules.
            return CanAddToFolder(new[] { folder });
        }

        /// <summary>
        /// Grants a specific <see cref="Folder"/> access permissions for a single <see cref="AccessControl"/>.
        /// </summary>
        /// <param name="folder">Folder we are applying the users to.</param>
        /// <param name="accessControl">AccessControl we are applying to the folder.</param>
        /// <param name="notifyUser">If we should notify the user they may now access the folder(s).</param>
        /// <param name="message">Message to put in the notification.</param>
        /// <param name="recursive">True if we should apply this to the folder that exists in the folder we applied the<see cref="AccessControl"/> to.</param>
        /// <returns>
        /// AccessControl
        /// </returns>
        [Interceptor]
        public virtual async Task<ActionResult<AccessControl>> AddToFolderAsync([CheckNull] Folder folder, [CheckNull] AccessControl accessControl, bool notifyUser,
                                          string message = null, bool recursive = false)
        {
            if (MeldaRixAnalyticsService.UseDefaultTimings)
            {
                AppService.ReportingService.SendEvent(EventAction.GetAddUserStart());
                AppService.ReportingService.StartTiming(EventTiming.GetAddUserTiming());
            }

            var folderId = folder.GetObjectUri();

            // The request is built inside a local function so SafeAction can run it and capture a
            // failure as a result instead of letting the exception escape; the finish timing and
            // event below are then always sent, with the outcome in EventResult.
            async Task<AccessControl> GetResult() => await AppService.MeldaRixClient.AccessControls.CreateByItem(folderId, accessControl, recursive, notifyUser, message).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            var res = await new SafeAction<AccessControl>(GetResult);
            
            // Stop timing and the finish event are sent even when UseDefaultTimings is false,
            // although the start event and timing were only sent when it was true.
            AppService.ReportingService.StopAndSendTiming(EventTiming.GetAddUserTiming(res.EventResult));
            AppService.ReportingService.SendEvent(EventAction.GetAddUserFinish(res.EventResult));
            return res;
        }

        /// <summary>
        /// This Action asks if the user passed should be POST'd to create a new user.  We might not want
        /// to POST the user as in cases where the user might already exists we would like to request them first.
        /// </summary>
        [Interceptor]
        public bool ShouldCreateUser([CheckNull] User user)
        {
            // A user is created only when it has neither a url nor an Id; an empty Id counts as
            // missing, the same as null.
            return user.url == null && String.IsNullOrEmpty(user.Id);
        }
        /// <summary>
        /// Creates a user using POST requests.  You can create a user without a URL and ID. This is to 
        /// support external users that might not use MeldaRix as well as to create users before we know
        /// if they exist in the users collection.  
        /// 
        /// Use caution around using this method as it is NOT currently also checking the email address to 
        /// see if the user already exist.  Either use the request and verify the user does not already 
        /// exist before calling this.
        /// </summary>
        /// <param name="user">User we are creating. Only used for email!  We will request a User object to make sure it conforms to the data the API wants.</param>
        /// <returns><see cref="SafeAction{User}"/>, which needs to be executed with <see cref="IRequestExecutor"/>.</returns>
        [Interceptor]
        public virtual SafeAction<User> CreateUserAsync([CheckNull] User user, bool addPersonal = false)
        {
            // Getting a user by email will throw an exception so we construct it manually.
            var newClientUser = new User { FirstName = user.FirstName, LastName = user.LastName, Email = user.Email, Company = user.Company };

            async Task<User> GetResult() => await AppService.MeldaRixClient.Users.Create(
                newClientUser, 
                returnExisting: false, 
                sendEmailIfUserExists: true, 
                isNotifyConfigured: false, 
                refererEmailList: true, 
                addPersonal: addPersonal)
                .ExecuteAsync()
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // The SafeAction is returned without being awaited, so no request is sent until the
            // caller executes it.
            return new SafeAction<User>(GetResult);

        }

        /// <summary>
        /// This method updates the options of a particular folder (IsPersonal, IsCreateFolder, Notify)
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="accessControl"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        [Interceptor]
        public virtual SafeAction<AccessControl> UpdateFolderOptionsAsync([CheckNull] Folder folder, [CheckNull] AccessControl accessControl, bool recursive = false)
        {
            // The folder url is resolved now, when the action is built; the update request runs
            // only when the returned SafeAction is executed.
            var folderUrl = folder.GetObjectUri();

            async Task<AccessControl> GetResult() =>  await AppService.MeldaRixClient.AccessControls.UpdateByItem(folderUrl, accessControl, recursive).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            return new SafeAction<AccessControl>(GetResult);
        }

        /// <summary>
        /// Check if the AccessControl can be deleted.
        /// </summary>
        /// <param name="currentUserAccessControl">Current users access control.</param>
        /// <param name="manageAccessControl">Users access control being evaluated.</param>
        /// <returns>Boolean if the access control can be deleted.</returns>
        [Interceptor]
        public virtual bool CanDeleteAccessControl(AccessControl currentUserAccessControl, AccessControl manageAccessControl)
        {
            // The owner's entry can never be deleted, and the current user must be able to manage
            // permissions; a null entry on either side, or a null flag, gives false.
            if (currentUserAccessControl == null || manageAccessControl == null
                ||
                // can't delete the owner
                manageAccessControl.IsOwner.GetValueOrDefault()
                ||
                // must be able to manage permissions
                !currentUserAccessControl.CanManagePermissions.GetValueOrDefault())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This User Action removes an access control for a given item, using the access control id
        /// </summary>
        /// <param name="accessControl">Acess control object being deleted.</param>
        /// <returns><see cref="SafeAction{T}"/>, which needs to be executed <see cref="IRequestExecutor"/>.</returns>
        [Interceptor]
        public virtual SafeAction DeleteAccessControlAsync([CheckNull] AccessControl accessControl)
        {
            // The url is read now, while the SafeAction runs the delete request later, when it is
            // executed.
            var accessControlUrl = accessControl.GetObjectUri();
            return new SafeAction(() => AppService.MeldaRixClient.AccessControls.Delete(accessControlUrl).ExecuteAsync());
        }

        /// <summary>
        /// Check to see if Userd can be notified about the the access control for a given item, using the access control id.
        /// </summary>
        /// <param name="currentUserAccessControl">Current users access control.</param>
        /// <param name="folder"><see cref="Folder"/> we want to check.</param>
        /// <returns>Boolean if the access control can notify users.</returns>
        [Interceptor]
        public virtual bool CanNotifyUsers(AccessControl currentUserAccessControl, Folder folder)
        {
            // A null folder returns false even though the answer otherwise depends only on the
            // current user's access control.
            if (currentUserAccessControl == null) return false;
            if (folder == null) return false;
            
            return currentUserAccessControl.CanManagePermissions.GetValueOrDefault(false);
        }

        /// <summary>
        /// This method notifies users about the access control of a given folder.
        /// </summary>
        /// <param name="folder"><see cref="Folder"/> we are notifying that the access control has been updated.</param>
        /// <param name="notifyUsersParams">Used to send to users an access control notification</param>
        /// <returns>Task<ActionResult>.</returns>
        [Interceptor]
        public virtual async Task<ActionResult> NotifyUsersAsync(Folder folder, NotifyUsersParams notifyUsersParams)
        {
            AppService.ReportingService.SendEvent(EventAction.GetNotifyUsersStart());
            AppService.ReportingService.StartTiming(EventTiming.GetNotifyUsersTiming());

            // Unlike the other actions, folder is not marked CheckNull here, so a null folder
            // reaches this call directly.
            var folderUrl = folder.GetObjectUri();

            async Task NotifyAsync()
            {
                await AppService.MeldaRixClient.AccessControls.NotifyUsers(folderUrl, notifyUsersParams).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // Awaiting the SafeAction runs the notify request, and a failure comes back inside res
            // instead of being thrown, so the finish timing and event below are always sent.
            var res = await new SafeAction(NotifyAsync);
            AppService.ReportingService.StopAndSendTiming(EventTiming.GetNotifyUsersTiming(res.EventResult));
            AppService.ReportingService.SendEvent(EventAction.GetNotifyUsersFinish(res.EventResult));
            return res;
        }
    }
}
