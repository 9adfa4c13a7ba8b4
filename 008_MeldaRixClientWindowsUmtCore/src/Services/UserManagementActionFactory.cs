/*
 * Builds user and group management actions (disable, create, update and reset link) around a given
 * user or group. Every action receives the single action service given to the constructor. Each
 * method throws ArgumentNullException when a required user, group or GUID is null, while change
 * deltas are passed on unchecked. The methods only construct actions; none of them runs one.
 */
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Actions;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
    public class UserManagementActionFactory : IUserManagementActionFactory
    {
        /// <summary>
        /// The service is not null-checked here; a null service is passed on to every action as it
        /// is.
        /// </summary>
        public UserManagementActionFactory(IUserManagementActionService actionService)
        {
            ActionService = actionService;
        }

        /// <summary>
        /// Set once in the constructor and shared by all actions this factory creates.
        /// </summary>
        private IUserManagementActionService ActionService { get; }


        public IUserManagementAction GetDisableUserAction([CheckNull] IMeldaRixActiveDirectoryUser user)
        {
            if (user == null)
            {
                throw new System.ArgumentNullException(nameof(user), "[NullGuardEx] user is null.");
            }
            // ActionService is assigned in the object initializer, after the action's constructor
            // has run, so that constructor cannot use it.
            return new DisableUserAction(user) { ActionService = this.ActionService };
        }

        public IUserManagementAction GetCreateUserAction([CheckNull] IMeldaRixActiveDirectoryUser user)
        {
            if (user == null)
            {
                throw new System.ArgumentNullException(nameof(user), "[NullGuardEx] user is null.");
            }
            return new CreateUserAction(user) { ActionService = this.ActionService };
        }

        /// <summary>
        /// Only desired is checked; a null changes delta is handed to UpdateUserAction as it is.
        /// </summary>
        public IUserManagementAction GetUpdateUserAction([CheckNull] IMeldaRixActiveDirectoryUser desired, SfadiUserDelta changes)
        {
            if (desired == null)
            {
                throw new System.ArgumentNullException(nameof(desired), "[NullGuardEx] desired is null.");
            }
            return new UpdateUserAction(desired, changes) { ActionService = this.ActionService };
        }

        public IUserManagementAction GetCreateGroupAction([CheckNull] IMeldaRixActiveDirectoryGroup desired)
        {
            if (desired == null)
            {
                throw new System.ArgumentNullException(nameof(desired), "[NullGuardEx] desired is null.");
            }
            return new CreateGroupAction(desired) { ActionService = this.ActionService };
        }

        /// <summary>
        /// As with users, only the group is checked and the delta is passed through unchanged.
        /// </summary>
        public IUserManagementAction GetUpdateGroupAction([CheckNull] IMeldaRixActiveDirectoryGroup desired, SfadiGroupDelta changes)
        {
            if (desired == null)
            {
                throw new System.ArgumentNullException(nameof(desired), "[NullGuardEx] desired is null.");
            }
            return new UpdateGroupAction(desired, changes) { ActionService = this.ActionService };
        }

        /// <summary>
        /// Both arguments are required, but an empty or whitespace GUID passes the null check.
        /// </summary>
        public IUserManagementAction GetResetUserLinkAction([CheckNull] IMeldaRixActiveDirectoryUser sfUser, [CheckNull] string newAdGuid)
        {
            if (sfUser == null)
            {
                throw new System.ArgumentNullException(nameof(sfUser), "[NullGuardEx] sfUser is null.");
            }
            if (newAdGuid == null)
            {
                throw new System.ArgumentNullException(nameof(newAdGuid), "[NullGuardEx] newAdGuid is null.");
            }
            return new ResetUserLinkAction(sfUser, newAdGuid) { ActionService = this.ActionService };
        }

        /// <summary>
        /// Same checks as the user link reset: the group and GUID must be non-null, and an empty
        /// GUID is not rejected.
        /// </summary>
        public IUserManagementAction GetResetGroupLinkAction([CheckNull] IMeldaRixActiveDirectoryGroup sfGroup, [CheckNull] string newAdGuid)
        {
            if (sfGroup == null)
            {
                throw new System.ArgumentNullException(nameof(sfGroup), "[NullGuardEx] sfGroup is null.");
            }
            if (newAdGuid == null)
            {
                throw new System.ArgumentNullException(nameof(newAdGuid), "[NullGuardEx] newAdGuid is null.");
            }
            return new ResetGroupLinkAction(sfGroup, newAdGuid) { ActionService = this.ActionService };
        }
    }
}
