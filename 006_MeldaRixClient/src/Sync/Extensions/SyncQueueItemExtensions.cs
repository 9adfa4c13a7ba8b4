/*
 * Decides whether an upload queue item failed because its destination could not be reached, judged
 * by the exception reason recorded on the item.
 */
using System.Diagnostics.CodeAnalysis;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Extensions;
using MeldaRix.Client.Sync.Messages;

namespace MeldaRix.Client.Sync.Extensions
{
    public static class SyncQueueItemExtensions
    {
        public static bool HasFailedDestinationReason(this UploadSyncQueueItem uploadQueueItem)
        {
            // The null-conditional returns false both for a null item and for an item with no
            // recorded reason.
            if (uploadQueueItem?.ODataExceptionReason == null)
            {
                return false;
            }

            // Cannot access destination file or folder.
            return uploadQueueItem.ODataExceptionReason == ExceptionReason.CannotAccessDestinationFile ||
                   uploadQueueItem.ODataExceptionReason == ExceptionReason.FolderDoesNotExist ||
                   uploadQueueItem.ODataExceptionReason == ExceptionReason.DestinationNotFound ||
                   uploadQueueItem.ODataExceptionReason == ExceptionReason.UploadFolderOrItemParentDoesNotExist ||
                   uploadQueueItem.ODataExceptionReason == ExceptionReason.CannotUploadInMergeDestinationNotAccessible;
        }
    }
}
