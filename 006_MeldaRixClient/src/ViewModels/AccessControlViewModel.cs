/*
 * Edits one principal's permissions on a folder (view, download, upload, delete, manage, owner,
 * notification flags) and pushes them to the server through the injected action service. Bindable
 * permission properties read and write straight through to the wrapped AccessControl model, and a
 * PropertyChanged handler keeps the flags consistent: changing one flag can force others on or
 * off, which re-enters the handler until no setter changes anything. The async operations (add to
 * folders, update options, delete, notify) set IsBusy, leave reporting breadcrumbs, run the
 * action, then broadcast a messenger message. Before any add or update, a principal must be
 * derived from ContactViewModel, creating the user first when the action service says so.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using GalaSoft.MvvmLight.Ioc; 
using System.Windows.Input; 
using MeldaRix.Client.Commands; 
using MeldaRix.Client.ViewModels.Services; 
using System.Threading.Tasks; 
using MeldaRix.Api.Client.Models; 
using MeldaRix.Api.Client.Extensions; 
using MeldaRix.Client.Core; 
using MeldaRix.Client.Core.Extensions; 
using MeldaRix.Client.Services; 
using MeldaRix.Client.ViewModels.Messages; 
using MeldaRix.Client.Core.Messages; 
using GalaSoft.MvvmLight.Messaging; 
using MeldaRix.Client.ViewModels.Exceptions; 
using MeldaRix.Client.Core.Actions; 
using MeldaRix.Client.Core.Services.Analytics; 
using MeldaRix.Client.Core.Diagnostics; 
 
namespace MeldaRix.Client.ViewModels 
{ 
    public class AccessControlViewModel 
        : SFViewModelBase 
    { 
        #region Fields 
 
        /// <summary>
        /// Guards ApplyDefaults so it runs once per AccessControl; Reset clears it so the new model
        /// gets defaults again.
        /// </summary>
        private bool defaultsApplied; 
        private Folder folder; 
        private AccessControl accessControl; 
        private AccessControl currentUserAccessControl; 
        private RelayCommand viewCommand; 
        private RelayCommand<Folder> addToFolderCommand; 
        private RelayCommand<Folder> updateFolderOptionsCommand; 
        private RelayCommand deleteAccessControlCommand; 
        private RelayCommand<Folder> notifyUsersCommand; 
 
        /// <summary>
        /// Source of the principal; SetPrincipal and TryCreateUserAsync dereference it, so it must
        /// be set before adding or updating.
        /// </summary>
        private ContactViewModel contactViewModel; 
        /// <summary>
        /// Passed to the add action as its notify argument; a change to it marks the view model as
        /// changed.
        /// </summary>
        private bool notifyUser; 
        /// <summary>
        /// Passed to the add and update actions as the recursive flag; a change marks the view
        /// model as changed.
        /// </summary>
        private bool recursive; 
        private bool applyToAll; 
        /// <summary>
        /// Three states: null means no add attempted since construction or Reset, true means added,
        /// false means the last add attempt failed.
        /// </summary>
        private bool? added; 
        /// <summary>
        /// Set by any permission, notification, NotifyUser or Recursive change; while true,
        /// AddToFoldersAsync calls the server even if Added is already true.
        /// </summary>
        private bool hasChanged; 
        private string message; 
        #endregion 
 
 
        /// <summary>
        /// Kept as given and sent with ViewAccessControlMessage so receivers can tell instances
        /// apart.
        /// </summary>
        [NotNull] 
        public string Key { get; private set; } 
 
        public AccessControlViewModel( 
            [NotNull] 
            [ServiceKey] string key, 
            IAppService appService) : base(appService) 
        { 
            // Re-evaluates command availability when the objects the CanExecute checks read are
            // replaced; changing flags inside the same AccessControl does not trigger this.
            this.PropertyChanged += (sender, args) =>  
            { 
                switch (args.PropertyName) 
                { 
                    case "CurrentUserAccessControl": 
                        // The null checks keep this handler from failing if these properties
                        // change before the commands are assigned.
                        if (this.DeleteAccessControlCommand != null) 
                        { 
                            this.DeleteAccessControlCommand.RaiseCanExecuteChanged(); 
                        } 
                        if (this.NotifyUsersCommand != null) 
                        { 
                            this.NotifyUsersCommand.RaiseCanExecuteChanged(); 
                        } 
                        break; 
                    case "AccessControl": 
                        if (this.DeleteAccessControlCommand != null) 
                        { 
                            this.DeleteAccessControlCommand.RaiseCanExecuteChanged(); 
                        } 
                        break; 
                    default: 
                        break; 
                } 
            }; 
 
            Key = key; 
            AddToFolderCommand = new RelayCommand<Folder>(ExecuteAddToFolderCommand); 
            UpdateFolderOptionsCommand = new RelayCommand<Folder>(ExecuteUpdateFolderOptions); 
            ViewCommand = new RelayCommand(ExecuteViewCommand); 
            DeleteAccessControlCommand = new RelayCommand(ExecuteDeleteAccessControlCommand, CanExecuteDeleteAccessControlCommand); 
            NotifyUsersCommand = new RelayCommand<Folder>(ExecuteNotifyUsersCommand, CanExecuteNotifyUsersCommand); 
 
            // Assigned before the permission handler is subscribed, so creating the model does not
            // run the cascade rules.
            this.AccessControl = new AccessControl(); 
 
            // Subscribed before ApplyDefaults so the defaults pass through the same consistency
            // rules as user edits.
            PropertyChanged += AccessControlViewModel_PropertyChanged; 
            this.ApplyDefaults(); 
            // ApplyDefaults sets HasChanged through the handler; clearing it here makes a fresh
            // instance count as unchanged.
            HasChanged = false; 
        } 
 
        /// <summary> 
        /// Applies the defaults. 
        /// </summary> 
        public void ApplyDefaults() 
        { 
            // Example on a fresh model: CanUpload true, then CanDownload true, whose cascade also
            // sets CanView true, then NotifyUser true.
            if (!defaultsApplied) 
            { 
                CanUpload = true; 
                CanDownload = true; 
                NotifyUser = true; 
                defaultsApplied = true; 
            } 
        } 
 
        [Interceptor] 
        public override void Reset() 
        { 
            // A new AccessControl drops any principal set earlier, so SetPrincipal will build it
            // again from the next contact.
            base.Reset(); 
 
            this.ContactViewModel = null; 
            this.AccessControl = new AccessControl(); 
            defaultsApplied = false; 
            this.ApplyDefaults(); 
            HasChanged = false; 
            // Back to null so the next AddToFoldersAsync always goes to the server.
            this.Added = null; 
            Message = null; 
        } 
 
        public Folder Folder 
        { 
            get 
            { 
                return folder; 
            } 
            set 
            { 
                if (folder != value) 
                { 
                    folder = value; 
                    OnPropertyChanged("Folder"); 
                } 
            } 
        } 
 
        public AccessControl AccessControl 
        { 
            get 
            { 
                return accessControl; 
            } 
            set 
            { 
                if (accessControl != value) 
                { 
                    accessControl = value; 
 
                    // The derived properties read through the model, so they are raised before
                    // AccessControl itself; the constructor handler then refreshes the delete
                    // command.
                    OnPropertyChanged("IsNew"); 
                    OnPropertyChanged("IsSuperUsers"); 
                    OnPropertyChanged("PermissionSummary"); 
                    OnPropertyChanged("AccessControl"); 
                } 
            } 
        } 
 
        public AccessControl CurrentUserAccessControl 
        { 
            get 
            { 
                return currentUserAccessControl; 
            } 
            set 
            { 
                if (currentUserAccessControl != value) 
                { 
                    currentUserAccessControl = value; 
 
                    OnPropertyChanged("CurrentUserAccessControl"); 
                } 
            } 
        } 
 
        public bool IsNew 
        { 
            // A model with no Id has not been saved on the server yet.
            get { return string.IsNullOrEmpty(AccessControl?.Id); } 
        } 
 
        public RelayCommand ViewCommand 
        { 
            get { return this.viewCommand; } 
            private set 
            { 
                if (this.viewCommand != value) 
                { 
                    this.viewCommand = value; 
                    OnPropertyChanged("ViewCommand"); 
                } 
            } 
        } 
 
        protected void ExecuteViewCommand() 
        { 
            // Only broadcasts; whatever opens a view for this entry listens for the message.
            MessengerInstance.Send<ViewAccessControlMessage>(new ViewAccessControlMessage(this, Key)); 
        } 
 
        public RelayCommand<Folder> AddToFolderCommand 
        { 
            get { return this.addToFolderCommand; } 
            private set 
            { 
                if (this.addToFolderCommand != value) 
                { 
                    this.addToFolderCommand = value; 
                    OnPropertyChanged("AddToFolderCommand"); 
                } 
            } 
        } 
 
        [Interceptor] 
        protected async void ExecuteAddToFolderCommand(Folder folder) 
        { 
            // async void, so this only serves the command binding; callers that need the outcome
            // use AddToFolderAsync.
            await AddToFolderAsync(folder, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
        } 
 
        [Interceptor] 
        public async Task<bool> AddToFolderAsync(Folder folder, bool suppressError = false) 
        { 
            // Wraps the single folder and uses the list overload, so the same add, create-user and
            // skip-if-unchanged rules apply; only Success is returned.
            var result = await AddToFoldersAsync(new Folder[] { folder }, suppressError: suppressError).ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
            return result.Success; 
        } 
 
        public RelayCommand<Folder> UpdateFolderOptionsCommand 
        { 
            get { return this.updateFolderOptionsCommand; } 
            private set 
            { 
                if (this.updateFolderOptionsCommand != value) 
                { 
                    this.updateFolderOptionsCommand = value; 
                    OnPropertyChanged("UpdateFolderOptionsCommand"); 
                } 
            } 
        } 
 
        private async void ExecuteUpdateFolderOptions(Folder folder) 
        { 
            // Fire-and-forget wrapper for the command; the result and the completion message come
            // from UpdateFolderOptionsAsync.
            await UpdateFolderOptionsAsync(folder).ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
        } 
 
        [Interceptor] 
        public async Task<bool> UpdateFolderOptionsAsync([NotNull] Folder folder) 
        { 
            // Throws before IsBusy is set, so a null folder leaves the busy state untouched.
            Constraint.NotNull(() => folder); 
 
            this.IsBusy = true; 
            // The update action needs a principal on the model; this is a no-op when one is
            // already set.
            this.SetPrincipal(); 
         
            this.ReportingService.LeaveBreadcrumb(AccessControlBreadcrumb.UpdateFolderOptions.Breadcrumb); 
 
            this.ReportingService.SendEvent(EventAction.GetEditUserStart()); 
            // The timing is started as unknown and stopped with the real result, so each start is
            // paired with a stop even on failure.
            this.ReportingService.StartTiming(EventTiming.GetEditUserTiming(EventResult.Unknown)); 
            var result = await this.ExecuteActionAsync(this.ActionService.AccessControlActions.UpdateFolderOptionsAsync(folder, this.AccessControl, this.recursive), AccessControlBreadcrumb.UpdateFolderOptions).ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
            this.ReportingService.StopAndSendTiming(EventTiming.GetEditUserTiming(result.EventResult)); 
            this.ReportingService.SendEvent(EventAction.GetEditUserFinish(result.EventResult)); 
 
            this.IsBusy = false; 
 
            if (result.Success) 
            { 
                // Only the permission and notification flags are taken from the server's copy; the
                // local model object is kept.
                this.CopyAccessControl(result.Result); 
            } 
 
            // CopyAccessControl writes the model directly without notifications, so the summary is
            // raised by hand.
            this.RaisePropertyChanged("PermissionSummary"); 
 
            // Sent on failure as well; listeners read success from the result carried in the
            // message.
            this.MessengerInstance.Send<UpdateAccessControlCompleteMessage>(new UpdateAccessControlCompleteMessage(folder, result)); 
 
            return result.Success; 
        } 
 
        public RelayCommand DeleteAccessControlCommand 
        { 
            get { return this.deleteAccessControlCommand; } 
            private set 
            { 
                if (this.deleteAccessControlCommand != value) 
                { 
                    this.deleteAccessControlCommand = value; 
                    OnPropertyChanged("DeleteAccessControlCommand"); 
                } 
            } 
        } 
 
        protected virtual bool CanExecuteDeleteAccessControlCommand() 
        { 
            // Decision rests with the action service, given the current user's entry and this
            // entry.
            return this.ActionService.AccessControlActions.CanDeleteAccessControl(this.CurrentUserAccessControl, this.AccessControl); 
        } 
 
        protected async void ExecuteDeleteAccessControlCommand() 
        { 
            this.IsBusy = true; 
            this.ReportingService.LeaveBreadcrumb(AccessControlBreadcrumb.Delete.Breadcrumb); 
            this.ReportingService.SendEvent(EventAction.GetPermissionDeleteUser()); 
            var result = await this.ExecuteActionAsync(this.ActionService.AccessControlActions.DeleteAccessControlAsync(this.AccessControl), AccessControlBreadcrumb.Delete).ConfigureAwait(Core.AppConfig.ContinueOnCapturedContext); 
             
            this.IsBusy = false; 
 
            if (result.Success) 
            { 
                // Once deleted, this instance is removed from the locator before listeners are
                // told, so later lookups no longer return it.
                ServiceLocator.Current.Unregister<AccessControlViewModel>(this); 
                this.MessengerInstance.Send<AccessControlDeletedMessage>(new AccessControlDeletedMessage(this)); 
            } 
        } 
 
        public RelayCommand<Folder> NotifyUsersCommand 
        { 
            get { return this.notifyUsersCommand; } 
            private set 
            { 
                if (this.notifyUsersCommand != value) 
                { 
                    this.notifyUsersCommand = value; 
                    OnPropertyChanged("NotifyUsersCommand"); 
                } 
            } 
        } 
 
        /// <summary>
        /// Depends only on the current user's entry and the target folder, not on this entry's
        /// flags.
        /// </summary>
        protected virtual bool CanExecuteNotifyUsersCommand(Folder folder) 
        { 
            return this.ActionService.AccessControlActions.CanNotifyUsers(this.CurrentUserAccessControl, folder); 
        } 
 
        protected async void ExecuteNotifyUsersCommand(Folder folder) 
        { 
            this.IsBusy = true; 
            this.ReportingService.LeaveBreadcrumb(AccessControlBreadcrumb.NotifyUser.Breadcrumb); 
            // Requires AccessControl.Principal to be set; only this entry's principal is notified.
            var userIds = new string[] { this.AccessControl.Principal.Id }; 
            var parameters = new NotifyUsersParams 
            { 
                UserIds = userIds, 
                CustomMessage = this.Message 
            }; 
 
            // Message may be null; it is sent as the custom text of the notification.
            var result = await this.ExecuteActionAsync(this.ActionService.AccessControlActions.NotifyUsersAsync(folder, parameters), AccessControlBreadcrumb.NotifyUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
 
            this.IsBusy = false; 
 
            if (result.Success) 
            { 
                // This view model stays registered after a successful notify; only a delete removes it.
                this.MessengerInstance.Send<AccessControlNotifyUsersMessage>(new AccessControlNotifyUsersMessage(userIds, folder, this.Message)); 
            } 
        } 
 
        /// <summary>
        /// Goes to the server when there are unsaved edits or no successful add yet; otherwise
        /// returns the current model as a success without any call. Example: Added true and
        /// HasChanged false yields a one-item list holding AccessControl.
        /// </summary>
        [Interceptor] 
        public async Task<ActionResult<List<AccessControl>>> AddToFoldersAsync(IEnumerable<Folder> folders, string message = null, bool suppressError = false) 
        { 
            ActionResult<List<AccessControl>> result; 
            if (this.HasChanged || !Added.GetValueOrDefault()) 
            { 
                // Fails here when the user had to be created and creation failed; the add is then
                // not attempted.
                bool userCreatedOrConfirmed = await this.TryCreateUserAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
                if (userCreatedOrConfirmed) 
                { 
                    // update the principal info after a user is created/confirmed 
                    SetPrincipal(); 
                    // Set before the call and reverted below on failure, so Added is true during
                    // the request.
                    this.Added = true; 
                    result = 
                        await 
                            this.ExecuteActionAsync(this.ActionService.AccessControlActions.AddToFoldersAsync(folders, 
                                this.AccessControl, this.notifyUser, message ?? this.Message, this.recursive), 
                                AccessControlBreadcrumb.AddToFolders, suppressError) 
                                .ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
 
                    if (result.Success) 
                    { 
                        this.HasChanged = false; 
                    } 
 
                    // On failure Added becomes false, so the next call retries instead of taking
                    // the unchanged shortcut.
                    this.Added = result.Success ? this.Added : false; 
                } 
                else 
                { 
                    result = 
                        ActionResult.Create<List<AccessControl>>(new InvalidUserException()); 
                } 
            } 
            else 
            { 
                result = ActionResult.Create(new List<AccessControl>(new AccessControl[] { AccessControl }), null); 
            } 
 
            return result; 
        } 
 
        [Interceptor] 
        public async Task<bool> TryCreateUserAsync() 
        { 
            // Stays true when no creation is needed; only a failed creation returns false.
            bool userCreatedOrConfirmed = true; 
            // ContactViewModel and its Contact must be set before this is called.
            User user = ContactViewModel.Contact.ToUser(); 
            if (this.ActionService.AccessControlActions.ShouldCreateUser(user)) 
            { 
                userCreatedOrConfirmed = false; 
 
                var createdUserResult = await this.ExecuteActionAsync(this.ActionService.AccessControlActions.CreateUserAsync(user, this.ContactViewModel.AddToPersonalAddressBook), AccessControlBreadcrumb.CreateUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext); 
                if (createdUserResult.Success) 
                { 
                    User createdUser = createdUserResult.Result; 
                    // The server-assigned Id is needed by SetPrincipal; the contact's url is only
                    // filled in when missing.
                    this.ContactViewModel.Contact.Id = createdUser.Id; 
                    if (this.ContactViewModel.Contact.url == null) 
                    { 
                        this.ContactViewModel.Contact.url = createdUser.url; 
                    } 
 
                    // Runs after the Id is copied so the principal carries the new user's
                    // identity.
                    this.SetPrincipal(); 
                    userCreatedOrConfirmed = true; 
                } 
            } 
            else 
            { 
                // we may have the wrong permissions and know the user exists, the createUser confirmation will not 
                // add user to current user's personal address book, so try to set the principal here.. 
                // The backend will try everytime, so possible that the user is actually in the address book and we previously 
                // were not using the correct permissions.. 
                this.SetPrincipal(); 
            } 
 
            return userCreatedOrConfirmed; 
        } 
 
        /// <summary> 
        /// Copies the permission and notification properties from folderOptions to this object. 
        /// </summary> 
        /// <param name="folderOptions"></param> 
        public void CopyAccessControl(AccessControlViewModel folderOptions) 
        { 
            // Copying from itself would change nothing.
            if (this == folderOptions) 
            { 
                return; 
            } 
 
            // Flags are written to the model directly, bypassing the bindable setters, so no
            // change notifications or cascade rules run for them; unset values arrive as false
            // because the source properties use GetValueOrDefault.
            this.AccessControl.CanDownload = folderOptions.CanDownload; 
            this.AccessControl.CanDelete = folderOptions.CanDelete; 
            this.AccessControl.CanManagePermissions = folderOptions.CanManagePermissions; 
            this.AccessControl.CanUpload = folderOptions.CanUpload; 
            this.AccessControl.NotifyOnDownload = folderOptions.NotifyOnDownload; 
            this.AccessControl.NotifyOnUpload = folderOptions.NotifyOnUpload; 
            this.AccessControl.CanView = folderOptions.CanView; 
            // These two go through their setters, so a differing value marks this view model as
            // changed.
            this.NotifyUser = folderOptions.NotifyUser; 
            this.Recursive = folderOptions.Recursive; 
        } 
 
        /// <summary> 
        /// Copies the permission and notification properties from accessControl to this object. 
        /// </summary> 
        /// <param name="accessControl"></param> 
        public void CopyAccessControl(AccessControl accessControl) 
        { 
            // When the argument is the current model there is nothing to copy.
            if (this.AccessControl == accessControl) 
            { 
                return; 
            } 
 
            // CanView, IsOwner, Principal and Id are not copied, and nothing is raised; callers
            // refresh the UI themselves.
            this.AccessControl.CanDownload = accessControl.CanDownload; 
            this.AccessControl.CanDelete = accessControl.CanDelete; 
            this.AccessControl.CanManagePermissions = accessControl.CanManagePermissions; 
            this.AccessControl.CanUpload = accessControl.CanUpload; 
            this.AccessControl.NotifyOnDownload = accessControl.NotifyOnDownload; 
            this.AccessControl.NotifyOnUpload = accessControl.NotifyOnUpload; 
        } 
 
        private void SetPrincipal() 
        { 
            // Once set, the principal is not rebuilt even if ContactViewModel changes; only a new
            // AccessControl clears it.
            if (this.AccessControl.Principal != null) 
            { 
                // no need to set if it's already set... 
                return; 
            } 
 
            Principal principal; 
 
            // The principal's type follows the contact: a distribution group becomes a Group,
            // anything else a User.
            if (this.ContactViewModel.Contact.IsDistributionGroup()) 
            { 
                principal = new Group(); 
                principal.Id = this.ContactViewModel.Contact.Id; 
                principal.url = this.ContactViewModel.Contact.url; 
                // Rewrites the contact url by replacing every "Contacts" with "Groups";
                // Contact.url must be non-null here.
                principal.url = new Uri(principal.url.ToString().Replace("Contacts", "Groups")); 
            } 
            else  
            { 
                principal = new User(); 
                principal.Id = this.ContactViewModel.Contact.Id; 
                principal.url = this.ContactViewModel.Contact.url; 
                // Same rewrite for a user, replacing "Contacts" with "Users".
                principal.url = new Uri(principal.url.ToString().Replace("Contacts", "Users"));  
            } 
 
            this.AccessControl.Principal = principal; 
        } 
 
        /// <summary>
        /// Keeps the permission flags consistent. Each setter below raises its own change, which
        /// re-enters this handler, so rules chain; setters only raise on a real change, which ends
        /// the recursion.
        /// </summary>
        void AccessControlViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) 
        { 
            bool hasChanged = false; 
            switch (e.PropertyName) 
            { 
                case "CanView": 
                    { 
                        hasChanged = true; 
                     
                        // Example: clearing CanView drops CanDownload (whose case then runs) and
                        // resets CanUpload to true.
                        if (!this.CanView) 
                        { 
                            this.CanDownload = false; 
                            this.CanUpload = true; // default 
                        } 
                                          
                        RaisePropertyChanged("EnableNotifyOnUpload"); 
                    } 
                    break; 
                case "CanDownload": 
                    { 
                        hasChanged = true; 
 
                        if (this.CanDownload) 
                        { 
                            // Download implies view.
                            this.CanView = true; 
                        } 
                        else 
                        { 
                            // Losing download also drops upload notifications, admin rights and
                            // delete.
                            this.NotifyOnUpload = false; 
                            this.CanManagePermissions = false; 
                            // Upload is forced on unless view-only is enabled and the
                            // download-link preference is off; only then can an entry hold neither
                            // download nor upload.
                            if (!this.EnableViewOnly || ShowDownloadLinkInUploadNotification) 
                            { 
                                // Force Upload 
                                this.CanUpload = true; 
                            } 
                            this.CanDelete = false; 
                        } 
 
                        RaisePropertyChanged("EnableNotifyOnUpload"); 
                    } 
                    break; 
                case "CanUpload": 
                    { 
                        hasChanged = true; 
 
                        if (!this.CanUpload) 
                        { 
                            // Example with view-only off: clearing CanUpload turns CanDownload on,
                            // so delete is kept; with view-only on, download keeps its value and
                            // delete is cleared if there is no download.
                            if (!this.EnableViewOnly) 
                            { 
                                this.CanDownload = true; 
                            } 
                            if (!this.CanDownload) 
                            { 
                                this.CanDelete = false; 
                            } 
 
                            this.CanView = true; 
                            this.CanManagePermissions = false; 
                        } 
                    } 
                    break; 
                case "CanDelete": 
                    { 
                        hasChanged = true; 
                        // Delete needs view and download; removing delete also removes admin
                        // rights.
                        if (CanDelete) 
                        { 
                            this.CanView = true; 
                            this.CanDownload = true; 
                        } 
                        else 
                        { 
                            this.CanManagePermissions = false; 
                        } 
                    } 
                    break; 
                case "CanManagePermissions": 
                    { 
                        hasChanged = true; 
                        if (CanManagePermissions) 
                        { 
                            // Admin implies every other permission; each assignment re-enters this
                            // handler with its own case.
                            this.CanView = true; 
                            this.CanDownload = true; 
                            this.CanUpload = true; 
                            this.CanDelete = true; 
                        } 
 
                        // Notify-on-download availability depends on admin rights, so the binding
                        // is refreshed.
                        RaisePropertyChanged("EnableNotifyOnDownload"); 
                    } 
                    break; 
                case "NotifyOnDownload": 
                case "NotifyOnUpload": 
                    { 
                        hasChanged = true; 
                    } 
                    break; 
            } 
 
            if (hasChanged)  
            { 
                HasChanged = true; 
                // Notification flags that are no longer allowed are cleared after each permission
                // change. Example: CanView true, CanDownload false, download-link preference on
                // gives EnableNotifyOnUpload false, so NotifyOnUpload is cleared.
                if (!EnableNotifyOnDownload) 
                    NotifyOnDownload = false; 
                if (!EnableNotifyOnUpload) 
                    NotifyOnUpload = false; 
                RaisePropertyChanged("PermissionSummary"); 
            } 
        } 
 
        private bool AllowDownloadNotificationsWithoutAdmin 
        { 
            get 
            { 
                // Each link in the chain may be null, for instance with no signed-in user; the
                // preference then reads as false.
                return AppService.CurrentUser?.Account?.Preferences?.AllowDownloadNotificationsWithoutAdmin ?? false; 
            } 
        } 
 
        private bool ShowDownloadLinkInUploadNotification 
        { 
            get 
            { 
                return AppService.CurrentUser?.Account?.Preferences?.ShowDownloadLinkInUploadNotification ?? false; 
            } 
        } 
        #region bindable properties 
        public ContactViewModel ContactViewModel 
        { 
            get 
            { 
                return contactViewModel; 
            } 
            set 
            { 
                if (contactViewModel != value) 
                { 
                    contactViewModel = value; 
                    OnPropertyChanged("ContactViewModel"); 
                } 
            } 
        } 
 
        public bool CanUpload 
        { 
            get 
            { 
                // An unset model value reads as false; the setter compares the nullable model
                // value, so writing false over an unset value still stores and raises.
                return this.AccessControl.CanUpload.GetValueOrDefault(); 
            } 
            set 
            { 
                if (this.AccessControl.CanUpload != value) 
                { 
                    this.AccessControl.CanUpload = value; 
                    RaisePropertyChanged("CanUpload"); 
                } 
            } 
        } 
 
        public bool CanDownload 
        { 
            get 
            { 
                return this.AccessControl.CanDownload.GetValueOrDefault(); 
            } 
            set 
            { 
                if (this.AccessControl.CanDownload != value) 
                { 
                    this.AccessControl.CanDownload = value; 
                    RaisePropertyChanged("CanDownload"); 
                } 
            } 
        } 
        public bool CanDelete 
        { 
            get 
            { 
                return this.AccessControl.CanDelete.GetValueOrDefault(); 
            } 
            set 
            { 
                if (this.AccessControl.CanDelete != value) 
                { 
                    this.AccessControl.CanDelete = value; 
                    RaisePropertyChanged("CanDelete"); 
                } 
            } 
        } 
 
        public bool EnableViewOnly 
        { 
            get 
            { 
                // Account preference read on every access; with no user or preferences it is
                // false.
                return AppService.CurrentUser?.Account?.Preferences?.EnableViewOnly ?? false; 
            } 
        } 
 
        public bool CanView 
        { 
            get 
            { 
                return this.AccessControl.CanView.GetValueOrDefault(); 
            } 
            set 
            { 
                if (this.AccessControl.CanView != value) 
                { 
                    this.AccessControl.CanView = value; 
                    RaisePropertyChanged("CanView"); 
                } 
            } 
        } 
 
        public bool CanManagePermissions 
        { 
            get 
            { 
                return this.AccessControl.CanManagePermissions.GetValueOrDefault(); 
            } 
            set 
            { 
                if (this.AccessControl.CanManagePermissions != value) 
                { 
                    this.AccessControl.CanManagePermissions = value; 
                    RaisePropertyChanged("CanManagePermissions"); 
                } 
            } 
        } 
 
        public bool IsOwner 
        { 
            get 
            { 
                // Ownership changes the summary text, so PermissionSummary is raised with it.
                return this.AccessControl.IsOwner.GetValueOrDefault(); 
            } 
            set 
            { 
                if (this.AccessControl.IsOwner != value) 
                { 
                    this.AccessControl.IsOwner = value; 
                    RaisePropertyChanged("IsOwner"); 
                    RaisePropertyChanged("PermissionSummary"); 
                } 
            } 
        } 
 
        public bool EnableNotifyOnUpload  
        { 
            get 
            { 
                // Allowed with download, or with view alone when the download-link preference is
                // off.
                return CanDownload || (CanView && !ShowDownloadLinkInUploadNotification); 
            } 
        } 
 
        public bool NotifyOnUpload 
        { 
            get 
            { 
                return this.AccessControl.NotifyOnUpload.GetValueOrDefault(); 
            } 
            set 
            { 
                // Compares the defaulted value, so writing false over an unset model value stores
                // nothing and raises nothing.
                if(NotifyOnUpload != value) 
                { 
                    this.AccessControl.NotifyOnUpload = value; 
                    RaisePropertyChanged("NotifyOnUpload"); 
                } 
            } 
        } 
 
        public bool EnableNotifyOnDownload  
        { 
            get 
            { 
                // Allowed for admins, or for anyone when the account preference permits it.
                return this.CanManagePermissions  
                    || this.AllowDownloadNotificationsWithoutAdmin; 
            } 
        } 
 
        public bool NotifyOnDownload 
        { 
            get 
            { 
                return this.AccessControl.NotifyOnDownload.GetValueOrDefault(); 
            } 
            set 
            { 
                if (NotifyOnDownload != value) 
                { 
                    this.AccessControl.NotifyOnDownload = value; 
                    RaisePropertyChanged("NotifyOnDownload"); 
                } 
            } 
        } 
 
        public bool NotifyUser 
        { 
            get { return notifyUser; } 
            set 
            { 
                // Set reports whether the value changed; only a real change marks the view model
                // as changed.
                if (Set(ref notifyUser, value, "NotifyUser")) 
                { 
                    HasChanged = true; 
                } 
             } 
        } 
 
        public bool Recursive 
        { 
            get { return recursive; } 
            set 
            { 
                if (Set(ref recursive, value, "Recursive")) 
                { 
                    HasChanged = true; 
                } 
            } 
        } 
 
        public bool ApplyToAll 
        { 
            get { return applyToAll; } 
            set 
            { 
                if (applyToAll != value) 
                { 
                    applyToAll = value; 
                    OnPropertyChanged("ApplyToAll"); 
                } 
            } 
        } 
 
        public bool? Added 
        { 
            get { return added; } 
            set 
            { 
                // A nullable comparison, so null, true and false are each treated as distinct
                // states.
                if (added == value) 
                { 
                    return; 
                } 
 
                added = value; 
                OnPropertyChanged("Added"); 
            } 
        } 
 
        public bool HasChanged 
        { 
            get { return hasChanged; } 
            set 
            { 
                if (hasChanged != value) 
                { 
                    hasChanged = value; 
                    OnPropertyChanged("HasChanged"); 
                } 
            } 
        } 
 
        public string Message 
        { 
            get { return message; } 
            set 
            { 
                if (message != value) 
                { 
                    message = value; 
                    OnPropertyChanged("Message"); 
                } 
            } 
        } 
 
        public bool IsSuperUsers 
        { 
            get 
            { 
                // A prefix check on the principal Id; false when there is no model, principal or
                // Id.
                return AccessControl?.Principal?.Id?.StartsWith("gs") ?? false; 
            } 
        } 
        #endregion //bindable properties 
 
        /// <summary>
        /// Builds the label from resource strings in priority order: owner, then admin, then
        /// download plus delete as custom, else a "/"-joined list of upload, download and delete.
        /// </summary>
        public string PermissionSummary 
        { 
            get 
            {
                if (AccessControl.IsOwner.GetValueOrDefault())
                {
                    return ViewModelResources.Current.UserPermissionsOwner;
                }
                if (this.CanManagePermissions)
                { 
                    return ViewModelResources.Current.UserPermissionsAdmin; 
                } 
                else if (this.CanDownload && this.CanDelete) 
                { 
                    return ViewModelResources.Current.UserPermissionsCustom; 
                } 
 
                string permissions = String.Empty;                 
 
                if (this.CanUpload) 
                { 
                    permissions = ViewModelResources.Current.UserPermissionsUpload; 
                } 
 
                if (this.CanDownload) 
                { 
                    // Example: upload and download give the upload and download resource strings
                    // joined by "/"; delete cannot appear here because download plus delete
                    // already returned custom.
                    permissions += (permissions.Length == 0 ? string.Empty : "/") + ViewModelResources.Current.UserPermissionsDownload; 
                } 
 
                if (this.CanDelete) 
                { 
                    permissions += (permissions.Length == 0 ? string.Empty : "/") + ViewModelResources.Current.UserPermissionsDelete; 
                } 
 
                // Upload alone is relabelled with its upload-only resource string.
                if (permissions.Equals(ViewModelResources.Current.UserPermissionsUpload, StringComparison.OrdinalIgnoreCase)) 
                { 
                    permissions = ViewModelResources.Current.UserPermissionsUploadOnly; 
                } 
                else if (String.IsNullOrEmpty(permissions) && CanView) 
                { 
                    permissions = ViewModelResources.Current.UserPermissionsViewOnly; 
                } 
                else if (string.IsNullOrEmpty(permissions)) 
                { 
                    permissions = ViewModelResources.Current.UserPermissionsCustom; 
                } 
 
                return permissions;                 
            } 
        } 
    } 
} 
