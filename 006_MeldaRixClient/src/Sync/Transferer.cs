/*
 * Runs one download or upload for a sync queue item and records the outcome as a TransferStatus on
 * that item, which each public transfer method also returns. While a transfer runs, its transferer
 * and queue item sit in a shared list guarded by a lock, so the Pause setter can pause or resume
 * every running transfer and callers can take a snapshot of what is active. Downloads write into a
 * stream from GetStreamForDownload, either from the server or, when there is no connection, by
 * copying an existing local copy. Uploads read from GetStreamForUpload and save resume state as
 * JSON in the user's pending-upload folder, so a later attempt on an unchanged file can continue.
 * Analytics events bracket each transfer, and exceptions are sorted into Removed, Skipped, Failed
 * or FatalFailure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NullGuardEx;
using PCLStorage;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Api.Client.Transfers.Downloaders;
using MeldaRix.Api.Client.Transfers.Uploaders;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Messages;

namespace MeldaRix.Client.Sync
{
    /// <summary>
    ///     Default ITransferer implementaion
    /// </summary>
    public class Transferer : ITransferer
    {
        #region Fields

        /// <summary>
        ///     Lock for <see cref="TrySaveUploadStateAsync" />.
        /// </summary>
        private readonly object saveUploadStateLock = new object();

        /// <summary>
        ///     Lock for <see cref="activeTransferObjects" />.
        /// </summary>
        private readonly object transfererObjectLock = new object();

        /// <summary>
        ///     Active transfers. Anything in the queue that is actively transferring.
        /// </summary>
        private readonly List<Tuple<TransfererBase, SyncQueueItem>> activeTransferObjects;

        /// <summary>
        /// Threshold in bytes, which TrySaveUploadStateAsync applies to both the file size and the
        /// bytes already uploaded; below it no resume state is written. For example, a
        /// 5,000,000-byte file never gets a state file, and a 20,000,000-byte file gets one only
        /// once 8,388,608 bytes have gone up. Because it is public static and not readonly, a
        /// change affects every instance.
        /// </summary>
        public static long MinimumFileSizeToResume = 8388608;
        /// <summary>
        /// Compared with the low 16 bits of an IOException HResult in GetStreamForUpload; an
        /// HResult of 0x80070020 masked with 0xffff gives 0x20, so it counts as a sharing
        /// violation.
        /// </summary>
        private const int HRESULTSharingViolation = 0x20;
        /// <summary>
        /// Backing field for Pause; UploadAsync reads it directly while DownloadAsync goes through
        /// the property, and both see the same value.
        /// </summary>
        private bool pause;
        /// <summary>
        /// Set under saveUploadStateLock so that only one upload-state write runs at a time across
        /// all uploads of this instance; a progress event that arrives while it is set skips its
        /// save rather than queueing it.
        /// </summary>
        private bool isSavingUploadState;

        /// <summary>
        ///     Occurs when a transfer has finished.
        /// </summary>
        public event EventHandler<DownloadFinishedEventArgs> TransferFinished;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is paused.
        /// </summary>
        /// <value>
        ///     <c>true</c> if pause; otherwise, <c>false</c>.
        /// </value>
        public bool Pause
        {
            get
            {
                return this.pause;
            }
            // The field is written before RefreshPausedStatus runs, so every registered transfer
            // gets the new value; a transfer registered later picks it up from the Pause check
            // that DownloadAsync and UploadAsync make right after AddTransfer, which covers a
            // change made before registration as well as one made after.
            set
            {
                this.pause = value;
                this.RefreshPausedStatus();
            }
        }

        /// <summary>
        ///     Gets or sets the app service.
        /// </summary>
        /// <value>
        ///     The app service.
        /// </value>
        protected IAppService AppService { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Transferer" /> class.
        /// </summary>
        /// <param name="appService">The app service.</param>
        public Transferer(IAppService appService)
        {
            this.AppService = appService;
            this.activeTransferObjects = new List<Tuple<TransfererBase, SyncQueueItem>>();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Called when [transfer finished].
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="queueItem">The queue item.</param>
        [Interceptor]
        private void OnTransferFinished(LocalFile file, DownloadSyncQueueItem queueItem)
        {
            // Raised only from DownloadAsync, and only after a download ends with Complete status;
            // handlers receive the local file and its queue item.
            this.TransferFinished?.Invoke(this, new DownloadFinishedEventArgs(file, queueItem));
        }

        /// <summary>
        ///     Sends the analytics start event.
        /// </summary>
        /// <param name="downloadSyncQueueItem">The download sync queue item.</param>
        /// <returns></returns>
        private async Task SendAnalyticsStartEvent(DownloadSyncQueueItem downloadSyncQueueItem)
        {
            // Only download types report here; for anything else the method does nothing, and
            // UploadAsync sends its own upload events.
            if (downloadSyncQueueItem.Type.IsDownload())
            {
                if (downloadSyncQueueItem.RemoteFile.Zone == null)
                {
                    // When the remote file lacks its zone, one extra request fetches the item with
                    // Zone expanded. Storing the zone on RemoteFile lets SendAnalyticsStopEvent
                    // read it later without another call. A failure here throws into
                    // DownloadAsync's try block and fails the download.
                    Item remoteItem = await downloadSyncQueueItem.Client.Items.Get(downloadSyncQueueItem.RemoteFile.GetObjectUri(true)).Expand("Zone").ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    downloadSyncQueueItem.RemoteFile.Zone = remoteItem.Zone;
                }

                string fileExtension = MeldaRixAnalyticsService.GetLowercasePathExtension(downloadSyncQueueItem.RemoteFile.FileName);

                // Temp downloads are reported as external downloads with no user-initiated flag;
                // in both branches a missing file size is reported as 0.
                if (downloadSyncQueueItem.Type == TransferType.TempDownload)
                {
                    this.AppService.ReportingService.SendEvent(
                        EventAction.GetExternalDownloadFileStart(fileExtension, downloadSyncQueueItem.RemoteFile.FileSizeBytes.GetValueOrDefault()));
                }
                else
                {
                    this.AppService.ReportingService.SendEvent(
                        EventAction.GetDownloadFileStart(
                                                         downloadSyncQueueItem.Type.IsUserInitiated(),
                                                         fileExtension,
                                                         downloadSyncQueueItem.RemoteFile
                                                                              .FileSizeBytes
                                                                              .GetValueOrDefault()));
                }
            }
        }

        /// <summary>
        ///     This event is for graphing the downloads.
        /// </summary>
        /// <param name="downloadSyncQueueItem">The download sync queue item.</param>
        private void SendAnalyticsStopEvent(DownloadSyncQueueItem downloadSyncQueueItem, IStopwatch stopwatch)
        {
            if (!downloadSyncQueueItem.Type.IsDownload())
            {
                return;
            }

            // Speed is bytes per second: the size divided by the elapsed seconds, then truncated
            // to int for the event. For example, 5,000,000 bytes in 2,500 ms gives 5,000,000 / 2.5
            // = 2,000,000. A null size counts as 0.
            double speed = downloadSyncQueueItem.RemoteFile.FileSizeBytes.GetValueOrDefault() /
                           (stopwatch.ElapsedMilliseconds / 1000.0);

            if (downloadSyncQueueItem.Type == TransferType.TempDownload)
            {
                this.AppService.ReportingService.SendEvent(
                    EventAction.GetExternalDownloadFileFinish(
                                                              downloadSyncQueueItem.RemoteFile.Zone,
                                                              (int)speed));
            }
            else
            {
                this.AppService.ReportingService.SendEvent(
                    EventAction.GetDownloadFileFinish(
                                                      downloadSyncQueueItem.Type.IsUserInitiated(),
                                                      downloadSyncQueueItem.RemoteFile.Zone,
                                                      (int)speed));
            }
        }

        /// <summary>
        ///     Downloads the asynchronous.
        /// </summary>
        /// <param name="downloadSyncQueueItem">The download sync queue item.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        [SuppressMessage("CA2000", "CA2000:Dispose objects before losing scope",
            MessageId = "MeldaRix.Client.Configuration.LocalStorage.LocalFile")]
        [Interceptor]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "System.IO.FileNotFoundException.#ctor(System.String)")]
        public async Task<TransferStatus> DownloadAsync([CheckNull] DownloadSyncQueueItem downloadSyncQueueItem,
            SyncCancellationToken cancellationToken)
        {
            // Declared outside the try so the outer finally can unregister the downloader; if an
            // exception comes before it is created, null is passed instead.
            TransfererBase downloader = null;
            Stream fileStream = null;
            // Only LocalFile remote files are supported. Anything else fails at once, before the
            // status is set to Active or a transfer is registered, so nothing needs cleanup.
            var localFile = downloadSyncQueueItem.RemoteFile as LocalFile;
            // Set only by the cancel/stop catch clause; after the finally, it triggers deletion of
            // the partial file.
            bool isPause = false;

            if (localFile == null)
            {
                downloadSyncQueueItem.Status = TransferStatus.Failed;
                return downloadSyncQueueItem.Status;
            }

            // Captured once, so progress broadcasting is wired only if a proxy exists at this
            // point.
            IMessageProxy messageProxy = this.AppService.MessageProxy;

            try
            {
                // Status is set before the disk check, so a MeldaRixDiskFullException still
                // passes through the catch clauses below.
                downloadSyncQueueItem.Status = TransferStatus.Active;

                // check to make sure that there is enough space left on the device to complete the download
                if (downloadSyncQueueItem.Type.IsSyncDownload())
                {
                    // Only sync downloads check free space. With a null size, the lifted
                    // comparison against a long is false, so the check passes. For example, 2,000
                    // bytes against 1,500 available throws MeldaRixDiskFullException, which the
                    // catch clauses below sort like any other exception.
                    long? fileSizeBytes = downloadSyncQueueItem.RemoteFile.FileSizeBytes;
                    long availableStorageOnDrive = this.AppService.LocalStorageService.GetAvailableStorage();
                    if (fileSizeBytes > availableStorageOnDrive)
                    {
                        throw new MeldaRixDiskFullException();
                    }
                }

                AsyncFileDownloader downloaderSdk = downloadSyncQueueItem.Client.GetAsyncFileDownloader(downloadSyncQueueItem.RemoteFile);
                downloader = downloaderSdk;

                // Registered before the pause check, so a Pause change made from now on reaches
                // this downloader through RefreshPausedStatus.
                this.AddTransfer(downloader, downloadSyncQueueItem);

                // Applies the current pause state to the new downloader, which covers a Pause set
                // before AddTransfer ran.
                if (this.Pause)
                {
                    downloader.Pause();
                    downloadSyncQueueItem.IsPaused = true;
                }
                else
                {
                    downloader.Resume();
                    downloadSyncQueueItem.IsPaused = false;
                }

                if (downloadSyncQueueItem.Type.IsSyncDownload())
                {
                    // Clearing the path for sync downloads also means DownloadOfflineAsync falls
                    // back to TemporaryLocalFilePath for these items.
                    localFile.LocalFilePath = null;
                }

                // Passing false keeps the normal storage location rather than the temporary
                // sandbox; stream errors are logged there and rethrown into the catch clauses
                // here.
                fileStream = await this.GetStreamForDownload(downloadSyncQueueItem, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // The inner finally disposes the destination stream on every path, and it runs
                // before OnTransferFinished fires, so handlers see a closed file.
                try
                {
                    await this.SendAnalyticsStartEvent(downloadSyncQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    if (messageProxy != null)
                    {
                        // Each progress tick marks the item Active and rebroadcasts it. The final
                        // tick, with Complete set, is not broadcast, so completion is carried by
                        // the status set after DownloadToAsync returns.
                        downloaderSdk.OnTransferProgress += (sender, args) =>
                        {
                            downloadSyncQueueItem.Status = TransferStatus.Active;
                            var message = new TransferStatusMessage(
                                 downloadSyncQueueItem,
                                 downloadSyncQueueItem.Status,
                                 args.Progress);
                            
                            if (!args.Progress.Complete)
                            {
                                SyncService.BroadcastTransferMessage(messageProxy, message);
                            }
                        };
                    }

                    // ProgressHandler is held through a weak reference; if its target has been
                    // collected, TryGetTarget yields null and no extra handler is attached.
                    EventHandler<TransferEventArgs> progressHandler = null;
                    downloadSyncQueueItem.ProgressHandler?.TryGetTarget(out progressHandler);
                    if (progressHandler != null)
                    {
                        downloaderSdk.OnTransferProgress += progressHandler;
                    }

                    IStopwatch stopWatch = Stopwatch.StartNew();
                    // Without a connection, the file is copied from an existing local copy instead
                    // of from the server.
                    if (this.AppService.ConnectionService.IsConnected())
                    {
                        await downloaderSdk.DownloadToAsync(fileStream, cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        // Reached only if DownloadToAsync returns normally; cancellation surfaces
                        // as an exception and is handled by the catch clauses.
                        downloadSyncQueueItem.Status = TransferStatus.Complete;

                        if (downloadSyncQueueItem.Type.IsSyncDownload())
                        {
                            // Sync downloads are stamped Synced with the current time and saved
                            // through ItemService; other download types leave stored item data
                            // untouched.
                            localFile.LastSyncDate = DateTimeOffset.Now;
                            localFile.SyncState = SyncState.Synced;
                            await this.AppService.ItemService.InsertOrUpdate(localFile.Id, localFile).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        }
                    }
                    else
                    {
                        // Offline copying returns Skipped when no local copy path exists and
                        // Complete after a full copy.
                        downloadSyncQueueItem.Status = await this.DownloadOfflineAsync(downloadSyncQueueItem, localFile, fileStream).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    }

                    stopWatch.Stop();

                    // The stop event is sent for both the online and the offline path.
                    this.SendAnalyticsStopEvent(downloadSyncQueueItem, stopWatch);
                    stopWatch = null;
                }
                finally
                {
                    fileStream?.Dispose();
                    fileStream = null;
                }

                // Only Complete raises TransferFinished; a Skipped result from the offline path
                // does not.
                if (downloadSyncQueueItem.Status == TransferStatus.Complete)
                {
                    this.OnTransferFinished(localFile, downloadSyncQueueItem);
                }

                downloaderSdk = null;
            }
            catch (TaskCanceledException ex) when (cancellationToken.IsCancelOrStopRequested)
            {
                // The filter catches only cancellation that the sync token asked for; any other
                // TaskCanceledException falls through to the later clauses. In both the cancel and
                // stop cases, the partial file is deleted afterwards.
                isPause = true;

                // Cancellation marks the item Removed. A stop marks it Skipped and resets LastTry
                // to MinValue, so it counts as never tried.
                if (cancellationToken.IsCancellationRequested)
                {
                    this.AppService.LoggingService.Info(ex, "[Sync] Download cancelled.");
                    downloadSyncQueueItem.Status = TransferStatus.Removed;
                }
                else
                {
                    this.AppService.LoggingService.Info(ex, "[Sync] Download stopped.");
                    downloadSyncQueueItem.Status = TransferStatus.Skipped;
                    downloadSyncQueueItem.LastTry = DateTimeOffset.MinValue;
                }
            }
            catch (Exception ex) when(downloadSyncQueueItem.FailedAttempts < this.AppService.SyncConfig.MaxRetries &&
                                      downloadSyncQueueItem.Type.IsDownload() &&
                                      !ex.IsFatalTransferException())
            {
                // This clause takes non-fatal download failures while attempts remain under
                // SyncConfig.MaxRetries, and the filter runs before the increment. With MaxRetries
                // 3, the failures at 0, 1 and 2 prior attempts become Skipped, and the fourth
                // failure falls to the next clause.
                downloadSyncQueueItem.FailedAttempts++;
                this.AppService.LoggingService.Error(ex, "[Sync] Download skipped (no connection) - Attempt " + downloadSyncQueueItem.FailedAttempts);
                downloadSyncQueueItem.Status = TransferStatus.Skipped;
            }
            catch (Exception ex)
            {
                this.AppService.LoggingService.Error(ex, "[Sync] Download failed.");
                var odataEx = ex as ODataException;
                // OData errors keep the server message; every other exception gets a generic
                // resource text.
                downloadSyncQueueItem.ErrorMessage = odataEx?.Message ?? CoreAppResources.Current.FailedToExecuteAction;

                // Code 400 becomes FatalFailure; any other code, or a non-OData exception, gives
                // Failed.
                if (odataEx != null && (int)odataEx.Code == 400)
                {
                    downloadSyncQueueItem.Status = TransferStatus.FatalFailure;
                }
                else
                {
                    downloadSyncQueueItem.Status = TransferStatus.Failed;
                }
            }
            finally
            {
                // Unregisters on every outcome, so RefreshPausedStatus no longer touches this
                // downloader.
                this.RemoveTransferer(downloader);
            }

            if (isPause)
            {
                // Runs after the finally, so the transferer is already unregistered when the
                // partial file is deleted. This happens only on cancel or stop; downloads that
                // failed or were skipped for retry keep their partial file.
                await this.AppService.LocalStorageService.DeletePartFileAsync(localFile, downloadSyncQueueItem.User as User).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }

            return downloadSyncQueueItem.Status;
        }

        /// <summary>
        ///     Downloads the offline async.
        /// </summary>
        /// <param name="downloadSyncQueueItem">The download sync queue item.</param>
        /// <param name="file">The file.</param>
        /// <param name="fileStream">The file stream.</param>
        /// <returns></returns>
        private async Task<TransferStatus> DownloadOfflineAsync(
            [CheckNull] DownloadSyncQueueItem downloadSyncQueueItem,
            LocalFile file,
            Stream fileStream)
        {
            // LocalFilePath is preferred; for sync downloads DownloadAsync has already cleared it,
            // so TemporaryLocalFilePath is used.
            string remoteCopyLocation = file.LocalFilePath ?? file.TemporaryLocalFilePath;

            // With nothing to copy from, the item is Skipped rather than failed.
            if (string.IsNullOrEmpty(remoteCopyLocation))
            {
                return TransferStatus.Skipped;
            }

            IMessageProxy messageProxy = this.AppService.MessageProxy;

            User user = this.AppService.CurrentUser;
            // The source is opened for the current app user, while the destination stream was
            // opened for the queue item's user.
            using (Stream originalFileStream = await this.AppService.LocalStorageService.OpenFileStreamForReadAsync(remoteCopyLocation, user).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
            {
                // Copies in 16,384-byte chunks until ReadAsync returns 0; each chunk is written
                // before the next read.
                var buffer = new byte[4096 * 4];
                int read;
                while ((read = await originalFileStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(AppConfig.ContinueOnCapturedContext)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, read).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    // With a proxy present, a status message goes out after every chunk is
                    // written.
                    if (messageProxy != null)
                    {
                        downloadSyncQueueItem.Status = TransferStatus.Active;
                        var progress = new TransferProgress
                        {
                            TotalBytes = file.FileSizeBytes.GetValueOrDefault(),
                            BytesTransferred = read
                        };
                        var message = new TransferStatusMessage(
                             downloadSyncQueueItem,
                             downloadSyncQueueItem.Status,
                             progress);
                        SyncService.BroadcastTransferMessage(messageProxy, message);
                    }
                }
            }

            // Complete is returned only after the whole source has been copied; read or write
            // errors propagate to DownloadAsync's catch clauses.
            return TransferStatus.Complete;
        }

        /// <summary>
        ///     Uploads the asynchronous.
        /// </summary>
        /// <param name="uploadSyncQueueItem">The upload sync queue item.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        [Interceptor]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types")]
        public async Task<TransferStatus> UploadAsync([CheckNull] UploadSyncQueueItem uploadSyncQueueItem,
            SyncCancellationToken cancellationToken)
        {
            // Active is set before anything else, so it is already in place if GetStreamForUpload
            // fails.
            uploadSyncQueueItem.Status = TransferStatus.Active;
            IMessageProxy messageProxy = this.AppService.MessageProxy;

            TransfererBase transferer = null;
            UploadSpecificationRequest specRequest = null;
            Stream fileStream = null;

            try
            {
                // GetStreamForUpload reports its own failures and returns null instead of
                // throwing.
                fileStream = await this.GetStreamForUpload(uploadSyncQueueItem).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                // A missing or unreadable source is final: FatalFailure with RequeueIfFailed
                // false. The finally below still runs on this early return.
                if (fileStream == null)
                {
                    this.AppService.LoggingService.Info("[Sync] Upload: stream was null");
                    uploadSyncQueueItem.Status = TransferStatus.FatalFailure;
                    uploadSyncQueueItem.RequeueIfFailed = false;
                    return uploadSyncQueueItem.Status;
                }

                // DestinationUri must parse as an absolute URI; a value Uri cannot parse throws
                // here and ends in the general catch as Failed.
                specRequest = new UploadSpecificationRequest
                {
                    FileName = uploadSyncQueueItem.TransferQueueItem.FileName,
                    FileSize = uploadSyncQueueItem.TransferQueueItem.FileSize,
                    Parent = new Uri(uploadSyncQueueItem.TransferQueueItem.DestinationUri),
                    Tool = uploadSyncQueueItem.Client.Configuration.ToolName,
                    Details = uploadSyncQueueItem.TransferQueueItem.Details,
                    ForceUnique = uploadSyncQueueItem.TransferQueueItem.ForceUnique
                };

                // Capabilities are looked up by the parent URI only.
                var odataObject = new ODataObject { url = specRequest.Parent };
                Dictionary<CapabilityName, Capability> capabilities = CapabilityService.GetCapabilities(odataObject);
                List<Capability> list = capabilities.Select(x => x.Value).ToList();
                // With at least one capability, the list is put on the request, and Details is
                // dropped unless one of the capabilities is Plugins. With none, Details is kept
                // and ProviderCapabilities is left unset.
                if (list.Any())
                {
                    specRequest.ProviderCapabilities = list;
                    // if the lone provider capability is anything other than plugins we can clear the Details field.
                    if (list.All(i => i.Name != CapabilityName.Plugins))
                    {
                        specRequest.Details = null;
                    }
                }

                // Overwrite is only ever set to true here, never cleared.
                if (uploadSyncQueueItem.TransferQueueItem.ForceOverwrite)
                {
                    specRequest.Overwrite = true;
                }

                string fileExtension =
                    MeldaRixAnalyticsService.GetLowercasePathExtension(specRequest.FileName);
                // The upload event is sent before any bytes move, so it also fires for uploads
                // that later fail.
                this.AppService.ReportingService.SendEvent(
                    EventAction.GetUploadFile(
                                              fileExtension,
                                              uploadSyncQueueItem.TransferQueueItem.FileSize));

                // This file info's LastModified is what a saved state is compared against on load
                // and stored with on save.
                IFileInfo fileInfo = await this.AppService.FileInfo.GetFileInfoAsync(uploadSyncQueueItem.TransferQueueItem.LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // Null means there is no usable saved state, and the upload starts from the
                // beginning.
                ActiveUploadState uploadState = await this.TryLoadUploadStateAsync(uploadSyncQueueItem, fileInfo).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                var uploaderConfig = new FileUploaderConfig
                {
                    NumberOfThreads = this.AppService.SyncConfig.NumberOfThreads
                };

                // A resumed upload uses the saved specification; a state without one is treated as
                // no state.
                if (uploadState?.UploadSpecification == null)
                {
                    transferer = uploadSyncQueueItem.Client.GetAsyncFileUploader(specRequest, fileStream, uploaderConfig);
                }
                else
                {
                    transferer = uploadSyncQueueItem.Client.GetAsyncFileUploader(uploadState, specRequest, fileStream, uploaderConfig);
                }

                var fileUploader = transferer as AsyncUploaderBase;
                // Registered before the pause check, as in DownloadAsync, so a Pause change
                // reaches this uploader.
                this.AddTransfer(transferer, uploadSyncQueueItem);

                if (this.pause)
                {
                    transferer.Pause();
                    uploadSyncQueueItem.IsPaused = true;
                }
                else
                {
                    transferer.Resume();
                    uploadSyncQueueItem.IsPaused = false;
                }

                // The progress handler saves resume state for AsyncScalingFileUploader instances
                // and forwards progress to the message proxy when one exists.
                fileUploader.OnTransferProgress += (sender, args) =>
                {
                    var message = new TransferStatusMessage(uploadSyncQueueItem, TransferStatus.Active, args.Progress);

                    // If it's the new uploader save our upload state.
                    if (fileUploader is AsyncScalingFileUploader)
                    {
                        // Fire-and-forget. TrySaveUploadStateAsync drops the call under the size
                        // threshold or while another save is running, so most ticks write nothing.
                        // Each save records the specification and the last contiguously uploaded
                        // byte.
                        this.TrySaveUploadStateAsync(uploadSyncQueueItem, fileInfo, new ActiveUploadState(fileUploader.UploadSpecification, fileUploader.LastConsecutiveByteUploaded)).Forget();
                    }

                    messageProxy?.Send(message);
                };

                var stopwatch = Stopwatch.StartNew();
                // Cancellation and errors surface here as exceptions and are handled by the catch
                // clauses.
                UploadResponse response = await fileUploader.UploadAsync(cancellationToken: cancellationToken).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                stopwatch.Stop();

                UploadedFile uploadedFile = response.FirstOrDefault();
                uploadSyncQueueItem.UploadedFile = uploadedFile;
                // An empty response counts as FatalFailure; otherwise the first uploaded file is
                // taken as the result.
                uploadSyncQueueItem.Status = uploadedFile != null ? TransferStatus.Complete : TransferStatus.FatalFailure;

                // A mismatch between the local and server hashes is only reported; the status
                // stays Complete.
                if (!string.IsNullOrEmpty(uploadedFile?.LocalHash) && uploadedFile.LocalHash != uploadedFile.Hash)
                {
                    this.AppService.ReportingService.HandledException(new HashMismatchException(specRequest.Method.GetValueOrDefault(), specRequest.Parent.Host, uploadedFile.LocalHash, uploadedFile.Hash));
                }

                // Speed is bytes per second, truncated to int; for example, 10,000,000 bytes in
                // 4,000 ms gives 2,500,000.
                double speed = specRequest.FileSize / (stopwatch.ElapsedMilliseconds / 1000.0);
                this.AppService.ReportingService.SendEvent(
                    EventAction.GetUploadFileFinish(
                                                    uploadSyncQueueItem.TransferQueueItem.AnalyticsStorageZone,
                                                    (int)speed));

                if (uploadSyncQueueItem.Status == TransferStatus.Complete)
                {
                    return uploadSyncQueueItem.Status;
                }

                stopwatch = null;
                specRequest = null;
                return uploadSyncQueueItem.Status;
            }
            catch (FileNotFoundException ex)
            {
                // A vanished file is final whatever the token state, because this clause comes
                // before the cancellation one.
                this.AppService.LoggingService.Error(ex, "[Sync] Upload FatalFailure - FileNotFound.");
                uploadSyncQueueItem.Status = TransferStatus.FatalFailure;
            }
            catch (Exception)
                when (cancellationToken.IsCancelOrStopRequested)
            {
                // Once the token asks for cancel or stop, any exception counts as cancellation.
                // Cancel gives Removed; stop gives Skipped and resets LastTry to MinValue, so the
                // item counts as never tried.
                if (cancellationToken.IsCancellationRequested)
                {
                    this.AppService.LoggingService.Info("[Sync] Upload cancelled");
                    uploadSyncQueueItem.Status = TransferStatus.Removed;
                }
                else
                {
                    this.AppService.LoggingService.Info("[Sync] Upload stopped");
                    uploadSyncQueueItem.Status = TransferStatus.Skipped;
                    uploadSyncQueueItem.LastTry = DateTimeOffset.MinValue;
                }
            }
            catch (Exception ex)
            {
                // Retries and connection errors are only logged; a first failure that is not a
                // connection error is reported with the destination provider attached.
                if (uploadSyncQueueItem.TransferQueueItem.FailedAttempts > 0 || ex.IsConnectionError())
                {
                    this.AppService.LoggingService.Error(ex, $"Upload Failed - retry #{uploadSyncQueueItem.TransferQueueItem.FailedAttempts}");
                }
                else
                {
                    this.AppService.ReportingService.HandledException(ex, false, new[] { new KeyValuePair<string, string>("Provider", MeldaRixClient.GetProvider(new Uri(uploadSyncQueueItem.TransferQueueItem.DestinationUri))) });
                }

                // Failed is the default, and the checks below can raise it to FatalFailure.
                uploadSyncQueueItem.Status = TransferStatus.Failed;

                // The OData error may be the exception itself or its direct inner exception;
                // deeper nesting is not examined.
                var odataException = ex as ODataException ?? ex.InnerException as ODataException;
                if (odataException != null)
                {
                    uploadSyncQueueItem.ODataExceptionReason = odataException.ExceptionReason.Enum;
                    // Codes above 401 are fatal, such as 403 or 500, while 400 and 401 stay
                    // Failed.
                    if ((int)odataException.Code > 401)
                    {
                        uploadSyncQueueItem.Status = TransferStatus.FatalFailure;
                    }

                    uploadSyncQueueItem.ErrorMessage = odataException.Message;
                }

                // An authentication failure is always fatal, and its message replaces any OData
                // message set above.
                if (ex is WebAuthenticationException)
                {
                    uploadSyncQueueItem.Status = TransferStatus.FatalFailure;
                    uploadSyncQueueItem.ErrorMessage = CoreAppResources.Current.UploadError_Unauthenticated;
                }
            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                fileStream?.Dispose();
                this.RemoveTransferer(transferer);
            }

            return uploadSyncQueueItem.Status;
        }

        /// <summary>
        ///     Tries to load the upload state.
        /// </summary>
        /// <param name="uploadSyncQueueItem">The upload sync queue item.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <returns></returns>
        private async Task<ActiveUploadState> TryLoadUploadStateAsync(UploadSyncQueueItem uploadSyncQueueItem,
            IFileInfo fileInfo)
        {
            try
            {
                this.AppService.LoggingService.Info($"[Sync] Loading upload state...");
                // The state file lives in the current app user's pending-upload folder, under the
                // queue item's UploadStateFileName.
                IFolder tempFolder = await this.AppService.LocalStorageService.GetPendingUploadFolderForUserAsync(this.AppService.CurrentUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (tempFolder == null)
                {
                    this.AppService.LoggingService.Info($"[Sync] {"    "}Could not load upload state - {"tempFolder"} is null");
                    return null;
                }

                this.AppService.LoggingService.Info($"[Sync] {"    "}Opening file to load upload state...");
                ExistenceCheckResult existenceCheckResult = await tempFolder.CheckExistsAsync(uploadSyncQueueItem.UploadStateFileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (existenceCheckResult != ExistenceCheckResult.FileExists)
                {
                    this.AppService.LoggingService.Info($"[Sync] {"    "}Upload state file does not exist");
                    return null;
                }

                IFile file = await tempFolder.GetFileAsync(uploadSyncQueueItem.UploadStateFileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                string serializedObject = await file.ReadAllTextAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                // The file holds a PartialUploadInfo serialized as JSON, the same shape
                // TrySaveUploadStateAsync writes.
                var uploadInfo = JsonConvert.DeserializeObject<PartialUploadInfo>(serializedObject);
                this.AppService.LoggingService.Info($"[Sync] {"    "}Upload state loaded ({uploadInfo.UploadState.BytesUploaded})b");

                // A change in the last-modified time since the save invalidates the state, so an
                // edited file is uploaded from scratch.
                if (uploadInfo.LastModified != fileInfo.LastModified)
                {
                    this.AppService.LoggingService.Info($"[Sync] {"    "}The file has been modified ({uploadInfo.LastModified} -> {fileInfo.LastModified})");
                    return null;
                }

                return uploadInfo.UploadState;
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed file, is reported and treated as no saved
                // state instead of failing the upload.
                this.AppService.ReportingService.HandledException(ex);
                return null;
            }
        }

        /// <summary>
        ///     Tries to save the upload state.
        /// </summary>
        /// <param name="uploadSyncQueueItem">The upload sync queue item.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="uploadState">State of the upload.</param>
        /// <returns></returns>
        private async Task TrySaveUploadStateAsync(UploadSyncQueueItem uploadSyncQueueItem, IFileInfo fileInfo,
            ActiveUploadState uploadState)
        {
            // Skips a null state and uploads below MinimumFileSizeToResume in either total size or
            // progress; for example, a 20,000,000-byte file at 4,000,000 bytes uploaded is not
            // saved yet.
            if (uploadState == null || uploadSyncQueueItem.TransferQueueItem.FileSize < MinimumFileSizeToResume || uploadState.BytesUploaded < MinimumFileSizeToResume)
            {
                return;
            }

            // The check-and-set under the lock lets only one caller through. The flag is per
            // instance, so a save for one upload also blocks saves for other uploads until it
            // ends.
            lock (this.saveUploadStateLock)
            {
                if (this.isSavingUploadState)
                {
                    return;
                }

                this.isSavingUploadState = true;
            }

            this.AppService.LoggingService.Info("[Sync] Saving upload state...");
            // Every exit after the flag is set must clear it, including this early one; otherwise
            // no later save could run.
            if (uploadState.UploadSpecification == null)
            {
                this.AppService.LoggingService.Info($"[Sync] {"    "}No upload specification");
                this.isSavingUploadState = false;
                return;
            }

            try
            {
                IFolder tempFolder = await this.AppService.LocalStorageService.GetPendingUploadFolderForUserAsync(this.AppService.CurrentUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (tempFolder == null)
                {
                    this.AppService.LoggingService.Info($"[Sync] {"    "}Could not save upload state - {"tempFolder"} is null");
                    this.isSavingUploadState = false;
                    return;
                }

                // Write the file
                this.AppService.LoggingService.Info($"[Sync] {"    "}Opening file to save upload state...");
                // ReplaceExisting overwrites the previous state, so the file always holds the
                // latest saved progress.
                IFile file = await tempFolder.CreateFileAsync(uploadSyncQueueItem.UploadStateFileName, CreationCollisionOption.ReplaceExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                this.AppService.LoggingService.Info($"[Sync] {"    "}Writing upload state ({uploadState.BytesUploaded}b) to file: {file.Name}");
                // The file's LastModified is saved with the state so TryLoadUploadStateAsync can
                // reject the state after the file is edited.
                await file.WriteAllTextAsync(JsonConvert.SerializeObject(new PartialUploadInfo(uploadState, fileInfo.LastModified))).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            catch (IOException ex)
            {
                // IO errors are only logged, while other errors go to the reporting service;
                // neither stops the upload.
                this.AppService.LoggingService.Error(ex, ex.Message);
            }
            catch (Exception ex)
            {
                this.AppService.ReportingService.HandledException(ex);
            }

            // Reached after both a successful write and a handled error.
            this.isSavingUploadState = false;
        }

        /// <summary>
        ///     Gets the stream for upload.
        /// </summary>
        /// <param name="uploadSyncQueueItem">The upload sync queue item.</param>
        /// <returns></returns>
        [Interceptor]
        protected virtual async Task<Stream> GetStreamForUpload([CheckNull] UploadSyncQueueItem uploadSyncQueueItem)
        {
            try
            {
                // Looks up the file by the queue item's local path; null means the file is gone
                // from disk.
                IFile file = await this.AppService.LocalStorageService.GetFileAsync(uploadSyncQueueItem.TransferQueueItem.LocalFilePath).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                if (file == null)
                {
                    // Sends a FileNotFound failure message and returns null, so UploadAsync marks
                    // the item FatalFailure.
                    var fileNotFoundEx =
                        new FileNotFoundException(
                            "Item moved/deleted from disk.");
                    this.AppService.MessageProxy.Send(
                        new UploadFailureMessage(
                            uploadSyncQueueItem, fileNotFoundEx,
                            FailureReason.FileNotFound));
                    return null;
                }

                return await file.OpenStreamForReadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            catch (IOException ex)
            {
                if (this.AppService.MessageProxy != null)
                {
                    var reason = FailureReason.Unknown;
                    // The low 16 bits of HResult hold the error code; for example, 0x80070020 &
                    // 0xffff = 0x20 matches HRESULTSharingViolation.
                    int lowBit = ex.HResult & 0xffff;
                    if (lowBit == HRESULTSharingViolation)
                    {
                        reason = FailureReason.SharingViolation;
                    }

                    this.AppService.MessageProxy.Send(
                        new UploadFailureMessage(
                            uploadSyncQueueItem, ex, reason));

                    // A sharing violation is only sent as a message; other IO errors are both sent
                    // and reported.
                    if (reason != FailureReason.SharingViolation)
                    {
                        this.AppService.ReportingService.HandledException(ex);
                    }
                }
                else
                {
                    // Without a proxy, every IO error is reported.
                    this.AppService.ReportingService.HandledException(ex);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped as a FileNotFoundException before it is reported;
                // the method still returns null.
                var handledEx = new FileNotFoundException("Failed to retrieve file for upload.", ex);
                this.AppService.ReportingService.HandledException(handledEx);
            }

            return null;
        }

        /// <summary>
        ///     Gets the stream for download.
        /// </summary>
        /// <param name="syncQueueItem">The synchronize queue item.</param>
        /// <param name="useTemporarySandbox">if set to <c>true</c> [use temporary sandbox].</param>
        /// <returns></returns>
        [Interceptor]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Uri.#ctor(System.String)")]
        public virtual async Task<Stream> GetStreamForDownload(DownloadSyncQueueItem syncQueueItem,
            bool useTemporarySandbox)
        {
            try
            {
                // check to see if this is a temp file
                if (syncQueueItem is TempDownloadQueueItem)
                {
                    // Temp downloads write straight to their own LocalPath, replacing any existing
                    // file there, and skip the resume checks below.
                    string localPath = ((TempDownloadQueueItem)syncQueueItem).LocalPath;
                    IFolder folder = await FileSystem.Current.GetFolderFromPathAsync(Path.GetDirectoryName(localPath)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    IFile file = await this.AppService.LocalStorageService.CreateProtectedFileAsync(folder, Path.GetFileName(localPath), CreationCollisionOption.ReplaceExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    return await file.OpenStreamForWriteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                // localFile is null for items that are not LocalFile; DownloadAsync rejects those
                // before calling here.
                var localFile = syncQueueItem.RemoteFile as LocalFile;
                User user = syncQueueItem.User as User;

                Stream stream = await this.AppService.LocalStorageService.OpenOrCreateFileStreamForWriteAsync(localFile, user, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // The stream is kept when it can't seek, starts at position 0, or already holds at
                // least the remote size (or the size is null). For example, position 500 with a
                // remote size of 1,000 fails all three tests, so the file is deleted and reopened.
                if (!stream.CanSeek || stream.Position == 0
                    || !(syncQueueItem.RemoteFile.FileSizeBytes > stream.Position))
                {
                    return stream;
                }

                // something is wrong with the stream, reopen it
                stream.Dispose();
                // Deleting first means the reopened stream starts on an empty file.
                await this.AppService.LocalStorageService.DeleteFileAsync(localFile, user).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                stream = await this.AppService.LocalStorageService.OpenOrCreateFileStreamForWriteAsync(localFile, user, useTemporarySandbox: useTemporarySandbox).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                return stream;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the caller's catch clauses decide the status.
                this.AppService.LoggingService.Error(ex, "GetStreamForDownload failed");
                throw;
            }
        }

        /// <summary>
        ///     Gets the active transfers.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<Tuple<TransfererBase, SyncQueueItem>> GetActiveTransferObjects()
        {
            lock (this.transfererObjectLock)
            {
                // Taken under the lock, so callers can enumerate the result without holding the
                // lock while transfers are added or removed.
                return this.activeTransferObjects.Snapshot();
            }
        }

        /// <summary>
        ///     Removes the transferer.
        /// </summary>
        /// <param name="transfer">The transfer.</param>
        /// <returns></returns>
        private bool RemoveTransferer(TransfererBase transfer)
        {
            lock (this.transfererObjectLock)
            {
                // Matches the transferer with == and removes only the first match; the return
                // value tells whether an entry was found.
                return this.activeTransferObjects.RemoveFirst(i => i.Item1 == transfer);
            }
        }

        /// <summary>
        ///     Adds the transfer.
        /// </summary>
        /// <param name="transfer">The transfer.</param>
        /// <param name="syncQueueItem">The synchronize queue item.</param>
        private void AddTransfer(TransfererBase transfer, SyncQueueItem syncQueueItem)
        {
            lock (this.transfererObjectLock)
            {
                // There is no duplicate check; each call adds one entry, which RemoveTransferer
                // later removes.
                this.activeTransferObjects.Add(new Tuple<TransfererBase, SyncQueueItem>(transfer, syncQueueItem));
            }
        }

        /// <summary>
        ///     Refreshes the paused status.
        /// </summary>
        private void RefreshPausedStatus()
        {
            lock (this.transfererObjectLock)
            {
                // Runs under the lock, so transfers cannot be added or removed while the pause
                // state is applied and status messages go out.
                foreach (var transferer in this.activeTransferObjects)
                {
                    // Each entry must carry its queue item, because its IsPaused flag is updated
                    // and sent.
                    Constraint.NotNull(() => transferer.Item2);

                    // Pause is read once per entry; every entry gets Pause or Resume, then a
                    // status message.
                    if (this.Pause)
                    {
                        transferer.Item1.Pause();
                        transferer.Item2.IsPaused = true;
                        this.AppService.MessageProxy.Send(new TransferStatusMessage(transferer.Item2));
                    }
                    else
                    {
                        transferer.Item1.Resume();
                        transferer.Item2.IsPaused = false;
                        this.AppService.MessageProxy.Send(new TransferStatusMessage(transferer.Item2));
                    }
                }
            }
        }

        #endregion
    }
}
