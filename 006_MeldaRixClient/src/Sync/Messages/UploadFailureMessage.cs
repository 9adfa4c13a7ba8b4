/*
 * Carries an upload failure, made up of the queue item, the exception and a reason, as a message.
 * The constructor rejects a null item and stores the exception as given, which may be null.
 */
using System;
using System.Diagnostics;
using NullGuardEx;

namespace MeldaRix.Client.Sync.Messages
{
    [DebuggerDisplay("Reason: {Reason}, Id: {SyncQueueItem.Id}")]
    public class UploadFailureMessage
    {
        public readonly FailureReason Reason;

        public readonly Exception Exception;

        public readonly SyncQueueItem SyncQueueItem;

        public UploadFailureMessage([CheckNull] SyncQueueItem item, Exception ex, FailureReason reason)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), "[NullGuardEx] item is null.");
            }

            SyncQueueItem = item;
            Reason = reason;
            Exception = ex;
        }
    }
}
