/*
 * Takes a snapshot of a sync queue item's transfer state to pass along as a message. The
 * constructor copies the id and, depending on whether the item is a download or an upload, the
 * transfer type and an Item describing the file. For uploads, the Item is built from the transfer
 * queue item's name, size and parent URI. It then settles the progress and writes it back to the
 * queue item's LastProgress, so later messages without progress reuse it.
 */
using System;
using System.Diagnostics;
using NullGuardEx;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.Sync.Messages
{
    [DebuggerDisplay("Status: {TransferStatus}, Id: {Id}")]
    public class TransferStatusMessage
    {
        /// <summary>
        /// This is useful for downstream messages that want to know whether this message is older or newer than the previous message
        /// </summary>
        public int Sequence { get; set; }

        [NotNull]
        public readonly string Id;

        public readonly string ParentUrl;

        public readonly TransferType TransferType;

        public readonly TransferStatus TransferStatus;

        public readonly TransferProgress TransferProgress;

        public readonly Item Item;

        [NotNull]
        public readonly SyncQueueItem SyncQueueItem;

        /// <summary>
        /// This is read from the queue item each time rather than copied, so it reflects any later
        /// change to the item.
        /// </summary>
        public string ErrorMessage => SyncQueueItem.ErrorMessage;

        public TransferStatusMessage(SyncQueueItem item) : this(item, item.Status, item.LastProgress)
        {
        }

        public TransferStatusMessage([CheckNull] SyncQueueItem item, TransferStatus status, TransferProgress? progress = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), "[NullGuardEx] item is null.");
            }

            SyncQueueItem = item;
            // Queue items that are neither downloads nor uploads leave Item, TransferType and
            // ParentUrl at their defaults.
            var downloadItem = item as DownloadSyncQueueItem;
            var uploadItem = item as UploadSyncQueueItem;

            Id = item.Id;

            if (downloadItem != null)
            {
                Item = downloadItem.RemoteFile;
                TransferType = downloadItem.Type;
            }
            else if (uploadItem != null)
            {
                TransferType = uploadItem.Type;
                ParentUrl = uploadItem.TransferQueueItem.DestinationUri;

                Item = new Item()
                {
                    FileName = uploadItem.TransferQueueItem.FileName,
                    Name = uploadItem.TransferQueueItem.FileName,
                    FileSizeBytes = uploadItem.TransferQueueItem.FileSize,
                    Parent = new Folder() { url = new Uri(uploadItem.TransferQueueItem.ParentUri) }
                };
            }

            TransferStatus = status;

            // Progress is chosen in order: the argument, then the queue item's last progress, then
            // new progress. The new progress uses the Item's size, or 0 when there is no Item, and
            // is Complete only when the status is Complete. For example, a Complete status with no
            // Item gives TotalBytes 0 and Complete true.
            if (!progress.HasValue)
            {
                if (this.SyncQueueItem.LastProgress == null)
                {
                    progress = new TransferProgress()
                    {
                        TotalBytes = Item?.FileSizeBytes ?? 0,
                        Complete = TransferStatus == TransferStatus.Complete
                    };
                }
                else
                {
                    progress = this.SyncQueueItem.LastProgress;
                }
            }

            // Writing the value back lets the next message built without progress pick up this
            // one.
            this.SyncQueueItem.LastProgress = progress;
            // progress always has a value by this point, so GetValueOrDefault returns it
            // unchanged.
            TransferProgress = progress.GetValueOrDefault();
        }
    }
}
