/*
 * Schedules file uploads and downloads. Callers add items to a priority queue. TryTransfer takes
 * eligible items through GetNext, registers each in ActiveQueueItems with its own cancellation
 * token and runs it in the background through ProcessQueueItemAsync. StartSyncQueueItem then drops
 * each finished item and starts another pass. Adds, Pause changes, Resume, connection changes and
 * the retry timer also start passes. Capacity is MaxConcurrentTransfers with at most one upload
 * running, and a user-initiated add may stop a running system transfer. Upload records persist
 * through the client's TransferQueueService, and recently failed destinations are remembered so
 * uploads to them are skipped during a cooldown.
 */
namespace MeldaRix.Client.Sync
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using NullGuardEx;
    using MeldaRix.Api.Client.Events;
    using MeldaRix.Api.Client.Extensions;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Core.Diagnostics;
    using MeldaRix.Client.Core.Extensions;
    using MeldaRix.Client.Core.Services.Connection;
    using MeldaRix.Client.Services;
    using MeldaRix.Client.Sync.AppModel;
    using MeldaRix.Client.Sync.Extensions;
    using MeldaRix.Client.Sync.Messages;
    using MeldaRix.Client.Sync.Services;

    public class TransferQueue : ITransferQueue
    {
        /// <summary>
        /// Raised with this queue as sender whenever the transferer reports a finished transfer,
        /// through OnTransferFinished.
        /// </summary>
        public event EventHandler<DownloadFinishedEventArgs> TransferFinished;
        
        /// <summary>
        /// Guards Queue and isSuspended in the add, remove, cancel, GetNext and IsDownloading
        /// paths, so picking the next item in GetNext and removing an item in CancelAsync do not
        /// run at the same moment.
        /// </summary>
        private readonly object queueLock = new object();
        /// <summary>
        /// Only taken inside queueLock, in AddDownload and AddUploadAsync, around the capacity
        /// check and the enqueue. Keep that nesting order so the two locks cannot deadlock.
        /// </summary>
        private readonly object activeQueueItemLock = new object();

        /// <summary>
        /// Upload destinations that failed, keyed by DestinationUri. ProcessQueueItemAsync adds or
        /// refreshes entries, and only ConnectionedChanged removes them, clearing all at once.
        /// </summary>
        internal readonly ConcurrentDictionary<string, FailedDestination> FailedUploadDestinations = new ConcurrentDictionary<string, FailedDestination>();
        /// <summary>
        /// Set by SuspendAllAsync and cleared by Resume. While it is true, TryTransfer starts
        /// nothing.
        /// </summary>
        private bool isSuspended;
        private readonly BaseSyncService syncService;
        /// <summary>
        /// The limit requested through SetMaxConcurrentTransfers, defaulting to 1. The limit
        /// actually applied is MaxConcurrentTransfers.
        /// </summary>
        private int maxConcurrentTransfers;
        /// <summary>
        /// Calls TryTransfer on each tick. When AutoRetryQueue is on, Queue_CollectionChanged runs
        /// it while the queue has items and stops it when the queue is empty.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// Records why an upload to a destination failed, so later uploads to the same destination
        /// can be marked as fatally failed without being sent.
        /// </summary>
        internal class FailedDestination
        {
            public readonly DateTimeOffset Date;
            public readonly ExceptionReason Reason;
            public readonly string Message;

            public FailedDestination(UploadSyncQueueItem uploadSyncQueueItem, DateTimeOffset? date = null)
            {
                // Without an explicit time the entry is stamped now. HasFailedUploadDestination
                // measures the cooldown from this value.
                Date = date ?? DateTimeOffset.Now;
                // A missing reason becomes the enum's default value, so the field always holds a
                // value.
                Reason = uploadSyncQueueItem.ODataExceptionReason ?? default(ExceptionReason);
                Message = uploadSyncQueueItem.ErrorMessage;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the TransferQueue class.
        /// </summary>
        /// <param name="appService">Application service</param>
        /// <param name="syncService">SyncService using this queue</param>
        public TransferQueue(IAppService appService, BaseSyncService syncService)
            : this(appService, syncService, null)
        {
        }

        /// <summary>
        /// An optional parameter for pausing uploads and downloads. When the value changes to unpaused (false) the TransferQueue will try to transfer with the new setting.
        /// </summary>
        public bool Pause
        {
            // The flag lives on the transferer, so this property reads and writes the transferer's
            // own pause state.
            get { return Transfer.Pause; }
            set
            {
                // Only a real change is forwarded. Setting true also calls TryTransfer, which then
                // returns at once because Pause is checked first.
                if (Transfer.Pause != value)
                {
                    Transfer.Pause = value;
                    //Try to transfer any items that may be in the queue now that pause has changed.
                    TryTransfer();
                }
            }
        }

        private IAppService AppService { get; }

        /// <summary>
        /// Holds waiting items only. An item leaves it when GetNext hands it to TryTransfer and
        /// comes back only by being enqueued again.
        /// </summary>
        private PriorityQueue<SyncQueueItem> Queue { get; }

        private ITransferer Transfer { get; }

        /// <summary>
        /// Items currently running, each with the token that stops or cancels it. The capacity
        /// checks compare the number of entries here against MaxConcurrentTransfers.
        /// </summary>
        private ConcurrentDictionary<SyncQueueItem, SyncCancellationToken> ActiveQueueItems { get; }

        /// <summary>
        /// The requested limit is capped by the configured one and never drops below 1. Config 4
        /// with the default request of 1 gives 1, config 5 with a request of 3 gives 3, and config
        /// 0 still gives 1.
        /// </summary>
        private int MaxConcurrentTransfers => Math.Max(1, Math.Min(SyncConfig.MaxConcurrentTransfers, maxConcurrentTransfers));

        /// <summary>
        /// Read on every use, so changes to the app's SyncConfig take effect without rebuilding the
        /// queue.
        /// </summary>
        private SyncConfig SyncConfig => AppService.SyncConfig;

        public TransferQueue(IAppService appService, BaseSyncService syncService, ITransferer transferer)
        {
            AppService = appService;
            this.syncService = syncService;
            // A null transferer means a default Transferer built from the app service, which the
            // two-argument constructor relies on.
            Transfer = transferer ?? new Transferer(appService);
            Transfer.TransferFinished += OnTransferFinished;
            Queue = new PriorityQueue<SyncQueueItem>();
            Queue.CollectionChanged += Queue_CollectionChanged;
            ActiveQueueItems = new ConcurrentDictionary<SyncQueueItem, SyncCancellationToken>();

            // A config must exist before the timer below reads RetryCooldownSeconds and before any
            // capacity check reads MaxConcurrentTransfers.
            if (AppService.SyncConfig == null)
            {
                AppService.SyncConfig = SyncConfig.Default();
            }

            // Starts with a requested limit of 1, so only one transfer runs until a caller raises
            // it.
            SetMaxConcurrentTransfers(null);

            //Setup Timer
            this.timer = new Timer(TimeSpan.FromSeconds(SyncConfig.RetryCooldownSeconds), this.TryTransfer, false);

            //If the connection changes, try to continue downloading (note: the download will fail if the connectionService has shutdown)
            AppService.ConnectionService.ConnectionChanged += this.ConnectionedChanged;
        }

        /// <summary>
        /// Announces each added item as Added. Then, on any change, it refreshes the retry timer
        /// from the current cooldown and keeps the timer running only while the queue is non-empty.
        /// </summary>
        private void Queue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var transferQueueItem in e.NewItems.OfType<SyncQueueItem>())
                {
                    SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferStatusMessage(transferQueueItem, TransferStatus.Added));
                }
            }

            if (SyncConfig.AutoRetryQueue)
            {
                // Re-reading the interval here lets a changed RetryCooldownSeconds apply to the
                // next tick.
                timer.Interval = TimeSpan.FromSeconds(SyncConfig.RetryCooldownSeconds);

                if (Queue.Count == 0)
                {
                    timer.Stop();
                }
                else
                {
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Returns a separate list built with ToList, so callers cannot change the queue through
        /// it.
        /// </summary>
        internal IReadOnlyCollection<SyncQueueItem> GetQueue()
        {
            return Queue.ToList();
        }

        private void OnTransferFinished(object sender, DownloadFinishedEventArgs args)
        {
            TransferFinished?.Invoke(this, args);
        }

        /// <summary>
        /// A connection change makes earlier failures stale. The failed destination cache is
        /// emptied, and every queued item's LastTry is reset so GetNext no longer holds it back for
        /// the cooldown.
        /// </summary>
        private void ConnectionedChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            LogMessage("Clearing failed upload destinations list");
            FailedUploadDestinations.Clear();
            foreach (var upload in Queue)
            {
                // MinValue plus any cooldown is still in the past, so the item is eligible at
                // once.
                upload.LastTry = DateTimeOffset.MinValue;
            }

            // On reconnect a new pass starts. On disconnect, running downloads are stopped, while
            // running uploads are left alone.
            if (connectionChangedEventArgs.IsConnected)
            {
                TryTransfer();
            }
            else
            {
                RequeueActiveDownloads();
            }
        }

        /// <summary>
        /// Stops every active download through its token, then removes those items from
        /// ActiveQueueItems. Their slots count as free right away, even before their tasks end, and
        /// the later TryRemove in StartSyncQueueItem finds nothing for them.
        /// </summary>
        private void RequeueActiveDownloads()
        {
            var requeue = new List<SyncQueueItem>();
            foreach (var kvp in ActiveQueueItems)
            {
                if (kvp.Key is DownloadSyncQueueItem)
                {
                    requeue.Add(kvp.Key);
                    RequeueActiveItem(kvp.Key, kvp.Value);
                }
            }

            // Removal runs as a second loop, after all matching items were collected and stopped.
            foreach (var syncQueueItem in requeue)
            {
                SyncCancellationToken cancellationToken;
                ActiveQueueItems.TryRemove(syncQueueItem, out cancellationToken);
            }
        }

        /// <summary>
        /// Matches by Equals, the same test the add methods use to find an existing queued item.
        /// </summary>
        private bool IsActiveTransfer(SyncQueueItem syncQueueItem)
        {
            return ActiveQueueItems.Snapshot().Any(x => x.Key.Equals(syncQueueItem));
        }

        private int GetActiveTransferCount<T>()
            where T : SyncQueueItem
        {
            return GetActiveTransfers<T>().Count();
        }

        private IEnumerable<SyncQueueItem> GetActiveTransfers<T>()
            where T : SyncQueueItem
        {
            return ActiveQueueItems.Snapshot().Select((KeyValuePair<SyncQueueItem, SyncCancellationToken> x) => x.Key).OfType<T>();
        }

        /// <summary>
        /// Null resets the request to 1. Values above the configured limit or below 1 are clamped
        /// by MaxConcurrentTransfers.
        /// </summary>
        public void SetMaxConcurrentTransfers(int? max)
        {
            maxConcurrentTransfers = max ?? 1;
        }

        /// <summary>
        /// Counts uploads and downloads together against the one limit.
        /// </summary>
        private bool CanAddDownload()
        {
            return GetActiveTransferCount<SyncQueueItem>() < MaxConcurrentTransfers;
        }

        /// <summary>
        /// Adds the rule that only one upload is active at a time. With a limit of 3 and one upload
        /// running, another upload waits even though two slots are free.
        /// </summary>
        private bool CanAddUpload()
        {
            return GetActiveTransferCount<SyncQueueItem>() < MaxConcurrentTransfers && GetActiveTransferCount<UploadSyncQueueItem>() == 0;
        }

        /// <summary>
        /// CanAddUpload requires everything CanAddDownload does, so this is true exactly when the
        /// total active count is below the limit.
        /// </summary>
        private bool CanAddTransfer()
        {
            return CanAddUpload() || CanAddDownload();
        }

        /// <summary>
        /// Finds a DownloadSyncQueueItem that is either active or queued with the specified item
        /// </summary>
        /// <param name="item">A FolderItem that is used to find the relating queued DownloadSyncQueueItem</param>
        /// <param name="downloadQueueItem">Out parameter of the DownloadSyncQueueItem if item is found</param>
        /// <returns>true if item is found, otherwise false</returns>
        public bool IsDownloading([CheckNull] Item item, out DownloadSyncQueueItem downloadQueueItem)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), "[NullGuardEx] item is null.");
            }

            // Active downloads are searched first, then queued ones, both matched by
            // RemoteFile.Id. Items without a RemoteFile are ignored in both searches.
            lock (queueLock)
            {
                var activeQueueItems = ActiveQueueItems.Snapshot();
                if (activeQueueItems != null)
                {
                    var matchingActiveDownloadItem=activeQueueItems.Select(x => x.Key).OfType<DownloadSyncQueueItem>().FirstOrDefault(x => x.RemoteFile != null && x.RemoteFile.Id == item.Id);
                    if (matchingActiveDownloadItem != null)
                    {
                        downloadQueueItem = matchingActiveDownloadItem;
                        return true;
                    }

                    foreach (var t in Queue)
                    {
                        var download = t as DownloadSyncQueueItem;
                        if (download?.RemoteFile != null)
                        {
                            if (download.RemoteFile.Id == item.Id)
                            {
                                downloadQueueItem = download;
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when no active or queued download refers to the item's Id.
            downloadQueueItem = null;
            return false;
        }

        /// <summary>
        /// Remove a specific download from the queue
        /// </summary>
        [Interceptor]
        public void RemoveDownloads(Predicate<DownloadSyncQueueItem> match)
        {
            // Only queued downloads are removed; a running one matching the predicate keeps going.
            // This method itself broadcasts nothing and deletes no stored record.
            lock (queueLock)
            {
                Queue.RemoveAll(i => i is DownloadSyncQueueItem && match((DownloadSyncQueueItem)i));
            }
        }

        /// <summary>
        /// Remove a specific upload from the queue
        /// </summary>
        [Interceptor]
        public void RemoveUploads(Predicate<UploadSyncQueueItem> match)
        {
            // Works like RemoveDownloads, but for uploads; persisted upload records are left in
            // place.
            lock (queueLock)
            {
                Queue.RemoveAll(i => i is UploadSyncQueueItem && match((UploadSyncQueueItem)i));
            }
        }

        /// <summary>
        /// Adds a download to the queue
        /// </summary>
        [Interceptor]
        public void AddDownload([NotNull] DownloadSyncQueueItem download, [NotNull] IMeldaRixDataClient client)
        {
            // Assigned before the checks below. If an equal item is already active, or queued with
            // the same Id, this object is dropped.
            download.Client = client;
            DownloadSyncQueueItem suspendedDownload = null;

            lock (queueLock)
            {
                // An equal item already running means there is nothing to queue.
                if (IsActiveTransfer(download))
                {
                    return;
                }

                SyncQueueItem existing = Queue.FirstOrDefault(x => x.Equals(download));//Existing is the in-memory item
                if (existing == null)
                {
                    lock (activeQueueItemLock)
                    {
                        var active = GetActiveTransfers<SyncQueueItem>().ToList();
                        // When a user-initiated download finds no free slot, the first active
                        // system download is chosen to be stopped after the lock is released. The
                        // new item is queued either way.
                        if (download.Type.IsUserInitiated() && !CanAddDownload())
                        {
                            //Suspend the system download that will take the most time to complete
                            if (active.OfType<DownloadSyncQueueItem>().Any(x => !x.Type.IsUserInitiated()))
                            {
                                suspendedDownload = active.OfType<DownloadSyncQueueItem>().FirstOrDefault(x => !x.Type.IsUserInitiated()); ;
                            }
                        }

                        // GetPriority gives user-initiated items 1 and all others 3.
                        Queue.Enqueue(download, GetPriority(download));
                        LogMessage(download.GetLogId() + " queued");
                    }
                }
                else if (existing.Id != download.Id)
                {
                    // An equal queued item with a different Id is swapped for the new one. With
                    // the same Id, the queued object is kept as it is.
                    Queue.Replace(existing, download);
                }
            }

            //Test if the recently added download can transfer yet
            TryTransfer();

            // Stopping happens outside queueLock and only if the chosen download is still active.
            // When its task ends, StartSyncQueueItem frees the slot and can start a new pass.
            if (suspendedDownload != null)
            {
                SyncCancellationToken cancellationInfo;
                if (ActiveQueueItems.TryGetValue(suspendedDownload, out cancellationInfo))
                {
                    RequeueActiveItem(suspendedDownload, cancellationInfo);
                }
            }
        }

        [Interceptor]
        public async Task AddUploadAsync([NotNull] UploadSyncQueueItem upload, [NotNull] IMeldaRixDataClient client)
        {
            upload.Client = client;
            UploadSyncQueueItem existing;
            lock (queueLock)
            {
                // An equal running upload means this request is neither persisted nor queued.
                if (IsActiveTransfer(upload))
                {
                    return;
                }

                existing = Queue.FirstOrDefault(x => x.Equals(upload)) as UploadSyncQueueItem;//Existing is the in-memory item
            }

            // An equal upload is already queued, so its in-memory object is kept and updated
            // instead of queuing the new one.
            if (existing != null)
            {
                LogMessage("Found existing queue item, will replace with new syncQueueItem");

                // The old record is deleted before the path changes, so the delete acts on the old
                // local file when CanDeleteLocalFile is set. The kept item then takes the new
                // path.
                if (((UploadSyncQueueItem)existing).TransferQueueItem.LocalFilePath != upload.TransferQueueItem.LocalFilePath)
                {
                    //We are removing the database item as we are going to make a new one with the same Unique ID so it gets added again.
                    await DeleteUploadAsync((UploadSyncQueueItem)existing).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    ((UploadSyncQueueItem)existing).TransferQueueItem.LocalFilePath = upload.TransferQueueItem.LocalFilePath;
                }

                // The new request's RequeueIfFailed decides whether the kept item's record is
                // written back.
                if (upload.RequeueIfFailed)
                {
                    await upload.Client.EntityQueryProvider.TransferQueueService.InsertOrUpdate(((UploadSyncQueueItem)existing).TransferQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                // From here on, upload refers to the queued object, so its Id is the one the loop
                // below skips.
                upload = (UploadSyncQueueItem)existing;
            }
            else if (upload.RequeueIfFailed)
            {
                // Only items flagged RequeueIfFailed are persisted; others exist only in memory.
                await upload.Client.EntityQueryProvider.TransferQueueService.InsertOrUpdate(upload.TransferQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            // Cancel other queued uploads of the same file to the same destination.
            List<UploadSyncQueueItem> uploads = new List<UploadSyncQueueItem>();
            // Only queued uploads are matched, so a running upload of the same file to the same
            // destination is not cancelled. Matches are collected under the lock and cancelled
            // after it, because CancelAsync awaits and takes queueLock itself.
            lock (queueLock)
            {
                foreach (var syncQueueItem in Queue.Snapshot().OfType<UploadSyncQueueItem>())
                {
                    if (syncQueueItem.Id != upload.Id && syncQueueItem.TransferQueueItem.FileName == upload.TransferQueueItem.FileName && syncQueueItem.TransferQueueItem.DestinationUri == upload.TransferQueueItem.DestinationUri)
                    {
                        uploads.Add(syncQueueItem);
                    }
                }
            }
            foreach (UploadSyncQueueItem uploadItem in uploads)
            {
                // With remove set to true, each match also loses its persisted record and upload
                // state, and its local file when CanDeleteLocalFile is set. Because the match was
                // queued, not active, a cancel message is broadcast for it.
                await CancelAsync(uploadItem, true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            UploadSyncQueueItem suspendedUpload = null;
            // Enqueued only when the upload is new; a kept existing item is already in the queue.
            if (existing == null)
            {
                lock (queueLock)
                {
                    lock (activeQueueItemLock)
                    {
                        var active = GetActiveTransfers<SyncQueueItem>().ToList();
                        // CanAddUpload also fails whenever any upload is running. So a
                        // user-initiated upload picks the first running system upload to stop,
                        // even if download slots are free.
                        if (upload.Type.IsUserInitiated() && !CanAddUpload())
                        {
                            //Suspend the system upload
                            if (active.OfType<UploadSyncQueueItem>().Any(x => !x.Type.IsUserInitiated()))
                            {
                                suspendedUpload = active.OfType<UploadSyncQueueItem>().FirstOrDefault(x => !x.Type.IsUserInitiated());
                            }
                        }

                        // Uses the same priority rule as downloads.
                        Queue.Enqueue(upload, GetPriority(upload));
                        LogMessage(upload.GetLogId() + " queued");
                    }
                }
            }

            //Test if the recently added upload can transfer yet
            TryTransfer();

            //Suspend the upload - we have to do it this way because starting the upload requires the lock
            if (suspendedUpload != null)
            {
                SyncCancellationToken cancellationInfo;
                if (ActiveQueueItems.TryGetValue(suspendedUpload, out cancellationInfo))
                {
                    //Try to stop the upload
                    RequeueActiveItem(suspendedUpload, cancellationInfo);
                }
            }
        }

        /// <summary>
        /// Only signals the token to stop. The item stays in ActiveQueueItems until its task ends
        /// or a caller removes it, and the queue is not touched here.
        /// </summary>
        [Interceptor]
        private void RequeueActiveItem(SyncQueueItem active, SyncCancellationToken cancellationInfo)
        {
            if (active != null)
            {
                //Try to stop the upload/download
                cancellationInfo.Stop();
                //When the task stops the adding of the Queue Item will trigger TryDownload
            }
        }

        /// <summary>
        /// Gets the next suitable queue item, removing it from the queue.
        /// </summary>
        [Interceptor]
        public SyncQueueItem GetNext()
        {
            SyncQueueItem item = null;

            lock (queueLock)
            {
                if (Queue.Count > 0)
                {
                    // Walks the queue in its enumeration order and takes the first item whose
                    // cooldown has passed. Uploads are also held back while another upload runs,
                    // so a download behind a blocked upload can go first. With a 30-second
                    // cooldown, an item last tried 20 seconds ago is passed over, and one tried 40
                    // seconds ago is taken.
                    foreach (SyncQueueItem syncQueueItem in Queue)
                    {
                        if (syncQueueItem.LastTry.AddSeconds(SyncConfig.RetryCooldownSeconds) < DateTimeOffset.Now)
                        {
                            if (!syncQueueItem.Type.IsUpload() || CanAddUpload())
                            {
                                item = syncQueueItem;
                                // The removal inside the foreach is followed at once by break, so
                                // the enumerator is never advanced after the change.
                                Queue.Remove(syncQueueItem);
                                break;
                            }
                        }
                    }
                }
            }
            // Null when the queue is empty or nothing is eligible yet, which ends the loop in
            // TryTransfer.
            return item;
        }

        [Interceptor]
        public async Task CancelAllDownloads(bool onlySyncDownloads = false)
        {
            // With onlySyncDownloads, only sync downloads match; otherwise every download does.
            // The same test selects both queued and active items.
            Func<SyncQueueItem, bool> onlySyncDownloadsPredicate = i => onlySyncDownloads ? i.Type.IsSyncDownload() : i.Type.IsDownload();

            lock (queueLock)
            {
                List<SyncQueueItem> toRemove = new List<SyncQueueItem>();
                // Each matching queued item is announced as cancelled. Removal happens in a second
                // loop, so the queue is not changed while it is being enumerated.
                foreach (var i in Queue.Where(onlySyncDownloadsPredicate))
                {
                    SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferCancelledMessage(i));
                    toRemove.Add(i);
                }

                foreach (var i in toRemove)
                {
                    Queue.Remove(i);
                }
            }

            foreach (var i in Queue)
            {
                LogMessage($"status:{i.Status}-{i.GetLogId()} queued");
            }

            // Active matches are cancelled without remove, so no records are deleted. Each is
            // dropped from ActiveQueueItems at once so its slot frees up, announced as cancelled,
            // and reset to Added, overriding the Cancelled status that CancelAsync set.
            foreach (var i in GetActiveTransfers<SyncQueueItem>().Where(onlySyncDownloadsPredicate))
            {
                LogMessage($"status:{i.Status}--{i.GetLogId()} flagged to stop.");
                await CancelAsync(i, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Because we are stopping the download we need to remove it from active so tryTransfer can occur later
                SyncCancellationToken syncCancellationToken;
                ActiveQueueItems.TryRemove(i, out syncCancellationToken);

                SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferCancelledMessage(i));
                i.Status = TransferStatus.Added;
            }
        }
        
        public async Task SuspendAllAsync()
        {
            lock (queueLock)
            {
                // A second call while already suspended returns at once, without waiting for
                // transfers to stop.
                if (isSuspended)
                {
                    return;
                }

                isSuspended = true;
            }

            // Each active item is stopped, not cancelled, and stays counted as active until its
            // task removes it.
            foreach (var item in GetActiveTransfers<SyncQueueItem>())
            {
                SyncCancellationToken cancellationInfo;
                if (ActiveQueueItems.TryGetValue(item, out cancellationInfo))
                {
                    RequeueActiveItem(item, cancellationInfo);
                }
            }

            //Note: we account for cancelling may take time/this process takes a nonzero amount of time
            int maxWaits = 30;  //3 seconds
            // The post-decrement allows at most 30 waits of 100 ms. The method returns after that
            // even if some transfers are still active.
            while (maxWaits-- > 0 && GetActiveTransferCount<SyncQueueItem>() > 0)
            {
                await Task.Delay(100).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        public void Resume()
        {
            lock (queueLock)
            {
                isSuspended = false;
            }

            // Starts a pass right away rather than waiting for the timer.
            TryTransfer();
        }

        /// <summary>
        /// Stops and removes / removes the item if its in the queue 
        /// </summary>
        [Interceptor]
        public async Task CancelAsync([NotNull]SyncQueueItem queueItem, bool remove)
        {
            // Status is set on the passed object first, so even an item found neither queued nor
            // active ends up Removed or Cancelled.
            queueItem.Status = remove ? TransferStatus.Removed : TransferStatus.Cancelled;

            SyncQueueItem existing, active;// active is the current transfer
            lock (queueLock)
            {
                // Matched by Id, unlike the add methods, which use Equals.
                existing = Queue.FirstOrDefault(x => x.Id == queueItem.Id);
                if (existing != null)
                {
                    Queue.Remove(existing);
                    //Note: The lock guarantees the cancel is not called while the queue is moving next item
                    //If the queue is moving to the next item at this moment or the queued item is active
                    //then cancel will call the TryDownload
                }
            }

            bool triedTransfer = false;
            // The running transfer is cancelled only when the item was not found in the queue. The
            // cancel messages below are sent only when no running transfer was cancelled here.
            active = GetActiveTransfers<SyncQueueItem>().FirstOrDefault(x => x.Id == queueItem.Id);
            if (existing == null && active != null)
            {
                triedTransfer = true;
                SyncCancellationToken cancellationToken;
                if (ActiveQueueItems.TryGetValue(active, out cancellationToken))
                {
                    cancellationToken.Cancel();
                }                
            }

            // With remove, persisted state goes too. Uploads are cleared through
            // DeleteUploadAsync, and downloads with no LocalFilePath through
            // ItemsService.DeleteAsync on the remote file's Id. A download that already has a
            // local path keeps its stored item and gets no message here.
            if (remove)
            {
                if (queueItem is UploadSyncQueueItem)
                {
                    UploadSyncQueueItem uploadSyncQueueItem = queueItem as UploadSyncQueueItem;
                    await DeleteUploadAsync((UploadSyncQueueItem)queueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (!triedTransfer)
                    {
                        SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferCancelledMessage(uploadSyncQueueItem));
                    }
                }

                if (queueItem is DownloadSyncQueueItem)
                {
                    var dqItem = queueItem as DownloadSyncQueueItem;

                    if (dqItem != null && string.IsNullOrWhiteSpace(dqItem.RemoteFile.LocalFilePath))
                    {
                        await dqItem.Client.EntityQueryProvider.ItemsService.DeleteAsync(dqItem.RemoteFile.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        if (!triedTransfer)
                        {
                            SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferCancelledMessage(dqItem));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Deletes the persisted record by Id, then the local file if CanDeleteLocalFile is set,
        /// then the upload state. A failure in any step is logged and skips the steps after it. The
        /// outer handler only receives exceptions thrown by the inner handler's logging call.
        /// </summary>
        [Interceptor]
        private async Task DeleteUploadAsync([NotNull] UploadSyncQueueItem uploadSyncQueueItem)
        {
            try
            {

                try
                {
                    await uploadSyncQueueItem.Client.EntityQueryProvider.TransferQueueService.Delete(uploadSyncQueueItem.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (uploadSyncQueueItem.CanDeleteLocalFile)
                    {
                        await AppService.LocalStorageService.DeleteFileAsync(uploadSyncQueueItem.TransferQueueItem.LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }

                    await uploadSyncQueueItem.DeleteUploadStateAsync(AppService).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }
                catch (Exception ex)
                {
                    AppService.LoggingService.Error(ex, "[Sync] Failed to delete pending upload local file or from local database");
                }
            }
            catch (Exception ex)
            {
                AppService.LoggingService.Error(ex, string.Empty);
            }
        }
        
        [Interceptor]
        private void TryTransfer()
        {
            // Pause and suspension are checked first, then capacity, so a full or halted queue
            // costs only these checks.
            if (Pause || isSuspended)
            {
                return;
            }

            if (!CanAddTransfer())
            {
                return;
            }

            LogMessage("Starting transfer process");

            SyncQueueItem syncQueueItem;
            while ((syncQueueItem = GetNext()) != null)
            {
                // Each started item gets its own token, registered before the task starts so that
                // the capacity check at the bottom of the loop counts it. The token is disposed
                // when the task completes, whatever its outcome.
                var cancellationInfo = new SyncCancellationToken(false);
                ActiveQueueItems.TryAdd(syncQueueItem, cancellationInfo);
                LogMessage(syncQueueItem.GetLogId() + " started");
                StartSyncQueueItem(syncQueueItem, cancellationInfo).ContinueWith(t => cancellationInfo.Dispose()).Forget();

                // The loop also ends when the item just taken is already back at the head of the
                // queue. That happens when its processing finished without yielding and requeued
                // it.
                if (isSuspended || !CanAddTransfer() || Queue.Peek() == syncQueueItem)
                {
                    break; //no need to try a reenqueued item, its already been marked as not able to add more transfers.
                }
            }
        }

        /// <summary>
        /// Attempts to perform the queued operation and then removes the item from the active transfers.
        /// </summary>
        private async Task StartSyncQueueItem([NotNull] SyncQueueItem syncQueueItem, SyncCancellationToken cancellationToken)
        {
            // LastTry is stamped at the start, so a requeued item waits RetryCooldownSeconds from
            // this moment before GetNext picks it again.
            syncQueueItem.LastTry = DateTimeOffset.Now;
            TransferStatus status = await ProcessQueueItemAsync(syncQueueItem, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            LogMessage(syncQueueItem.GetLogId() + $" finished with status {status}");

            SyncCancellationToken syncCancellationToken;
            // Removing the item before the capacity check frees its slot for the next pass.
            ActiveQueueItems.TryRemove(syncQueueItem, out syncCancellationToken);

            if (CanAddTransfer())
            {
                // A requeued item at the head of the queue starts no new pass here. It waits for
                // its cooldown and a later TryTransfer from the timer, an add or a connection
                // change.
                if (Queue.Peek() != syncQueueItem)
                {
                    TryTransfer();
                }
            }
        }

        /// <summary>
        /// Returns the priority of a SyncQueueItem, used to determine the TransferQueue priority 
        /// </summary>
        private int GetPriority(SyncQueueItem syncQueueItem)
        {
            // User-initiated items get 1 and all others 3. The add methods and the requeue paths
            // in this class use this value.
            if (!syncQueueItem.Type.IsUserInitiated()) return 3;
            return 1;
        }

        /// <summary>
        /// Returns the priority of a SyncQueueItem for requeueing and interruptions.
        /// This priority is either top or just behind a live queue item
        /// </summary>
        private int GetRequeuePriority(SyncQueueItem syncQueueItem)
        {
            if (!syncQueueItem.Type.IsUserInitiated()) return 2;
            return 1;
        }

        /// <summary>
        /// Counts the failure and returns whether the item went back into the queue. With
        /// MaxRetries 3, the first and second failures requeue it, and the third reaches 3 and
        /// deletes its record and state. An item without RequeueIfFailed is deleted on its first
        /// failure.
        /// </summary>
        private async Task<bool> ProcessUploadQueueItemFailureOrSkip([NotNull] UploadSyncQueueItem uploadItem)
        {
            uploadItem.TransferQueueItem.FailedAttempts++;
            //Requeue item if it did not fail
            //Attempt to recover
            //Otherwise remove it from the transferqueue
            if (uploadItem.TransferQueueItem.FailedAttempts >= SyncConfig.MaxRetries || !uploadItem.RequeueIfFailed)
            {
                //Upload is invalid remove it from the transfer queue and allow the UploadHelper to recover on its own
                LogMessage($"Removing upload from the queue due to {SyncConfig.MaxRetries} failures or cannot recover.");

                await DeleteUploadAsync(uploadItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return false;
            }

            // A fatal failure below the retry limit is written back with its new count but not
            // requeued, so it stays in the store and out of the in-memory queue.
            if (uploadItem.Status == TransferStatus.FatalFailure)
            {
                await uploadItem.Client.EntityQueryProvider.TransferQueueService.InsertOrUpdate(uploadItem.TransferQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return false;
            }

            // Ordinary failures are reset to Added, saved and queued again at their normal
            // priority. LastTry, set in StartSyncQueueItem, keeps GetNext from retrying them
            // before the cooldown.
            uploadItem.Status = TransferStatus.Added;
            await uploadItem.Client.EntityQueryProvider.TransferQueueService.InsertOrUpdate(uploadItem.TransferQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            LogMessage(uploadItem.GetLogId() + " requeued");
            Queue.Enqueue(uploadItem, GetPriority(uploadItem));
            return true;
        }

        /// <summary>
        /// Processes the queue item asynchronously and returns the status.
        /// </summary>
        [Interceptor]
        private async Task<TransferStatus> ProcessQueueItemAsync([NotNull] SyncQueueItem syncQueueItem, SyncCancellationToken cancellationToken)
        {
            TransferStatus transferStatus;
            bool requeued;
            requeued = false;
            // Starting at Failed means an exception before any status is assigned reports Failed.
            transferStatus = TransferStatus.Failed;

            try
            {
                if (syncQueueItem is DownloadSyncQueueItem)
                {
                    var downloadSyncQueueItem = (DownloadSyncQueueItem)syncQueueItem;
                    transferStatus = await Transfer.DownloadAsync(downloadSyncQueueItem, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    
                    // A sync download that fails fatally is removed through the sync service
                    // instead of being retried.
                    if (downloadSyncQueueItem.Type.IsSyncDownload() && transferStatus == TransferStatus.FatalFailure)
                    {
                        LogMessage(downloadSyncQueueItem.GetLogId() + " could not be synced. Removing...");
                        await syncService.RemoveAsync((ILocalItem)downloadSyncQueueItem.RemoteFile).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                }
                else if (syncQueueItem is UploadSyncQueueItem && AppService.ConnectionService.UserAllowsForConnectionCapability(ConnectionCapability.FileUploadRequests, syncQueueItem.User))
                {
                    // Uploads run only when the connection service allows FileUploadRequests for
                    // the item's user. Otherwise they fall through to the skipped branch below and
                    // are requeued.
                    var uploadSyncQueueItem = (UploadSyncQueueItem)syncQueueItem;

                    FailedDestination failedDest;
                    // A destination still in its failure cooldown gives the item the stored reason
                    // and message and a FatalFailure status, without any upload attempt.
                    if (HasFailedUploadDestination(uploadSyncQueueItem, out failedDest))
                    {
                        LogMessage($"Skipping upload because destination has already failed:  {uploadSyncQueueItem.TransferQueueItem.DestinationUri}");
                        uploadSyncQueueItem.ODataExceptionReason = failedDest.Reason;
                        uploadSyncQueueItem.ErrorMessage = failedDest.Message;
                        transferStatus = uploadSyncQueueItem.Status = TransferStatus.FatalFailure;//this error will maintain the "FatalFailure" status
                    }
                    else
                    {                            
                        transferStatus = await Transfer.UploadAsync(uploadSyncQueueItem, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                    
                    //remove completed uploads or depending on ProcessUploadQueueItemFailureOrSkip return value requeue the item (which for unknown exceptions can get up to its max tries)
                    if (transferStatus == TransferStatus.Complete || transferStatus == TransferStatus.Removed)
                    {
                        // Completed or removed uploads drop their persisted record and upload
                        // state, and their local file when CanDeleteLocalFile is set.
                        await DeleteUploadAsync(uploadSyncQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }
                    else if (transferStatus == TransferStatus.Failed || transferStatus == TransferStatus.FatalFailure)
                    {
                        // Failed and fatal uploads go through the retry rules; any other status is
                        // neither deleted nor requeued here.
                        requeued = await ProcessUploadQueueItemFailureOrSkip(uploadSyncQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }

                    //Add destination if needed
                    if (uploadSyncQueueItem.HasFailedDestinationReason() && uploadSyncQueueItem.TransferQueueItem.DestinationUri != null)
                    {
                        LogMessage($"Adding failed upload destination: {uploadSyncQueueItem.TransferQueueItem.DestinationUri}");
                        // AddOrUpdate replaces an older entry with one stamped now, restarting the
                        // cooldown for that destination.
                        FailedUploadDestinations.AddOrUpdate(
                            uploadSyncQueueItem.TransferQueueItem.DestinationUri, 
                            new FailedDestination(uploadSyncQueueItem),
                            (k,v)=> new FailedDestination(uploadSyncQueueItem));
                    }

                }
                else
                {
                    // Reached for anything that is neither a download nor an upload allowed on the
                    // connection.
                    LogMessage(syncQueueItem.GetLogId() + " user does not have permission for transfer. Skipping...");
                    transferStatus = TransferStatus.Skipped;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the status is whatever was assigned last
                // before the throw.
                AppService.LoggingService.Error(ex, string.Empty);
            }

            // Skipped items return to the queue as Added at their normal priority, and no status
            // message is sent for them below.
            if (transferStatus == TransferStatus.Skipped)
            {
                syncQueueItem.Status = TransferStatus.Added;
                Queue.Enqueue(syncQueueItem, GetPriority(syncQueueItem));
                requeued = true;
            }

            // Removed transfers are announced as cancelled. Items that were requeued get no
            // message, and all others get a status message.
            if (transferStatus  == TransferStatus.Removed)
            {
                SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferCancelledMessage(syncQueueItem));
            }
            else if (!requeued)
            {
                SyncService.BroadcastTransferMessage(AppService.MessageProxy, new TransferStatusMessage(syncQueueItem));
            }

            return transferStatus;
        }

        internal bool HasFailedUploadDestination(UploadSyncQueueItem uploadItem, out FailedDestination failedDest)
        {
            // True only while the entry is within RetryCooldownSeconds of its Date. With a
            // 30-second cooldown, a failure 10 seconds ago blocks the upload and one 40 seconds
            // ago does not, though the old entry stays in the dictionary.
            if (!FailedUploadDestinations.IsEmpty &&
                uploadItem.TransferQueueItem.DestinationUri != null &&
                FailedUploadDestinations.TryGetValue(uploadItem.TransferQueueItem.DestinationUri, out failedDest))
            {
                // When the cooldown has passed, the out value still holds the found entry, but the
                // caller here reads it only on true.
                return failedDest.Date.AddSeconds(SyncConfig.RetryCooldownSeconds) >= DateTimeOffset.Now;
            }

            failedDest = null;
            return false;
        }

        private void LogMessage(string msg)
        {
            // Every message is prefixed with [Sync] and logged at info level.
            AppService.LoggingService.Info($"[Sync] {msg}");
        }
    }
}
