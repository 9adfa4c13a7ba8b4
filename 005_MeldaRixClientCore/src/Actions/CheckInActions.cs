/*
 * Decides whether a file can be checked in, checked out or have its check-out or lock discarded,
 * and performs those operations against the MeldaRix API. It supports two mechanisms: classic
 * check-out (CheckInMode.CheckIn) and file locks (CheckInMode.FileLock). GetSupportedCheckInMode
 * and InnerLoadAsync choose between them the same way, preferring check-out when capabilities
 * allow both. Callers first obtain a mode via LoadAsync, then use the Can* predicates with that
 * mode to gate the matching *Async operation. Every Can* predicate refuses when the connection
 * cannot execute modify requests, and the server calls are wrapped in SafeAction, whose
 * ActionResult is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Connection;

namespace MeldaRix.Client.Core.Actions
{
    public class CheckInActions : ICheckInActions
    {
        /// <summary>
        /// Lock duration in hours used by CheckOutAsync; it is multiplied by 60 to give
        /// ExpirationTimeInMinutes, so 24 becomes 1440 minutes.
        /// </summary>
        public const int FileLockHoursDefault = 24;

        protected readonly ICoreAppService AppService;

        public CheckInActions(ICoreAppService appService)
        {
            this.AppService = appService;
        }

        [NotNull]
        protected IInternalMeldaRixClient MeldaRixClient
        {
            // The explicit cast throws InvalidCastException if the app service's client does not
            // implement the internal interface; the FileLock and item calls below go through this
            // property.
            get { return (IInternalMeldaRixClient) this.AppService.MeldaRixClient; }
        }

        /// <summary>
        /// Does not call capabilities.LoadAsync, so it answers from whatever the capabilities
        /// already hold. File boxes, items inside a file box and items whose parent is unversioned
        /// get NotSupported whatever the capabilities say. A null item skips those checks and is
        /// decided by capabilities alone.
        /// </summary>
        public CheckInMode GetSupportedCheckInMode(CapabilityService capabilities, Item item)
        {
            var mode = CheckInMode.NotSupported;

            if (item != null)
            {
                if (item.IsFileBox())
                {
                    return mode;
                }

                if (item.Parent != null)
                {
                    if (item.Parent.IsFileBox())
                    {
                        return mode;
                    }

                    var itemInfo = item.Parent.GetItemInfo();
                    // Example: a file in a folder with Versioning.Unversioned returns NotSupported
                    // even when the server supports check-out.
                    if (itemInfo != null && itemInfo.Versioning.Enum == Versioning.Unversioned)
                    {
                        return mode;
                    }
                }
            }

            // Check-out wins over file locks: if both are supported, the mode is CheckIn.
            if (capabilities.SupportsCheckOut())
            {
                mode = CheckInMode.CheckIn;
            }
            else if (capabilities.SupportsFileLock())
            {
                mode = CheckInMode.FileLock;
            }
            return mode;
        }

        public async Task<ActionResult<Tuple<File, CheckInMode>>> LoadAsync(File file, CapabilityService capabilities)
        {
            // Loading capabilities first is what decides the mode; the file is refreshed only when
            // some mode is supported.
            var mode = await this.InnerLoadAsync(capabilities).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (mode == CheckInMode.NotSupported)
            {
                // Returned directly, not through SafeAction: the result value is null and the
                // error is a NotSupportedException.
                return ActionResult.Create((Tuple<File, CheckInMode>)null, new NotSupportedException());
            }
            // Lock info that is already present is only trusted as is when modify requests cannot
            // be sent. Otherwise the file is refetched with FileLockInfo expanded.
            if (file.FileLockInfo != null && !this.AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
            {
                return ActionResult.Create(new Tuple<File, CheckInMode>(file, mode), null);
            }
            return await new SafeAction<Tuple<File, CheckInMode>>(async () =>
            {
                //check that the lock is still valid
                {
                    // Updates the caller's File instance in place, and that same instance is
                    // returned in the tuple. The cast throws inside the SafeAction if the fetched
                    // item is not a File.
                    var f = await this.MeldaRixClient.Items.Get(file.url).Expand("FileLockInfo").ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    file.FileLockInfo = ((File)f).FileLockInfo;
                }

                var result = new Tuple<File, CheckInMode>(file, mode);
                return result;
            });
        }


        /// <summary>
        /// Unlike the File overload, this one always fetches the item with FileLockInfo expanded,
        /// since there is no cached lock info to reuse.
        /// </summary>
        public async Task<ActionResult<Tuple<File, CheckInMode>>> LoadAsync(Uri uri, CapabilityService capabilities)
        {
            var mode = await this.InnerLoadAsync(capabilities).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (mode == CheckInMode.NotSupported)
            {
                return ActionResult.Create((Tuple<File, CheckInMode>)null, new NotSupportedException());
            }
            return await new SafeAction<Tuple<File, CheckInMode>>(async () =>
            {
                var file = await this.MeldaRixClient.Items.Get(uri).Expand("FileLockInfo").ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return new Tuple<File, CheckInMode>((File)file, mode);
            });
        }

        /// <summary>
        /// Shared by both LoadAsync overloads. It applies the same check-out-first precedence as
        /// GetSupportedCheckInMode but without the per-item restrictions, and leaves a Load
        /// breadcrumb for the chosen mode.
        /// </summary>
        async Task<CheckInMode> InnerLoadAsync(CapabilityService capabilities)
        {
            //force load of capabilities
            await capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            CheckInMode mode = CheckInMode.NotSupported;
            if (capabilities.SupportsCheckOut())
            {
                mode = CheckInMode.CheckIn;
            }
            else if (capabilities.SupportsFileLock())
            {
                mode = CheckInMode.FileLock;
            }

            switch (mode)
            {
                case CheckInMode.NotSupported:
                    break;
                case CheckInMode.CheckIn:
                    this.AppService.ReportingService.LeaveBreadcrumb(CheckInBreadcrumb.Load.Breadcrumb);
                    break;
                // Only FileLock reaches this branch, because the mode is set to one of the three
                // values above.
                default:
                    this.AppService.ReportingService.LeaveBreadcrumb(FileLockBreadcrumb.Load.Breadcrumb);
                    break;
            }
            return mode;
        }

        private LockType? GetLockType(File file)
        {
            // A null file or missing lock info yields null, which never equals Coauthoring in the
            // callers' comparisons.
            var fileInfo = file?.FileLockInfo;
            return fileInfo?.LockType.Enum;
        }


        //Simplifying as much as possible to IsCheckedOutByCurrentUser and FileLockInfo (src: SF-1476)
        public bool CanCheckIn(File file, CheckInMode mode)
        {
            // Check-in needs evidence of a lock (FileLockInfo or LockedBy) and an AppFile
            // instance; a locked plain File returns false because its ownership flag is
            // unavailable.
            if (file == null || mode == CheckInMode.NotSupported)
            {
                return false;
            }

            //now handles offline properly
            if (!this.AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
            {
                return false;
            }

            //Configured check lock has to be a free standing method since we have to do this without a GET
            LockType? lockType = GetLockType(file);
            // Coauthoring locks are never offered for check-in, whichever mode is in use.
            if (lockType == LockType.Coauthoring)
            {
                return false;
            }
            if (file.FileLockInfo != null || file.LockedBy != null)
            {
                {
                    var appFile = file as AppFile;
                    if (appFile != null)
                    {
                        // With an unknown ownership flag, a locked AppFile is offered for
                        // check-in.
                        return appFile.IsCheckedOutByCurrentUser ?? true; //infer checked out is same as checked out by me
                    }
                }
            }
            return false;
        }
        public async Task<ActionResult> CheckInAsync(File file, CheckInMode mode)
        {
            // Any mode other than CheckIn is logged with the file-lock breadcrumb.
            this.AppService.ReportingService.LeaveBreadcrumb(mode == CheckInMode.CheckIn ? CheckInBreadcrumb.CheckIn.Breadcrumb : FileLockBreadcrumb.CheckIn.Breadcrumb);
            return await new SafeAction(async () =>
            {
                if (mode == CheckInMode.FileLock)
                {
                    // Needs file.FileLockInfo to be set, as LoadAsync provides, because the lock
                    // is deleted by its LockId; otherwise the access throws inside the SafeAction.
                    await this.MeldaRixClient.FileLock.DeleteByItem(file.GetObjectUri(false), file.FileLockInfo.LockId).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                else
                {
                    await this.MeldaRixClient.Items.CheckIn(file.GetObjectUri()).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
            });
        }

        /// <summary>
        /// Only CheckIn mode qualifies. Unlike CanCheckIn, lock state is not examined here: a null
        /// file or a non-AppFile passes when online.
        /// </summary>
        public bool CanCheckInWithNote(File file, CheckInMode mode)
        {
            if (!this.AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
            {
                return false;
            }

            var appFile = file as AppFile;
            return mode == CheckInMode.CheckIn && (appFile?.IsCheckedOutByCurrentUser ?? true); //infer checked out is same as checked out by me
        }
        public async Task<ActionResult> CheckInWithNoteAsync(File file, string note)
        {

            this.AppService.ReportingService.LeaveBreadcrumb(CheckInBreadcrumb.CheckInWithNote.Breadcrumb);
            // Goes through AppService.MeldaRixClient rather than the internal client property;
            // there is no file-lock variant of check-in with a note.
            return await new SafeAction(async () =>
            {
                await this.AppService.MeldaRixClient.Items.CheckIn(file.GetObjectUri(), note).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            });
        }

        public bool CanDiscardCheckOut(File file, CheckInMode mode)
        {
            // The checks run from cheapest to most specific: mode, null file, connection,
            // coauthoring, then ownership.
            if (mode == CheckInMode.NotSupported)
            {
                return false;
            }

            if (file == null)
            {
                return false;
            }

            if (!this.AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
            {
                return false;
            }

            LockType? lockType = GetLockType(file);
            if (lockType == LockType.Coauthoring)
            {
                //this can NEVER be discarded
                return false;
            }

            if (mode == CheckInMode.FileLock)
            {
                // In FileLock mode, a user who can manage permissions on the parent folder may
                // discard any lock on the file, including one held by another user.
                if (file.FileLockInfo != null || file.LockedBy != null)
                {
                    //NOTE: permissions at the folder level - even if you can edit::edit can add versions - but this is basically as fine grained as the concept wants to get
                    var folder = file.Parent as Folder;
                    if (folder?.Info != null)
                    {
                        if (folder.Info.CanManagePermissions == true)
                        {
                            return true;
                        }
                    }
                }
            }


            // Otherwise ownership decides. An AppFile uses its cached flag; other files ask
            // CoreUtils, and an unknown answer counts as owned.
            var  appFile = file as AppFile;
            if (appFile != null)
            {
                return appFile.IsCheckedOutByCurrentUser ?? true; //infer checked out is same as checked out by me
            }
            return CoreUtils.IsCheckedOutByCurrentUser(file, MeldaRixClient, AppService.CurrentUser) ?? true;
        }

        public async Task<ActionResult> DiscardCheckOutAsync(File file, CheckInMode mode)
        {
            // As in CheckInAsync, only CheckIn mode gets the check-in breadcrumb.
            this.AppService.ReportingService.LeaveBreadcrumb(mode == CheckInMode.CheckIn ? CheckInBreadcrumb.DiscardCheckOut.Breadcrumb : FileLockBreadcrumb.DiscardCheckOut.Breadcrumb);
            return await new SafeAction(async () =>
            {
                if (mode == CheckInMode.FileLock)
                {
                    // The lock is discarded by its LockId, so FileLockInfo must be present.
                    await this.MeldaRixClient.FileLock.Discard(file.GetObjectUri(false), file.FileLockInfo.LockId).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                else
                {
                    await this.MeldaRixClient.Items.DiscardCheckOut(file.GetObjectUri()).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
            });
        }
        
        public bool CanCheckOut(Item item, CheckInMode mode)
        {
            // Only File items can be checked out; folders and other items return false.
            var file = item as File;
            if (file == null || mode == CheckInMode.NotSupported)
            {
                return false;
            }

            if (!this.AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
            {
                return false;
            }

            if (mode == CheckInMode.CheckIn)
            {
                // In CheckIn mode, any existing LockedBy blocks check-out, even if the current
                // user holds it.
                return file.LockedBy == null;
            }

            if (mode == CheckInMode.FileLock)
            {
                // Favorites are skipped because their parent info does not describe the file's
                // real folder permissions; when parent info is known, both download and upload
                // rights are required.
                if (item.Parent != null && !item.Parent.IsFavorites())
                {
                    var itemInfo = item.Parent.GetItemInfo();
                    if (itemInfo != null)
                    {
                        if(itemInfo.CanDownload != true || itemInfo.CanUpload != true)
                        {
                            return false;
                        }
                    }
                }

                //file lock - as long as there's no lock info
                return file.FileLockInfo == null;
            }
            // Reached for any mode value other than CheckIn or FileLock.
            return false;

        }

        public async Task<ActionResult> CheckOutAsync([CheckNull] File file, CheckInMode mode, int fileLockHours = FileLockHoursDefault)
        {
            return await new SafeAction(async () =>
            {
                string breadcrumb = null;
                if (mode == CheckInMode.CheckIn)
                {
                    await this.MeldaRixClient.Items.CheckOut(file.GetObjectUri()).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    breadcrumb = FolderBreadcrumb.CheckOut.Breadcrumb;
                }
                else if (mode == CheckInMode.FileLock)
                {
                    var query = this.MeldaRixClient.FileLock.CreateByItem(file.GetObjectUri(false),
                        new FileLock() { Owner = this.AppService.CurrentUser, ExpirationTimeInMinutes = 60 * fileLockHours });
                    await query.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    breadcrumb = FolderBreadcrumb.CheckOut.Breadcrumb;
                }
                // Both branches use the same folder breadcrumb. For any other mode, no server
                // change is made, the breadcrumb stays null, and the refetch below still runs.
                this.AppService.ReportingService.LeaveBreadcrumb(breadcrumb);

                // Refetching LockedBy and FileLockInfo keeps the in-memory file in line with the
                // server, so later Can* checks and DiscardCheckOutAsync see the new lock id.
                var itemQuery = this.MeldaRixClient.Items.Get(file.GetObjectUri()).Expand("LockedBy,FileLockInfo");
                var newFile = (File)(await itemQuery.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
                file.LockedBy = newFile.LockedBy;
                file.FileLockInfo = newFile.FileLockInfo;

                var appFile = file as AppFile;
                if (appFile != null)
                {
                    // Marks ownership locally, so predicates that read this flag treat the file as
                    // the user's own without another request.
                    appFile.IsCheckedOutByCurrentUser = true;
                }
            });
        }

        /// <summary>
        /// Returns a localized status line for the current lock, or null when the mode has no
        /// matching lock data.
        /// </summary>
        public async Task<ActionResult<string>> LoadStatusAsync(AppFile file, CheckInMode mode)
        {
            return await new SafeAction<string>(async () =>
            {
                var isCheckedOutByCurrentUser = file.IsCheckedOutByCurrentUser;
                if (mode == CheckInMode.FileLock && file.FileLockInfo != null)
                {
                    // Expiry is computed from the local time now, not from a server timestamp: 90
                    // minutes left at 10:00 shows 11:30. A missing value counts as 0, giving the
                    // current time.
                    var date = DateTime.Now.AddMinutes(file.FileLockInfo.ExpirationTimeInMinutes ?? 0);
                    if (file.FileLockInfo.LockType.Enum == LockType.Coauthoring)
                    {
                        // Coauthoring locks show one combined date-time; other locks format the
                        // date and the time separately.
                        return string.Format(CoreAppResources.Current.FileLockStatus_Coauth,DateTimeFormatter.Default.Format(date, DateTimeFormatterMode.DateTime));
                    }
                    var d = DateTimeFormatter.Default.Format(date, DateTimeFormatterMode.Date);
                    var t = DateTimeFormatter.Default.Format(date, DateTimeFormatterMode.Time);

                    if (isCheckedOutByCurrentUser.GetValueOrDefault(false))
                    {

                        return string.Format(CoreAppResources.Current.FileLockStatus_CheckedOutByCurrentUser, d, t);
                    }


                    // An extra request for the owner's FullName is made only when another user
                    // holds the lock; FileLockInfo.Owner must be non-null here.
                    var owner = await this.AppService.MeldaRixClient.Users.Get(file.FileLockInfo.Owner.Id).Select("FullName").ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    return string.Format(CoreAppResources.Current.FileLockStatus_CheckedOutByOther, owner.FullName, d, t);
                }
                else if (mode == CheckInMode.CheckIn && file.LockedBy != null)
                {
                    if (isCheckedOutByCurrentUser.GetValueOrDefault(false))
                    {
                        return CoreAppResources.Current.CheckInStatus_CheckedOutByCurrentUser;
                    }

                    // Office 365 connector files show the locker's email; other providers show the
                    // username.
                    var checkedOutByDisplayName = Providers.IsOffice365Connector(CoreUtils.GetProvider(file)) ? file.LockedBy.Email : file.LockedBy.Username;
                    return string.Format(CoreAppResources.Current.CheckInStatus_CheckedOutByOther, checkedOutByDisplayName);
                }
                return null;
            });
        }
    }
}
