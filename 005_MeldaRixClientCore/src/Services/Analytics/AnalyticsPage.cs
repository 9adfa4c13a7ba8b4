/*
 * Screens the app reports to analytics, passed to SendView on IAnalyticsService and
 * IReportingService.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Pages that MeldaRix.Client tracks
    /// </summary>
    public enum AnalyticsPage
    {
        /// <summary>
        /// Zero and first, so an unset AnalyticsPage field reads as None.
        /// </summary>
        None,
        About,
        Accounts,
        AddUser,
        CreateFolder,
        CreateNote,
        Details,
        DeviceContacts,
        EditPermissions,
        FilePreview,
        Login,
        MediaSelect,
        MediaCaptureAudio,
        MediaCapturePhoto,
        MediaCaptureVideo,
        Note,
        Queue,
        RequestFiles,
        RequestFilesCopyLink,
        RootList,
        SearchResults,
        Send,
        Settings,
        SFPersonalContacts,
        SFSharedContacts,
        SFDistGroups,
        SPCheckin,
        Tutorial,
        CreateWorkflow,
        InitiatedWorkflows,
        SharedWorkflows,
        ViewWorkflow,
        PasscodeLock,
        PasscodeSettings,
        PasscodeType,
        SetPasscode,
        SelectFolder,
        MessageOptions,
        FolderOptionsSummary,
        ViewOnline,
        ViewVersions,
        CopyLink,
        NotifyUsers,
        GenericMessageModal,
        /// <summary>
        /// Values are implicit, so pages appended after this one leave earlier numbers unchanged.
        /// </summary>
        PasswordLoginWindow
    }
}
