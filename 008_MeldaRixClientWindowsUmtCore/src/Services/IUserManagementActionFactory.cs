using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
	/// <summary>
	/// Provides instances of different types of management action based on required changes to be made (provided as SfadiUserDelta).
	/// </summary>
	public interface IUserManagementActionFactory
	{
		IUserManagementAction GetCreateGroupAction(IMeldaRixActiveDirectoryGroup desired);

		IUserManagementAction GetCreateUserAction(IMeldaRixActiveDirectoryUser user);

		IUserManagementAction GetDisableUserAction(IMeldaRixActiveDirectoryUser user);

		/// <summary>
		/// The delta carries only the fields that differ, so the action changes just those.
		/// </summary>
		IUserManagementAction GetUpdateGroupAction(
			IMeldaRixActiveDirectoryGroup desired,
			SfadiGroupDelta changes);

		IUserManagementAction GetUpdateUserAction(
			IMeldaRixActiveDirectoryUser desired,
			SfadiUserDelta changes);

		/// <summary>
		/// Points an existing cloud account at a different directory object by giving it the new
		/// directory GUID.
		/// </summary>
		IUserManagementAction GetResetUserLinkAction(IMeldaRixActiveDirectoryUser sfUser, string newAdGuid);
		IUserManagementAction GetResetGroupLinkAction(IMeldaRixActiveDirectoryGroup sfGroup, string newAdGuid);
	}
}
