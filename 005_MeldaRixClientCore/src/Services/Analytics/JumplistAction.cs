namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Different options for interacting with Windows Jumplists.
    /// </summary>
    public enum JumplistAction
    {
        /// <summary>
        /// Share option of a jumplist.
        /// </summary>
        [Name("share")]
        Share,

        [Name("request")]
        Request,

        [Name("search")]
        Search,

        [Name("folder")]
        Folder
    }
}
