/*
 * Whether a sync run applies changes or only simulates them; Commit is the default.
 */
namespace MeldaRix.Lorroro
{
    public enum SfadiSyncMode
    {
        Commit = 0,
        Simulate
    }
}
