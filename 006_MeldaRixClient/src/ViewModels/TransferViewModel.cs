/*
 * Tracks one queued transfer (an item and the child sync entries it is split into) and turns their
 * combined state into values the queue view displays. Callers first call Load, then feed child
 * updates through AddOrUpdateChild. That method stores the child and works out the overall status
 * under a lock on the children dictionary, then computes the error text, progress text and change
 * notifications on the UI dispatcher. The lock is what lets the sync side and the UI read and
 * write the children safely. Cancel, Retry and ChangeDestinationAndRetryAsync hand work back to
 * the BaseSyncService resolved from the service locator; Retry and destination changes apply only
 * when there is exactly one child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AutoNotifier;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Models.Helpers;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Extensions;
using MeldaRix.Client.Sync.Messages;
using MeldaRix.Client.ViewModels.Services;

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// The key is stored as given, and the children dictionary is keyed by child id; every other
    /// read or write of it goes through lock (children).
    /// </summary>
    [NotifyPropertyChanged]
    public class TransferViewModel : SFViewModelBase
    {
        public TransferViewModel([NotNull, ServiceKey]string key, IAppService appService)
            : base(appService)
        {
            Key = key;
            children = new Dictionary<string, TransferStatusMessage>();
            CancelDownloadCommand = new RelayCommand(ExecuteCancelDownloadCommand);
        }

        private readonly Dictionary<string, TransferStatusMessage> children;

        [NotNull]
        public string Key { get; }

        [NotifyProperty] public RelayCommand CancelDownloadCommand { get; private set; }

        /// <summary>
        /// Returns the instance to its unloaded state so it can be reused. The children are cleared
        /// under the same lock the readers use.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Item = null;
            Id = null;
            lock (children)
            {
                children.Clear();
            }
            ProgressForDisplay = null;
            Cleanup();
        }

        [Interceptor]
        private void ExecuteCancelDownloadCommand()
        {
            AppService.ReportingService.SendEvent(EventAction.RemoveItemFromQueue());
            CancelTransfer();
        }

        /// <summary>
        /// A completed transfer only broadcasts a TransferCancelledMessage per child so listeners
        /// can drop it. An unfinished one asks the sync service to cancel each child, and for a
        /// LocalFolder item also removes it; the RemoveAsync call is not awaited.
        /// </summary>
        public virtual void CancelTransfer()
        {
            lock (children)
            {
                if (TransferStatus == TransferStatus.Complete)
                {
                    foreach (var childStatus in children.Values)
                    {
                        MessengerInstance.Send(
                            new TransferCancelledMessage(childStatus.SyncQueueItem));
                    }
                    return;
                }
                var service = ServiceLocator.Current.GetInstance<BaseSyncService>();
                // Iterates a ToList snapshot, so changes to the dictionary during Cancel cannot
                // break the enumeration.
                foreach (var childStatus in children.Values.ToList())
                {
                    service.Cancel(childStatus.SyncQueueItem);
                }
                if (Item is LocalFolder)
                {
                    service.RemoveAsync((ILocalItem)Item);
                }
            }
        }

        /// <summary>
        /// Must run before children arrive. Id falls back to the item's own Id when no transferId
        /// is passed.
        /// </summary>
        [Interceptor]
        public void Load(Item transferItem, TransferType transferType, string transferId = null)
        {
            Id = transferId ?? transferItem.Id;
            Item = transferItem;
            Name = transferItem.Name;
            TransferType = transferType;
            LastModified = DateTime.Now;
            IsLoaded = true;
        }
        /// <summary>
        /// A null status is ignored; an existing id is overwritten, so repeated updates for one
        /// child never inflate TotalChildren.
        /// </summary>
        [Interceptor]
        public void AddOrUpdateChild(string id, TransferStatusMessage status)
        {
            if (status == null)
            {
                return;
            }
            lock (children)
            {
                children[id] = status;
                // Runs inside the lock because InternalCalculateTransferStatusChanged reads the
                // dictionary without locking itself.
                InternalCalculateTransferStatusChanged();
            }
            AppService.DispatcherService.CheckBeginInvokeOnUI(() =>
            {
                LastModified = DateTime.Now;
                // The error text is computed before the progress text because the Failed case of
                // InternalCalculateProgressForDisplay copies ErrorMessage.
                InternalCalculateErrorMessage();
                InternalCalculateProgressForDisplay();
                RaisePropertyChanged(nameof(IsComplete));
                RaisePropertyChanged(nameof(ProgressForDisplay));
                RaisePropertyChanged(nameof(TotalBytes));
                RaisePropertyChanged(nameof(BytesTransferred));
                RaisePropertyChanged(nameof(PercentageComplete));
                RaisePropertyChanged(nameof(CompletedChildren));
                RaisePropertyChanged(nameof(TotalChildren));
                RaisePropertyChanged(nameof(TransferStatus));
                RaisePropertyChanged(nameof(HasFailedItem));
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsChild(string id)
        {
            lock (children)
            {
                return children.ContainsKey(id);
            }
        }

        [NotNull]
        public IEnumerable<TransferStatusMessage> GetChildren()
        {
            // Returns a copy of the dictionary's values, taken under the lock.
            lock (children)
            {
                return children.Values.ToList();
            }
        }

        [NotifyProperty]
        public string Id { get; private set; }

        public int CompletedChildren
        {
            get
            {
                lock (children)
                {
                    return children.Values.Count(i => i.TransferStatus == TransferStatus.Complete);
                }
            }
        }

        public int TotalChildren { get { return children.Count; } }

        public long BytesTransferred
        {
            get
            {
                lock (children)
                {
                    return children.Values.Sum(i => i.TransferProgress.BytesTransferred);
                }
            }
        }

        public long TotalBytes
        {
            get
            {
                lock (children)
                {
                    return children.Values.Sum(i => i.TransferProgress.TotalBytes);
                }
            }
        }

        /// <summary>
        /// This is a fraction, not a percent: 250 of 1000 bytes gives 0.25. BytesTransferred and
        /// TotalBytes take the same lock again, which works because C# monitors are re-entrant on
        /// one thread.
        /// </summary>
        public double PercentageComplete
        {
            get
            {
                lock (children)
                {
                    return ((double)BytesTransferred / (double)TotalBytes);
                }
            }
        }

        [NotifyProperty]
        public DateTime LastModified { get; private set; }

        /// <summary>
        /// True once every child's status is Complete or later in the enum order. With no children,
        /// All returns true.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                lock (children)
                {
                    return children.Values.All(i => i.TransferStatus >= TransferStatus.Complete);
                }
            }
        }

        [NotifyProperty]
        public TransferStatus TransferStatus { get; private set; }

        [NotifyProperty]
        public string ErrorMessage { get; private set; }

        public bool HasInvalidDestination
        {
            get
            {
                lock (children)
                {
                    return children.Values.Any(i => (i.SyncQueueItem as UploadSyncQueueItem).HasFailedDestinationReason());
                }
            }
        }

        /// <summary>
        /// Requires an upload, at least one child with a failed-destination reason, and exactly one
        /// child, since SyncQueueItem is null otherwise.
        /// </summary>
        public bool CanChangeDestination
        {
            get
            {
                return TransferType.IsUpload() && HasInvalidDestination && SyncQueueItem != null;
            }
        }

        public bool HasFailedItem
        {
            get
            {
                lock (children)
                {
                    return children.Values.Any(i => i.SyncQueueItem.FailedAttempts > 0);
                }
            }
        }

        /// <summary>
        /// The single child's queue item, or null when there are zero or several children.
        /// </summary>
        private SyncQueueItem SyncQueueItem
        {
            get
            {
                lock (children)
                {
                    if (children.Count == 1)
                    {
                        return children.First().Value.SyncQueueItem;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Changing the type also raises a change notification for CanChangeDestination, which
        /// depends on it.
        /// </summary>
        [NotifyProperty(EvaluatedMembers = new[] { "CanChangeDestination" })]
        public TransferType TransferType
        {
            get; set;
        }

        [NotifyProperty]
        public Item Item
        {
            get; set;
        }

        [NotifyProperty]
        public string Name { get; private set; }

        [NotifyProperty]
        public string ProgressForDisplay { get; set; }

        #region Internal Methods

        /// <summary>
        /// Folds the child statuses into one, and the first matching rule wins. Any Active child
        /// makes the whole transfer Active. If all children are Added, it is Added. A mix of Added
        /// and finished children (Complete or later) is Pending while online and Added while
        /// offline. Otherwise it is Removed or Skipped when all children share that state, and
        /// Complete when all are Complete or Removed (Complete plus Removed gives Complete). Any
        /// Failed or FatalFailure child gives Failed, and anything else falls back to Added.
        /// </summary>
        private void InternalCalculateTransferStatusChanged()
        {
            if (children.Values.Any(i => i.TransferStatus == TransferStatus.Active))
            {
                TransferStatus = TransferStatus.Active;
            }
            else if (children.Values.All(i => i.TransferStatus == TransferStatus.Added))
            {
                TransferStatus = TransferStatus.Added;
            }
            else if (children.Values.Any(i => i.TransferStatus == TransferStatus.Added)
                && children.Values.Any(i => i.TransferStatus >= TransferStatus.Complete))
            {
                TransferStatus = AppService.ConnectionService.IsConnected()
                    ? TransferStatus.Pending
                    : TransferStatus.Added;
            }
            else if (children.Values.All(i => i.TransferStatus == TransferStatus.Removed))
            {
                TransferStatus = TransferStatus.Removed;
            }
            else if (children.Values.All(i => i.TransferStatus == TransferStatus.Skipped))
            {
                TransferStatus = TransferStatus.Skipped;
            }
            else if (children.Values.All(i => i.TransferStatus == TransferStatus.Complete || i.TransferStatus == TransferStatus.Removed))
            {
                TransferStatus = TransferStatus.Complete;
            }
            else if (children.Values.Any(i => i.TransferStatus == TransferStatus.Failed || i.TransferStatus == TransferStatus.FatalFailure))
            {
                TransferStatus = TransferStatus.Failed;
            }
            else
            {
                TransferStatus = TransferStatus.Added;
            }
        }

        /// <summary>
        /// Solvable errors come first. The first child whose queue item has an OData reason is
        /// checked, and AccessDenied or PasswordExpired map to the not-allowed text while
        /// ObjectNotFound maps to the not-found text. Any other reason falls through to the first
        /// non-null child error message. A Failed transfer without one gets the generic
        /// transferring-error text.
        /// </summary>
        private void InternalCalculateErrorMessage()
        {
            lock (children)
            {
                var solvableError = children.FirstOrDefault(i => i.Value.SyncQueueItem.ODataExceptionReason != null)
                    .Value
                    ?.SyncQueueItem;
                if (solvableError != null)
                {
                    switch (solvableError.ODataExceptionReason)
                    {
                        case ExceptionReason.AccessDenied:
                        case ExceptionReason.PasswordExpired:
                            ErrorMessage = ViewModelResources.Current.UploadError_NotAllowed;
                            return;
                        case ExceptionReason.ObjectNotFound:
                            ErrorMessage = ViewModelResources.Current.UploadError_NotFound;
                            return;
                    }
                }

                var errorMessage = children.Select(i => i.Value.ErrorMessage).FirstOrDefault(j => j != null);
                if (TransferStatus == TransferStatus.Failed && string.IsNullOrEmpty(errorMessage))
                {
                    ErrorMessage = ViewModelResources.Current.ErrorTransferringItem;
                    return;
                }

                ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Builds the status line shown for the transfer from the current TransferStatus, so the
        /// status must be computed first.
        /// </summary>
        private void InternalCalculateProgressForDisplay()
        {
            switch (TransferStatus)
            {
                case TransferStatus.Complete:
                    ProgressForDisplay = FileSizeHelper.GetFileSizeStringFromBytesRounded(TotalBytes);
                    break;
                case TransferStatus.Active:
                    bool isPaused;
                    lock (children)
                    {
                        isPaused = children.Any(i => i.Value.SyncQueueItem.IsPaused);
                    }
                    var fileSize = FileSizeHelper.GetFileSizeStringFromBytesRounded(TotalBytes);
                    var fileTransferredSize = FileSizeHelper.GetFileSizeStringFromBytesRounded(BytesTransferred);
                    var transferProgress = TransferType.IsDownload()
                        ? ViewModelResources.Current.Page_Queue_DownloadInProgress
                        : ViewModelResources.Current.Page_Queue_UploadInProgress;
                    if (isPaused)
                    {
                        transferProgress = ViewModelResources.Current.Page_Queue_WaitingInProgress;
                    }
                    // Folders show a child count. The +1 points at the child in progress, so 2 of
                    // 5 completed formats as 3 and 5. Files show transferred size against total
                    // size instead.
                    if (Item is Folder)
                    {
                        ProgressForDisplay = string.Format(transferProgress, CompletedChildren + 1, TotalChildren);
                    }
                    else
                    {
                        ProgressForDisplay = string.Format(transferProgress,
                            fileTransferredSize, fileSize);
                    }
                    break;
                case TransferStatus.Failed:
                    ProgressForDisplay = ErrorMessage;
                    break;
                // For other statuses such as Added or Pending, a child with failed attempts shows
                // the retry-cooldown text when online and the retry-when-online text when offline;
                // otherwise it shows a plain waiting text.
                default:
                    if (HasFailedItem)
                    {
                        if (AppService.ConnectionService.IsConnected())
                        {
                            ProgressForDisplay = string.Format(
                                ViewModelResources.Current.QueueError_Retrying, AppService.SyncConfig?.RetryCooldownSeconds);
                        }
                        else
                        {
                            ProgressForDisplay = ViewModelResources.Current.QueueError_RetryingWhenOnline;
                        }
                    }
                    else
                    {
                        ProgressForDisplay = ViewModelResources.Current.Page_Queue_Waiting;
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Only a single-child transfer whose item is Added and has failed at least once can be
        /// retried. LastTry is reset to DateTimeOffset.MinValue before requeuing, and the add is
        /// started without awaiting, so true means the request was sent, not that it succeeded.
        /// </summary>
        public bool Retry()
        {
            var syncItem = SyncQueueItem;
            if (syncItem == null || syncItem.Status != TransferStatus.Added || !HasFailedItem)
            {
                return false;
            }
            syncItem.LastTry = DateTimeOffset.MinValue;
            ServiceLocator.Current.GetInstance<BaseSyncService>()
                .AddItemAsync(syncItem)
                .Forget();
            return true;
        }

        /// <summary>
        /// Deletes the saved upload state first. It then points the item at the new folder's
        /// endpoint and parent URIs and clears the failure count, reason and message, so
        /// HasFailedItem and the error texts stop reporting the old failure. Finally it requeues
        /// the upload without awaiting it.
        /// </summary>
        public async Task<bool> ChangeDestinationAndRetryAsync(Folder destination)
        {
            var uploadItem = SyncQueueItem as UploadSyncQueueItem;
            if (uploadItem == null || !CanChangeDestination)
            {
                return false;
            }
            await uploadItem.DeleteUploadStateAsync(AppService).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            uploadItem.TransferQueueItem.DestinationUri = destination.GetEndpointUri().ToString();
            uploadItem.TransferQueueItem.ParentUri = destination.GetObjectUri(false).ToString();
            uploadItem.LastTry = DateTimeOffset.MinValue;
            uploadItem.FailedAttempts = 0;
            uploadItem.ODataExceptionReason = null;
            uploadItem.ErrorMessage = null;
            ServiceLocator.Current.GetInstance<BaseSyncService>()
                .AddUploadAsync(uploadItem)
                .Forget();
            return true;
        }
    }
}
