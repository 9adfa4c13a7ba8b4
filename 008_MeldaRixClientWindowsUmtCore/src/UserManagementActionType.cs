/*
 * Kinds of user-management actions: user kinds first, then group kinds, then link reset. The
 * action constructors store one of these in Type.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
    public enum UserManagementActionType
    {
        CreateUser,
        DeleteUser,
        UpdateUser,
        DisableUser,
        EnableUser,

        CreateGroup,
        UpdateGroup,
        AddUsersToGroup,
        RemoveUsersFromGroup,
        DeleteGroup,

        ResetUserLink
    }
}
