/*
 * Reports a cancelled transfer by keeping its queue item and the id of the file involved. Only
 * download and upload queue items are accepted, and any other kind throws ArgumentException.
 * TransferType is read from the stored item each time it is asked for.
 */
using System;
using NullGuardEx;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Sync.Messages
{
    public class TransferCancelledMessage
    {
        private readonly SyncQueueItem syncQueueItem;

        private readonly string fileId;

        public TransferCancelledMessage([CheckNull] SyncQueueItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "[NullGuardEx] item is null.");
            }

            this.syncQueueItem = item;
            // Both casts are tried before either is checked, and the download branch is tested
            // first.
            var download = item as DownloadSyncQueueItem;
            var upload = item as UploadSyncQueueItem;
            if (download != null)
            {
                // A download takes the id of the remote file it fetches.
                this.fileId = download.RemoteFile.Id;
            }
            else if (upload != null)
            {
                // An upload takes its own Id, not that of a remote file.
                this.fileId = upload.Id;
            }
            else
            {
                throw new ArgumentException(
                    "Parameter must be of type UploadSyncQueueItem or DownloadSyncQueueItem",
                    "item");
            }
        }

        public SyncQueueItem SyncQueueItem
        {
            get
            {
                return this.syncQueueItem;
            }
        }

        public string FileId
        {
            get
            {
                return this.fileId;
            }
        }

        public TransferType TransferType
        {
            get
            {
                return this.syncQueueItem.Type;
            }
        }
    }
}
