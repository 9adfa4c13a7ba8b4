namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Specifies how checked-out files are acquired for editing.
    /// </summary>
    public enum CheckInMode
    {
        /// <summary>
        /// Mechanism not supported.
        /// </summary>
        NotSupported,

        /// <summary>
        /// CheckIn/CheckOut supported.
        /// </summary>
        CheckIn,

        /// <summary>
        /// FileLock supported.
        /// </summary>
        FileLock
    }
}
