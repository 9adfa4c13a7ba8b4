/*
 * Queues downloads and uploads together with the data client that carries out each one. It also
 * caps concurrency, pauses, cancels, removes entries by predicate, and suspends and resumes the
 * queue.
 */
namespace MeldaRix.Client.Sync
{
    using System;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Api.Client.Transfers;
    using MeldaRix.Client.Sync.Services;

    public interface ITransferQueue
    {
        /// <summary>
        /// max is a nullable int, so callers may pass no value at all.
        /// </summary>
        void SetMaxConcurrentTransfers(int? max);

        bool Pause { get; set; }

        /// <summary>
        /// Selects queued downloads by a condition rather than by a single item.
        /// </summary>
        void RemoveDownloads(Predicate<DownloadSyncQueueItem> match);

        void RemoveUploads(Predicate<UploadSyncQueueItem> match);

        /// <summary>
        /// Adding a download is synchronous, while adding an upload is awaited.
        /// </summary>
        void AddDownload(DownloadSyncQueueItem download, IMeldaRixDataClient client);

        Task AddUploadAsync(UploadSyncQueueItem upload, IMeldaRixDataClient client);

        /// <summary>
        /// remove decides whether the cancelled entry also leaves the queue.
        /// </summary>
        Task CancelAsync(SyncQueueItem queueItem, bool remove);

        Task CancelAllDownloads(bool onlySyncDownloads = false);

        /// <summary>
        /// Try-pattern: the method returns whether item is downloading and hands out the matching
        /// queue item through the out parameter.
        /// </summary>
        bool IsDownloading(Item item, out DownloadSyncQueueItem downloadQueueItem);

        Task SuspendAllAsync();

        void Resume();

        event EventHandler<DownloadFinishedEventArgs> TransferFinished;
    }
}
