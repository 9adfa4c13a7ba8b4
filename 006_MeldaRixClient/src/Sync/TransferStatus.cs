/*
 * Status values a transfer can report, from Added and Pending through Active to Complete, Failed,
 * FatalFailure, Skipped, Removed and Cancelled.
 */
namespace MeldaRix.Client.Sync
{
    public enum TransferStatus
    {
        Added,

        Active,

        Complete,

        Failed,

        Skipped,

        FatalFailure,

        Removed,

        Pending,

        TransferStarted,

        Cancelled
    }
}
