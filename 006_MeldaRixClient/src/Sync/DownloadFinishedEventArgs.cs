/*
 * Event data carrying a downloaded local file together with the queue entry it came from, both
 * stored as given.
 */
using System;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Sync
{
    public class DownloadFinishedEventArgs : EventArgs
    {
        public DownloadFinishedEventArgs(LocalFile file, DownloadSyncQueueItem queueItem)
        {
            File = file;
            QueueItem = queueItem;
        }

        public LocalFile File { get; }

        public DownloadSyncQueueItem QueueItem { get; }
    }
}
