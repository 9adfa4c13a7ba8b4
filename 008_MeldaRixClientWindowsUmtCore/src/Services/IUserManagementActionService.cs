/*
 * Contract with one Task-returning method per action type: creating, updating and disabling users,
 * creating and updating groups, and resetting user or group links, plus a diagnostic logging
 * switch.
 */
using System.Threading.Tasks;
using MeldaRix.Client.Windows.Umt.Core.Actions;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
	public interface IUserManagementActionService
	{
		bool EnableDiagnosticLogging { get; set; }

		Task ExecuteCreateUserAction(CreateUserAction action);

		Task ExecuteUpdateUserAction(UpdateUserAction action);

		Task ExecuteDisableUserAction(DisableUserAction action);

		Task ExecuteCreateGroupAction(CreateGroupAction action);

		Task ExecuteUpdateGroupAction(UpdateGroupAction action);

		Task ExecuteResetUserLinkActionAsync(ResetUserLinkAction action);

		Task ExecuteResetGroupLinkActionAsync(ResetGroupLinkAction action);
	}
}
