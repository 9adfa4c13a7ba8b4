namespace MeldaRix.Client.Core.Enums
{
    /// <summary>
    /// Used to notify listeners about what operation is changing which folder's data
    /// </summary>
    public enum FolderOperation
    {
        /// <summary>
        /// The <see cref="Folder"/> is being sent.
        /// </summary>
        Send,

        /// <summary>
        /// The <see cref="Folder"/> is being downloaded.
        /// </summary>
        Download,

        /// <summary>
        /// <see cref="Item">Items</see> are being deleted from the <see cref="Folder"/>, which means
        /// its child data has changed.
        /// </summary>
        DeleteChildItems,

        /// <summary>
        /// <see cref="Item">Items</see> are being moved from the <see cref="Folder"/>, which means
        /// its child data has changed
        /// </summary>
        MoveChildItems
    }
}
