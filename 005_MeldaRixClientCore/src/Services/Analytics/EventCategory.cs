/*
 * Categories that analytics events are grouped under. Values are implicit from App at zero, so
 * inserting or reordering members renumbers the ones after them.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// List of Event Categories Tracked.
    /// </summary>
    public enum EventCategory
    {
        App,
        Account,
        Create,
        Connection,
        Navigate,
        Delete,
        Details,
        Edit,
        External,
        Favorite,
        Media,
        Security,
        Share,
        Queue,
        Request,
        Access,
        Goal,
        Sync,
        Transfer,
        View,
        Update,
        Print,
        Workflows,
        CheckInCheckOut,
    }
}
