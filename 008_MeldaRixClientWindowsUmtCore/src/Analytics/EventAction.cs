/*
 * Names of analytics events. Each name carries a prefix matching an EventCategory member (Account,
 * AD, Rules, Processing, Misc, Search).
 */
namespace MeldaRix.Client.Windows.Umt.Core.Analytics
{
    public enum EventAction
    {
        Account_Login,
        Account_ReAuth,
        Account_RefreshEmployees,
        Account_RefreshClients,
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
        Rules_DeleteUserRules,
        Rules_DeleteGroupRules,

        Processing_Simulate,
        Processing_Commit,
        Processing_ScheduleButtonClick,

        Misc_ScreenSizeBelowMin,
        Misc_LaunchProxyConfigTool,
        Misc_ExportProxySettings,
        /// <summary>
        /// The Search_ events belong to the Search category even though they follow the Misc_
        /// entries without a separating blank line.
        /// </summary>
        Search_ContainsOption,
        Search_StartsWithOption,
        Search_OptionChange
    }
}
