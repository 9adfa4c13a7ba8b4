/*
 * Selects whether a sync run commits changes or only simulates them.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
    public enum SfadiSyncMode
    {
        Commit,
        Simulate
    }
}
