namespace MeldaRix.Lorroro.Properties
{
[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
public class Resources
{
private static System.Resources.ResourceManager resourceMan;

private static System.Globalization.CultureInfo resourceCulture;

internal Resources()
{
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
public static System.Resources.ResourceManager ResourceManager
{
get
{
if (resourceMan == null)
{
resourceMan = new System.Resources.ResourceManager("MeldaRix.Lorroro.Properties.Resources", typeof(Resources).Assembly);
}

return resourceMan;
}
}

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
public static System.Globalization.CultureInfo Culture
{
get => resourceCulture;
set => resourceCulture = value;
}

public static string Close => ResourceManager.GetString("Close", resourceCulture);

public static string Confirm_ScheduledJobOverwrite_Message => ResourceManager.GetString("Confirm_ScheduledJobOverwrite_Message", resourceCulture);

public static string Confirm_ScheduledJobOverwrite_Title => ResourceManager.GetString("Confirm_ScheduledJobOverwrite_Title", resourceCulture);

public static string CreateEmployeeText => ResourceManager.GetString("CreateEmployeeText", resourceCulture);

public static string Dialog_RuleAlreadyAddedForAdObject_Message => ResourceManager.GetString("Dialog_RuleAlreadyAddedForAdObject_Message", resourceCulture);

public static string Dialog_RuleAlreadyAddedForAdObject_Title => ResourceManager.GetString("Dialog_RuleAlreadyAddedForAdObject_Title", resourceCulture);

public static string EditUserRuleText => ResourceManager.GetString("EditUserRuleText", resourceCulture);

public static string FileAndFolderManagementPolicyText => ResourceManager.GetString("FileAndFolderManagementPolicyText", resourceCulture);

public static string GroupRulesHeaderFormat => ResourceManager.GetString("GroupRulesHeaderFormat", resourceCulture);

public static string HelpAndInformationTitle => ResourceManager.GetString("HelpAndInformationTitle", resourceCulture);

public static string Loading => ResourceManager.GetString("Loading", resourceCulture);

public static string LoadingGroupMembersText => ResourceManager.GetString("LoadingGroupMembersText", resourceCulture);

public static string LoadingGroupsText => ResourceManager.GetString("LoadingGroupsText", resourceCulture);

public static string Message_NoRulesToSchedule => ResourceManager.GetString("Message_NoRulesToSchedule", resourceCulture);

public static string NoAccountInfoText => ResourceManager.GetString("NoAccountInfoText", resourceCulture);

public static string NoDomainText => ResourceManager.GetString("NoDomainText", resourceCulture);

public static string NoResultsFoundText => ResourceManager.GetString("NoResultsFoundText", resourceCulture);

public static string PoliciesText => ResourceManager.GetString("PoliciesText", resourceCulture);

public static string Prompt_CreateUserRule_Message => ResourceManager.GetString("Prompt_CreateUserRule_Message", resourceCulture);

public static string Prompt_CreateUserRule_Title => ResourceManager.GetString("Prompt_CreateUserRule_Title", resourceCulture);

public static string SearchCanceledText => ResourceManager.GetString("SearchCanceledText", resourceCulture);

public static string SearchingGroupsText => ResourceManager.GetString("SearchingGroupsText", resourceCulture);

public static string SearchText => ResourceManager.GetString("SearchText", resourceCulture);

public static string SearchWatermarkText => ResourceManager.GetString("SearchWatermarkText", resourceCulture);

public static string StorageLocationPolicyText => ResourceManager.GetString("StorageLocationPolicyText", resourceCulture);

public static string SupportPhoneNumber => ResourceManager.GetString("SupportPhoneNumber", resourceCulture);

public static string UpdateEmployeeText => ResourceManager.GetString("UpdateEmployeeText", resourceCulture);

public static string UserAccessPolicyText => ResourceManager.GetString("UserAccessPolicyText", resourceCulture);

public static string UserRulesHeaderFormat => ResourceManager.GetString("UserRulesHeaderFormat", resourceCulture);

public static string WorkingText => ResourceManager.GetString("WorkingText", resourceCulture);

public static string EnterADLinkResetDialogMessageLine1 => ResourceManager.GetString("EnterADLinkResetDialogMessageLine1", resourceCulture);

public static string EnterADLinkResetDialogMessageLine2 => ResourceManager.GetString("EnterADLinkResetDialogMessageLine2", resourceCulture);

public static string EnterADLinkResetDialogTitleText => ResourceManager.GetString("EnterADLinkResetDialogTitleText", resourceCulture);

public static string ExitADLinkResetDialogMessageLine1 => ResourceManager.GetString("ExitADLinkResetDialogMessageLine1", resourceCulture);

public static string ExitADLinkResetDialogMessageLine2 => ResourceManager.GetString("ExitADLinkResetDialogMessageLine2", resourceCulture);

public static string ExitADLinkResetDialogTitleText => ResourceManager.GetString("ExitADLinkResetDialogTitleText", resourceCulture);

public static string Message_GlobalAdLinkResetEnabled_Line1 => ResourceManager.GetString("Message_GlobalAdLinkResetEnabled_Line1", resourceCulture);

public static string Message_GlobalAdLinkResetEnabled_Line2 => ResourceManager.GetString("Message_GlobalAdLinkResetEnabled_Line2", resourceCulture);

public static string Title_GlobalAdLinkResetEnabled => ResourceManager.GetString("Title_GlobalAdLinkResetEnabled", resourceCulture);
}
}
