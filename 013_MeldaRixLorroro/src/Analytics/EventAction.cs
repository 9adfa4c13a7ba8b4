/*
 * Actions reported with analytics events. Each prefix matches an EventCategory member. GetEventhit
 * sends the member name through ToString, so renaming a member changes the recorded action string.
 */
namespace MeldaRix.Lorroro.Analytics
{
    public enum EventAction
    {
        Account_Login,
        Account_ReAuth,
        Account_RefreshUsers,
        Account_RefreshGroups,
        Account_LoadRules,
        AD_ChangeDomain,
        AD_LoadOU,
        AD_LoadGroup,
        AD_LoadAllGroups,
        Rules_EditUsersRule,
        Rules_EditGroupsRule,
        Rules_AddUsersRule,
        Rules_AddGroupsRule,
        Rules_DeleteRule,
        Rules_DeleteAllRules,
        Processing_Simulate,
        Processing_Commit,
        Processing_ScheduleButtonClick,
        Zones_BulkUpdateUserZones,
        Zones_ShowUnavailableZones,
        Misc_ScreenSizeBelowMin,
        Misc_LaunchProxyConfigTool,
        Misc_ExportProxySettings
    }
}
