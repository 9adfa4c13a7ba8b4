/*
 * Outcome of a move; Failed is zero and thus the default.
 */
namespace MeldaRix.Client.Core.Messages
{
    public enum MoveItemsCompleteResult
    {
        Failed,

        Success,

        PartialSuccess,

        Cancelled
    }
}
