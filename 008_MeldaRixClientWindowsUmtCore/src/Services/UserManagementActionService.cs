namespace MeldaRix.Client.Windows.Umt.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;

    using Serilog.Events;

    using MeldaRix.Api.Client.Exceptions;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Core.Actions;
    using MeldaRix.Client.Services;
    using MeldaRix.Client.ViewModels;
    using MeldaRix.Client.Windows.Umt.Core.Actions;
    using MeldaRix.Client.Windows.Umt.Core.Extensions;
    using MeldaRix.Client.Windows.Umt.Core.Interfaces;
    using MeldaRix.Client.Windows.Umt.Core.Messages;
    using MeldaRix.Client.Windows.Umt.Core.Resources;
    using MeldaRix.Client.Windows.Umt.Core.Services.Logging;

    /// <summary>
    ///     Handles the commit of user management actions to MeldaRix and Active Directory.
    /// </summary>
    public class UserManagementActionService : IUserManagementActionService
    {
        /// <summary>
        ///     The application service.
        /// </summary>
        [NotNull]
        protected readonly IAppService appService;

        /// <summary>
        ///     The logger.
        /// </summary>
        [NotNull]
        protected readonly IUmtLoggingProvider logger;

        /// <summary>
        ///     The cached MeldaRix data service.
        /// </summary>
        [NotNull]
        private readonly IMeldaRixDataService dataService;

        [NotNull]
        private readonly IMeldaRixDataProvider dataProvider;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UserManagementActionService" /> class.
        /// </summary>
        /// <param name="appService">The application service.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="dataService">The cached MeldaRix data service.</param>
        public UserManagementActionService([NotNull] IAppService appService, [NotNull] IUmtLoggingProvider logger, [NotNull] IMeldaRixDataService dataService, [NotNull] IMeldaRixDataProvider dataProvider)
        {
            this.appService = appService;
            this.logger = logger;
            this.dataService = dataService;
            this.dataProvider = dataProvider;
        }

        /// <summary>
        /// Turns on the informational messages written by SendDiagnosticLoggingMessageAsync; when
        /// false, those messages are dropped.
        /// </summary>
        public bool EnableDiagnosticLogging { get; set; }

        #region Create & Update user actions.
        /// <summary>
        ///     Executes the create AD Link action by invoking upstream create user logic.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task.</returns>
        /// <exception cref="ArgumentNullException">action</exception>
        public async Task ExecuteCreateUserAction([NullGuardEx.CheckNull] CreateUserAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action), "[NullGuardEx] action is null.");
            }

            // Diagnostic only; this has no effect unless EnableDiagnosticLogging is set.
            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            // create the new MeldaRix user record.
            var createUserResult = await new SafeAction<MeldaRix.Api.Client.Models.User>(async () =>
                await this.appService.MeldaRixClient.Users.CreateAccountUser(action.DesiredUser.ToAccountUser(), false, action.DesiredUser.AddToSharedAddressBook.GetValueOrDefault(), action.DesiredUser.NotifyOnCreate.GetValueOrDefault(), false, false).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            if (!createUserResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to create MeldaRix user.");
                this.HandleActionFailure(action, createUserResult.Exception);
                return;
            }

            // Safe to read only after the success check above; on failure the method has already
            // returned.
            string id = createUserResult.Result.Id;
            ActiveDirectoryUser desiredUser = action.DesiredUser.ToActiveDirectoryUser();

            // set AD GUID.
            var linkAdResult = await new SafeAction(async () => await this.appService.MeldaRixClient.ActiveDirectory.CreateUser(id, desiredUser).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));            
            if (!linkAdResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to create AD Link for new MeldaRix user.");
                this.HandleActionFailure(action, linkAdResult.Exception);
                return;
            }

            // save the result.
            action.Result = linkAdResult;
            action.HasBeenCommitted = true;

            // Report the action log entry.
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        /// <summary>
        ///     Executes the disable user action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task.</returns>
        public async Task ExecuteDisableUserAction(DisableUserAction action)
        {
            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            // Only the disabled flag is set, so this update changes nothing else on the user.
            var userToDisable = new AccountUser() { Security = new UserSecurity() { IsDisabled = true } };

            // disable the MeldaRix user record.
            var actionResult = await new SafeAction(async () =>
                await this.appService.MeldaRixClient.Users.UpdateAccountUser(action.DesiredUser.UserId, userToDisable).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            if (!actionResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to disable MeldaRix user.");
                this.HandleActionFailure(action, actionResult.Exception);
                return;
            }

            // save the action result and mark as committed.
            action.Result = ActionResult.Create(null);
            action.HasBeenCommitted = true;

            // Report the action log entry.
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        /// <summary>
        ///     Executes the update user action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task.</returns>
        public async Task ExecuteUpdateUserAction(UpdateUserAction action)
        {
            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            // run Update API all changes other than ONLY for ActiveDirectoryGuid.
            string userId = action.DesiredUser.UserId;

            // run Update API only for non-active_directory_link changes.
            if (action.Changes.HasOnlyActiveDirectoryChanges == false)
            {
                AccountUser updatedUser = this.GetUpdatedUser(action);
                var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.Users.UpdateAccountUser(userId, updatedUser).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
                if (!actionResult.Success)
                {
                    SendDiagnosticLoggingMessageAsync("Failed to update user.");
                    this.HandleActionFailure(action, actionResult.Exception);
                    return;
                }
            }

            // if an existing user is to be linked, run AD Link logic.
            if (action.Changes.LinkExisting)
            {
                var actionResult = await new SafeAction(async () =>
                    await this.appService.MeldaRixClient.ActiveDirectory.CreateUser(userId, action.DesiredUser.ToActiveDirectoryUser()).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
                if (!actionResult.Success)
                {
                    SendDiagnosticLoggingMessageAsync("Failed to create AD Link for existing MeldaRix user.");
                    this.HandleActionFailure(action, actionResult.Exception);
                    return;
                }

                action.Result = actionResult;
            }

            // When no link was created, Result is left as it was before this call; only the
            // committed flag and the log entry change.
            action.HasBeenCommitted = true;
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        /// <summary>
        ///     Executes the reset user link action (sets the new ADGuid on the record).
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task.</returns>
        /// <exception cref="System.ArgumentNullException">action</exception>
        public async Task ExecuteResetUserLinkActionAsync([NullGuardEx.CheckNull] ResetUserLinkAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action), "[NullGuardEx] action is null.");
            }

            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            // Update user using AD link API.
            var sfAdUser = new ActiveDirectoryUser { ADGuid = action.NewActiveDirectoryGuid };
            var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.ActiveDirectory.UpdateUser(action.MeldaRixUserId, sfAdUser).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            if (!actionResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to reset AD Link for existing MeldaRix user.");
                this.HandleActionFailure(action, actionResult.Exception);
                return;
            }

            // save the result.
            action.Result = actionResult;
            action.HasBeenCommitted = true;

            // Report the action log entry.
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        /// <summary>
        ///     Gets the updated user from the UpdateUser action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        private AccountUser GetUpdatedUser(UpdateUserAction action)
        {
            // Only fields flagged as changed are set; all others stay at their defaults, so the
            // update call sends just the changed values. With no flags set, an empty AccountUser
            // is returned.
            var user = new AccountUser();
            
            if (action.Changes.FirstNameChanged)
            {
                user.FirstName = action.DesiredUser.FirstName;
            }

            if (action.Changes.LastNameChanged)
            {
                user.LastName = action.DesiredUser.LastName;
            }

            if (action.Changes.PrimaryEmailChanged)
            {
                user.Email = action.DesiredUser.PrimaryEmail;
            }

            if (action.Changes.DisabledChanged)
            {
                user.Security = new UserSecurity{ IsDisabled = action.DesiredUser.IsDisabled };
            }

            if (action.Changes.PoliciesChanged)
            {
                // Sends the values of the Policies collection; its keys are not sent.
                user.Policies = action.DesiredUser.Policies.Values;
            }
            
            return user;
        }
        #endregion

        #region Create & Update group actions.
        public async Task ExecuteCreateGroupAction(CreateGroupAction action)
        {
            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            // Exceeding the member limit only flags the action as invalid and records an error;
            // execution does not stop here, so the group is still created and linked below.
            if (action.DesiredGroup.MemberEmails.Count > this.dataService.GroupMemberLimit)
            {
                action.HasInvalidChanges = true;
                action.Errors.Add(string.Format(AppResources.GroupMemberCountHardLimitErrorMessage, dataService.GroupMemberLimit));
            }
            
            // Get the list of emails that we need to add
            string[] membersToAdd = action.DesiredGroup.MemberEmails.ToArray();

            // Map the desired group to the group object so we don't have to reload the members from MeldaRix
            Group group = action.DesiredGroup.ToGroup();

            // The group can initially be created with at most 250 members; the user needs to 
            // commit the group a second time in order to add additional group members.
            if (membersToAdd.Length > Globals.GroupContactListSingleCallLimit)
            {
                Trace.Indent(); //1
                Trace.Indent(); //2
                Trace.Indent(); //3
                Trace.Indent(); //4
                Trace.Indent(); //5
                Trace.Indent(); //6
                // When the desired group lists more than 250 member emails, the group is created
                // with an empty contact list and only the AD link is set; members are added by a
                // later commit through the update path. At exactly 250 the members are sent with
                // the create call.
                Trace.WriteLine($"** GetCreateGroupAction - Initial contact list [ {membersToAdd.Length} members ] exceeds Per-Call Size Limit = {Globals.GroupContactListSingleCallLimit}");
                Trace.WriteLine("**   UMT Rules will need to be refreshed & committed a second time in order to add members to this group.");
                Trace.Unindent(); //1
                Trace.Unindent(); //2
                Trace.Unindent(); //3
                Trace.Unindent(); //4
                Trace.Unindent(); //5
                Trace.Unindent(); //6
                action.MessageForUser =
                    Globals.GroupContactListSingleCallLimitExceededOnCreateMessage;

                // Replaces the contacts mapped by ToGroup, so none of the desired members are sent
                // with the create call.
                group.Contacts = new List<Contact>();
            }

            // Create the new MeldaRix group record.
            var createGroupResult = await new SafeAction<Group>(async () => await appService.MeldaRixClient.Groups.Create(group).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
            if (!createGroupResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to create MeldaRix distribution group.");
                this.HandleActionFailure(action, createGroupResult.Exception);
                return;
            }

            // Now that we have created the MeldaRix Group we can continue setting up the AD Link.
            string groupId = createGroupResult.Result.Id;
            ActiveDirectoryGroup desiredGroup = action.DesiredGroup.ToActiveDirectoryGroup();

            // Update the new MeldaRix group with the AD GUID link details :: creates ActiveDirectoryAssociation record.
            var linkAdResult = await new SafeAction(async () => await appService.MeldaRixClient.ActiveDirectory.CreateGroup(groupId, desiredGroup).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
            if (!linkAdResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to create AD Link for new MeldaRix Distribution Group.");
                this.HandleActionFailure(action, linkAdResult.Exception);
                return;
            }

            // save the result.
            action.Result = linkAdResult;
            action.HasBeenCommitted = true;
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        public async Task ExecuteUpdateGroupAction(UpdateGroupAction action)
        {
            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            Uri groupUri = this.appService.MeldaRixClient.Groups.GetEntityUriFromId(action.DesiredGroup.GroupId);
            ActiveDirectoryGroup adGroup = action.DesiredGroup.ToActiveDirectoryGroup();

            //// NOTE: Group name and members are changed through separate calls before
            ////       the active directory changes are committed on the group.

            if (action.Changes.NameChanged)
            {
                SendDiagnosticLoggingMessageAsync("Changing name of the Group.");

                ActionResult updateGroupNameResult = await this.UpdateGroupNameAsync(groupUri, action.DesiredGroup.Name);

                if (!updateGroupNameResult.Success)
                {
                    SendDiagnosticLoggingMessageAsync("Failed to update Group name.");
                    this.HandleActionFailure(action, updateGroupNameResult.Exception);
                    return;
                }
            }

            if (action.Changes.MembersAdded)
            {
                SendDiagnosticLoggingMessageAsync("Adding members to the Group.");
                ActionResult actionResult = await this.AddGroupMembersAsync(groupUri, action.Changes.AddMemberEmails);

                if (!actionResult.Success)
                {
                    SendDiagnosticLoggingMessageAsync("Failed to add group members.");
                    this.HandleActionFailure(action, actionResult.Exception);
                    return;
                }
            }

            if (action.Changes.MembersRemoved)
            {
                SendDiagnosticLoggingMessageAsync("Removing members from the Group.");
                var actionResult = await this.RemoveGroupMembersAsync(groupUri, action.Changes.RemoveMemberEmails);

                if (!actionResult.Success)
                {
                    SendDiagnosticLoggingMessageAsync("Failed to remove group members.");
                    this.HandleActionFailure(action, actionResult.Exception);
                    return;
                }
            }

            // The AD group record is updated on every update action, even when no name or member
            // change was flagged.
            var actionResult2 = await this.UpdateActiveDirectoryGroupAsync(action.DesiredGroup.GroupId, adGroup);

            if (!actionResult2.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to create AD Link for existing MeldaRix Distribution Group.");
                this.HandleActionFailure(action, actionResult2.Exception);
                return;
            }

            // save the result.
            action.Result = actionResult2;
            action.HasBeenCommitted = true;
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        /// <summary>
        ///     Executes the reset group link action (sets the new ADGuid on the record).
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task.</returns>
        /// <exception cref="System.ArgumentNullException">action</exception>
        public async Task ExecuteResetGroupLinkActionAsync([NullGuardEx.CheckNull] ResetGroupLinkAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action), "[NullGuardEx] action is null.");
            }

            SendDiagnosticLoggingMessageAsync($".. Execute Action:  {action.Type}");

            // Update group using AD link API.
            var sfAdGroup = new ActiveDirectoryGroup { ADGuid = action.NewActiveDirectoryGuid };
            var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.ActiveDirectory.UpdateGroup(action.MeldaRixGroupId, sfAdGroup).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            if (!actionResult.Success)
            {
                SendDiagnosticLoggingMessageAsync("Failed to reset AD Link for existing MeldaRix Distribution Group.");
                this.HandleActionFailure(action, actionResult.Exception);
                return;
            }

            // save the result.
            action.Result = actionResult;
            action.HasBeenCommitted = true;

            // Report the action log entry.
            this.logger.Report(new UserManagementActionLogEntry(action));
        }

        /// <summary>
        ///     Updates the group name.
        /// </summary>
        /// <param name="groupUri">The group uri.</param>
        /// <param name="newName">The new name.</param>
        /// <returns></returns>
        private async Task<ActionResult> UpdateGroupNameAsync(Uri groupUri, string newName)
        {
            var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.Groups.Update(groupUri, new Group { Name = newName }).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            return actionResult;
        }

        /// <summary>
        ///     Adds the members to the group.
        /// </summary>
        /// <param name="groupUri">The group uri.</param>
        /// <param name="membersToAdd">The members to add.</param>
        /// <returns></returns>
        private async Task<ActionResult> AddGroupMembersAsync(Uri groupUri, IEnumerable<string> membersToAdd)
        {
            // Deferred LINQ query; it is enumerated only when the API call consumes it.
            var contactsToAdd = membersToAdd.Select(email => new Contact { Email = email });

            var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.Groups.CreateContacts(groupUri, contactsToAdd).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            return actionResult;
        }

        /// <summary>
        ///     Removes the group members.
        /// </summary>
        /// <param name="groupUri">The group uri.</param>
        /// <param name="membersToRemove">The members to remove.</param>
        /// <returns></returns>
        private async Task<ActionResult> RemoveGroupMembersAsync(Uri groupUri, IEnumerable<string> membersToRemove)
        {
            // Deferred LINQ query; it is enumerated only when the API call consumes it.
            var contactsToRemove = membersToRemove.Select(email => new Contact { Email = email });

            var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.Groups.DeleteContacts(groupUri, contactsToRemove).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            return actionResult;
        }

        /// <summary>
        ///     Updates the active directory group.
        /// </summary>
        /// <param name="id">The MeldaRix Group Id.</param>
        /// <param name="group">The group.</param>
        /// <returns></returns>
        private async Task<ActionResult> UpdateActiveDirectoryGroupAsync(string id, ActiveDirectoryGroup group)
        {
            var actionResult = await new SafeAction(async () => await this.appService.MeldaRixClient.ActiveDirectory.UpdateGroup(id, group).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext));

            return actionResult;
        }
        #endregion

        /// <summary>
        /// Sends the diagnostic logging message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void SendDiagnosticLoggingMessageAsync(string message)
        {
            // Messages are dropped unless diagnostic logging is enabled; null messages are always
            // dropped.
            if (message == null || !this.EnableDiagnosticLogging)
            {
                return;
            }

            // Runs synchronously despite the method name; nothing is awaited here.
            this.logger.Report(message, LogEventLevel.Information);
        }

        /// <summary>
        ///     Handles an action failure by recording the error details and updating the action status.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="errDetail">Additional error details.</param>
        private void HandleActionFailure([NullGuardEx.CheckNull] IUserManagementAction action, Exception ex, string errDetail = null)
        {
            // check params.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action), "[NullGuardEx] action is null.");
            }

            // update the action status (always mark uncommitted on failures only).
            action.HasBeenCommitted = false;
            action.Result = ActionResult.Create(ex);

            // add error details if it's not null/empty.
            if (!string.IsNullOrWhiteSpace(errDetail))
            {
                action.Errors.Add(errDetail);
            }

            // Only API exceptions get detailed handling; any other exception falls through to the
            // catch-all below.
            var odEx = ex as ODataException;
            if (odEx != null)
            {
                this.logger.Report(new ErrorLogEntry(ex, null, false));

                // A license shortage also notifies listeners through the messenger, in addition to
                // recording the message.
                if (odEx.ExceptionReason == ExceptionReason.OutOfEmployeeLicenses)
                {
                    action.Errors.Add(odEx.Message);
                    Messenger.Current.Send(new OutOfEmployeeLicensesMessage { MessageText = ex.Message });
                }
                else if (odEx.ExceptionReason == ExceptionReason.AlreadyExists
                         && ((action.Type == UserManagementActionType.CreateUser) || (action.Type == UserManagementActionType.UpdateUser)))
                {
                    // Just so we can get the appropriate message
                    Messenger.Current.Send(new APIConflictExceptionMessage());
                    // The email stays empty when the action is neither a CreateUserAction nor an
                    // UpdateUserAction, which skips the lookup and records the not-found message.
                    var email = string.Empty;
                    if (action as CreateUserAction != null)
                    {
                        email = (action as CreateUserAction).DesiredUser.PrimaryEmail;
                        action.Errors.Add("Email Address already exists in MeldaRix: " + (action as CreateUserAction).DesiredUser.PrimaryEmail);
                        action.Errors.Add("Attempting to Create: [ Primary Email: " + (action as CreateUserAction).DesiredUser.PrimaryEmail
                                          + " | AD Guid: " + (action as CreateUserAction).DesiredUser.ADGuid + " ]");
                    }
                    else if (action as UpdateUserAction != null)
                    {
                        email = (action as UpdateUserAction).DesiredUser.PrimaryEmail;
                        action.Errors.Add("Email Address already exists in MeldaRix: " + (action as UpdateUserAction).DesiredUser.PrimaryEmail);
                        action.Errors.Add("Attempting to Update: [ Primary Email: " + (action as UpdateUserAction).DesiredUser.PrimaryEmail
                                          + " | SF ID: " + (action as UpdateUserAction).DesiredUser.UserId
                                          + " | AD Guid: " + (action as UpdateUserAction).DesiredUser.ADGuid + " ]");
                    }

                    IMeldaRixActiveDirectoryUser existingUser;
                    // The existing user is looked up in the data provider by the conflicting email
                    // so both records can be compared in the error list.
                    if (!string.IsNullOrEmpty(email) && this.dataProvider.TryFindMatchByEmail(email, out existingUser) && existingUser != null)
                    {
                        var uType = existingUser.IsEmployee ? "Employee" : "Client";

                        action.Errors.Add("Existing SF User - " + uType + ": [ Primary Email: " + existingUser.PrimaryEmail + " | SF ID: " + existingUser.UserId + " | AD Guid: " + existingUser.ADGuid + " ]");
                    }
                    else
                    {
                        action.Errors.Add("** Unable to find MeldaRix user with conflicting email address.");
                    }
                }
                else
                {
                    action.Errors.Add(odEx.Message);

                    // With one log entry it goes on the same line; with several a header is
                    // written first and the entries are joined with newlines. With none, nothing
                    // is added.
                    if (odEx.ErrorLog.Count == 1)
                    {
                        action.Errors.Add("API Error Log:  " + odEx.ErrorLog[0]);
                    }
                    else if (odEx.ErrorLog.Count > 1)
                    {
                        action.Errors.Add("API Error Log:");
                        action.Errors.Add(string.Join(Environment.NewLine, odEx.ErrorLog));
                    }
                }
            }

            // need to capture something all the time in case of malformed error.
            if (!action.Errors.Any())
            {
                action.Errors.Add(ex.ToString());
            }

            // Report the action log entry.
            this.logger.Report(new UserManagementActionLogEntry(action));
        }
    }
}
