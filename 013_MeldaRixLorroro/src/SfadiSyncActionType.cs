/*
 * Kinds of sync action, with fixed values from 0 to 12. ActionOptions gives the two reset kinds
 * and InviteUser no flag of their own.
 */
namespace MeldaRix.Lorroro
{
    public enum SfadiSyncActionType
    {
        CreateUser = 0,
        DeleteUser = 1,
        UpdateUser = 2,
        DisableUser = 3,
        EnableUser = 4,
        CreateGroup = 5,
        UpdateGroup = 6,
        AddUsersToGroup = 7,
        RemoveUsersFromGroup = 8,
        DeleteGroup = 9,
        ResetUserLink = 10,
        ResetGroupLink = 11,
        InviteUser = 12
    }
}
