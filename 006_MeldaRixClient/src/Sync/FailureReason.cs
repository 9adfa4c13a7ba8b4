/*
 * Classifies why a file operation failed: an unknown cause, a sharing violation, or a file that
 * was not found.
 */
namespace MeldaRix.Client.Sync
{
    public enum FailureReason
    {
        Unknown,
        SharingViolation,
        FileNotFound
    }
}
