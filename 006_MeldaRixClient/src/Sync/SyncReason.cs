/*
 * Why an item is synced: not at all, chosen explicitly, or inherited.
 */
namespace MeldaRix.Client.Sync
{
    public enum SyncReason
    {
        None,
        Explicit,
        Inherited,
    }
}
