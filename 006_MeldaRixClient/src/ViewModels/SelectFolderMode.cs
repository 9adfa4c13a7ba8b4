namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// Purpose the folder picker is opened for.
    /// </summary>
    public enum SelectFolderMode
    {
        /// <summary>
        /// Move/Copy uses folder navigator to select a folder for the moving of items selected.Shows owned by me, etc.
        /// </summary>
        Move,
        Upload,
        RequestFiles,
        Copy,
        CheckWriteAccess
    }
}
