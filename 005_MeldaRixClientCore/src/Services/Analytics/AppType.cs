namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Types of client applications that can report analytics.
    /// </summary>
    public enum AppType
    {
        [Name("main")]
        Main,

        [Name("file_ext")]
        FileExtension,

        [Name("doc_ext")]
        DocumentExtension,

        [Name("desk_app")]
        DesktopApp,

        [Name("desk_drivemap")]
        DriverMapper,

        [Name("desk_sync")]
        Sync,

        // Used for native sync from ios.
        [Name("desk_ods")]
        Sync_ODS,

        [Name("desk_olp")]
        DesktopOlp,

        [Name("desk_print")]
        DesktopPrinter,

        [Name("desk_rt")]
        DesktopRt,

        [Name("desk_uwp")]
        DesktopUwp,

        [Name("phone_uwp")]
        PhoneUwp,

        [Name("desk_sfwin")]
        SfWindows,
    }
}
