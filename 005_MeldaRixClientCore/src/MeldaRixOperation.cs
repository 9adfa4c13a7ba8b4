/*
 * Names the operation an IOperationMessage reports; Undefined is zero and so the default value.
 */
namespace MeldaRix.Client.Core
{
    public enum MeldaRixOperation
    {
        Undefined,

        ToggleFavorite,

        RemoveItem,

        DownloadItem,

        CheckIn,

        CheckOut,

        DiscardCheckOut,

        Search,

        EditNote,

        Rename,

        UpdateAccessControl,

        Refresh,

        Copy,

        SyncRemove,
    }
}
