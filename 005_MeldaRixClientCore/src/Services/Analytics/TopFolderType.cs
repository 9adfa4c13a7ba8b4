namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Types of folders user can navigate to
    /// </summary>
    public enum TopFolderType
    {
        [Name("top_myfiles")]
        MyFiles,

        [Name("top_filebox")]
        FileBox,

        [Name("top_allshared")]
        AllShared,

        [Name("top_favorites")]
        Favorites,

        [Name("top_connectors")]
        Connectors,

        // CIFS
        [Name("szc_cifs")]
        CIFS,

        // Sharepoint
        [Name("szc_sp")]
        SharePoint
    }
}
