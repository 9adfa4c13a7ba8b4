/*
 * Sync progress of an item, with explicit values from NotSynced at 0 to Ignored at 3.
 */
namespace MeldaRix.Client.Sync
{
    public enum SyncState
    {
        NotSynced = 0,

        InQueue = 1,

        Synced = 2,

        Ignored = 3,
    }
}
