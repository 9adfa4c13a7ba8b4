namespace MeldaRix.Client.Windows.Umt.Core.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>Strongly-typed accessor for AppResources.resx.</summary>
    public class AppResources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("MeldaRix.Client.Windows.Umt.Core.Resources.AppResources", typeof(AppResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string ActionDescriptionPrefix_CreateGroup => ResourceManager.GetString("ActionDescriptionPrefix_CreateGroup", Culture);
        public static string ActionDescriptionPrefix_CreateUser => ResourceManager.GetString("ActionDescriptionPrefix_CreateUser", Culture);
        public static string ActionDescriptionPrefix_DisableUser => ResourceManager.GetString("ActionDescriptionPrefix_DisableUser", Culture);
        public static string ActionDescriptionPrefix_EnableUser => ResourceManager.GetString("ActionDescriptionPrefix_EnableUser", Culture);
        public static string ActionDescriptionPrefix_PromoteClient => ResourceManager.GetString("ActionDescriptionPrefix_PromoteClient", Culture);
        public static string ActionDescriptionPrefix_ResetUserLink => ResourceManager.GetString("ActionDescriptionPrefix_ResetUserLink", Culture);
        public static string ActionDescriptionPrefix_UpdateGroup => ResourceManager.GetString("ActionDescriptionPrefix_UpdateGroup", Culture);
        public static string ActionDescriptionPrefix_UpdateUser => ResourceManager.GetString("ActionDescriptionPrefix_UpdateUser", Culture);
        public static string CannotReadSecurityWarningMessage => ResourceManager.GetString("CannotReadSecurityWarningMessage", Culture);
        public static string ChangeDescription_AddMembers => ResourceManager.GetString("ChangeDescription_AddMembers", Culture);
        public static string ChangeDescription_DisabledChanged => ResourceManager.GetString("ChangeDescription_DisabledChanged", Culture);
        public static string ChangeDescription_FirstNameChanged => ResourceManager.GetString("ChangeDescription_FirstNameChanged", Culture);
        public static string ChangeDescription_LastNameChanged => ResourceManager.GetString("ChangeDescription_LastNameChanged", Culture);
        public static string ChangeDescription_LinkExisting => ResourceManager.GetString("ChangeDescription_LinkExisting", Culture);
        public static string ChangeDescription_NameChanged => ResourceManager.GetString("ChangeDescription_NameChanged", Culture);
        public static string ChangeDescription_PoliciesChanged => ResourceManager.GetString("ChangeDescription_PoliciesChanged", Culture);
        public static string ChangeDescription_PrimaryEmailChanged => ResourceManager.GetString("ChangeDescription_PrimaryEmailChanged", Culture);
        public static string ChangeDescription_Promote => ResourceManager.GetString("ChangeDescription_Promote", Culture);
        public static string ChangeDescription_RemoveMembers => ResourceManager.GetString("ChangeDescription_RemoveMembers", Culture);
        public static string MaxCompanyNameLengthErrorMessage => ResourceManager.GetString("MaxCompanyNameLengthErrorMessage", Culture);
        public static string GroupMemberCountHardLimitErrorMessage => ResourceManager.GetString("GroupMemberCountHardLimitErrorMessage", Culture);
        public static string Members => ResourceManager.GetString("Members", Culture);
    }
}
