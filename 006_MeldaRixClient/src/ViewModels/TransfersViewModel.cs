/*
 * Maintains two lists of transfer view models, one pending and one completed, and lets the user
 * pause, resume, cancel and clear them. Transfer status messages from the messenger drive the
 * lists. Each update is filed under its group id, or under its own id when ungrouped, and the
 * group's model moves to the front of the completed list once it finishes. Both lists and their
 * view-model registrations are changed under one shared lock, because message handlers, commands
 * and Reset all touch them. Completion notices are sent as QueueItemCompleteMessage after that
 * lock is released.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;

using MeldaRix.Client.Commands;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.Messages;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.ViewModels.Models;

using Item = MeldaRix.Api.Client.Models.Item;
using Folder = MeldaRix.Api.Client.Models.Folder;

using MeldaRix.Api.Client;

namespace MeldaRix.Client.ViewModels
{
    public class TransfersViewModel : SFViewModelBase
    {
        private RelayCommand _resumeTransfersCommand;
        private RelayCommand _pauseTransfersCommand;
        private RelayCommand _cancelAllActiveCommand;
        private RelayCommand<string> _clearCompletedCommand;
        private RelayCommand<TransferViewModel> _cancelDownloadCommand;

        public ObservableRangeCollection<TransferViewModel> PendingTransfers { get; } = new ObservableRangeCollection<TransferViewModel>();

        public ObservableRangeCollection<TransferViewModel> CompleteTransfers { get; } = new ObservableRangeCollection<TransferViewModel>();

        /// <summary>
        /// Guards PendingTransfers and CompleteTransfers together. Monitor locks are re-entrant, so
        /// CancelTransfer can take it again while ExecuteCancelAllActiveCommand already holds it.
        /// </summary>
        private readonly object queueLock = new object();

        private BaseSyncService _syncService;

        private bool _isActive;
        private bool _allowTransferControl;

        public TransfersViewModel(IAppService appService, BaseSyncService syncService)
            : base(appService)
        {
            this.SyncService = syncService;

            this.PauseTransfersCommand = new RelayCommand(this.ExecutePauseTransfersCommand);
            this.ResumeTransfersCommand = new RelayCommand(this.ExecuteResumeTransfersCommand);

            this.CancelAllActiveCommand = new RelayCommand(this.ExecuteCancelAllActiveCommand);
            this.CancelDownloadCommand = new RelayCommand<TransferViewModel>(this.ExecuteCancelDownloadCommand);
            this.ClearCompletedCommand = new RelayCommand<string>(this.ExecuteClearCompletedCommand);

            // The completed-list handler unregisters each view model that leaves the list through
            // OldItems. The pending-list handler only refreshes HasFailedTransfers.
            this.PendingTransfers.CollectionChanged += this.PendingTransfersOnCollectionChanged;
            this.CompleteTransfers.CollectionChanged += this.CompleteTransfers_CollectionChanged;

            // Listeners are registered here as well as in Load. Reset removes them again.
            this.RegisterMessageListeners();
        }

        private void PendingTransfersOnCollectionChanged(object sender,NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            this.RaisePropertyChanged("HasFailedTransfers");
        }

        private void CompleteTransfers_CollectionChanged(object sender,
          NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TransferViewModel item in e.OldItems.Cast<TransferViewModel>())
                {
                    ServiceLocator.Current.Unregister<TransferViewModel>(item.Key);
                }
            }
        }

        public override void Reset()
        {
            // Every tracked view model is unregistered from the service locator before both lists
            // are cleared. The listeners are dropped last, so no message refills the lists during
            // teardown.
            base.Reset();

            lock (this.queueLock)
            {
                var items = this.PendingTransfers.Concat(this.CompleteTransfers);

                foreach (var item in items)
                {
                    ServiceLocator.Current.Unregister<TransferViewModel>(item.Key);
                }

                this.PendingTransfers.Clear();
                this.CompleteTransfers.Clear();
            }

            this.UnregisterMessageListeners();
            this.Cleanup();
        }

        #region Commands

        public RelayCommand ResumeTransfersCommand
        {
            get { return this._resumeTransfersCommand; }
            private set
            {
                if (this._resumeTransfersCommand != value)
                {
                    this._resumeTransfersCommand = value;
                    this.OnPropertyChanged("ResumeTransfersCommand");
                }
            }
        }

        [Interceptor]
        protected void ExecuteResumeTransfersCommand()
        {
            // Resume and pause mirror each other. Each sets the sync service's pause flag and
            // IsActive, then saves the flag to settings so a later Load restores IsActive from it.
            this.AppService.ReportingService.SendEvent(EventAction.ResumeQueue());
            this.SyncService.IsPaused = false;
            this.IsActive = true;
            this.AppService.Settings.PauseTransfers = false;
            this.AppService.Settings.Save();
        }

        public RelayCommand PauseTransfersCommand
        {
            get { return this._pauseTransfersCommand; }
            private set
            {
                if (this._pauseTransfersCommand != value)
                {
                    this._pauseTransfersCommand = value;
                    this.OnPropertyChanged("PauseTransfersCommand");
                }
            }
        }

        [Interceptor]
        protected void ExecutePauseTransfersCommand()
        {
            this.AppService.ReportingService.SendEvent(EventAction.PauseQueue());
            this.SyncService.IsPaused = true;
            this.IsActive = false;
            this.AppService.Settings.PauseTransfers = true;
            this.AppService.Settings.Save();
        }

        public RelayCommand CancelAllActiveCommand
        {
            get { return this._cancelAllActiveCommand; }
            private set
            {
                if (this._cancelAllActiveCommand != value)
                {
                    this._cancelAllActiveCommand = value;
                    this.OnPropertyChanged("CancelAllActiveCommand");
                }
            }
        }

        [Interceptor]
        protected void ExecuteCancelAllActiveCommand()
        {
            this.AppService.ReportingService.SendEvent(EventAction.RemoveAllFromQueue());

            lock (queueLock)
            {
                // A copy is taken because CancelTransfer removes each item from PendingTransfers
                // during the loop. Its removal messages are sent while this outer lock is still
                // held.
                var pendingItems = this.PendingTransfers.Select(x => x).ToList();

                foreach (var transferViewModel in pendingItems)
                {
                    this.CancelTransfer(transferViewModel);
                }

                this.PendingTransfers.Clear();
            }
        }

        public RelayCommand<string> ClearCompletedCommand
        {
            get { return this._clearCompletedCommand; }
            private set
            {
                if (this._clearCompletedCommand != value)
                {
                    this._clearCompletedCommand = value;
                    this.OnPropertyChanged("ClearCompletedCommand");
                }
            }
        }

        [Interceptor]
        protected void ExecuteClearCompletedCommand(string all)
        {
            // Only the exact string "all" clears everything. Any other value, null included, runs
            // the partial clear.
            this.ClearCompleted(all == "all");
        }

        [Interceptor]
        public void ClearCompleted(bool all)
        {
            if (all)
            {
                // The explicit unregister loop is needed here because the CompleteTransfers
                // handler only acts on items reported in OldItems.
                foreach (var item in this.CompleteTransfers)
                {
                    ServiceLocator.Current.Unregister<TransferViewModel>(item.Key);
                }

                this.CompleteTransfers.Clear();
                return;
            }

            // Removes finished transfers and every non-user-initiated entry, so user-initiated
            // entries in any other status, such as failed, remain. RemoveAt(i--) steps back so the
            // shifted item is not skipped. For example, with [A Complete, B Complete, C Failed
            // user-initiated]: i=0 removes A, i returns to 0 and removes B, then C at 0 is kept.
            for (int i = 0; i < this.CompleteTransfers.Count; i++)
            {
                //  we keep failed downloads
                if ((this.CompleteTransfers[i].TransferStatus == Sync.TransferStatus.Complete)
                    || !this.CompleteTransfers[i].TransferType.IsUserInitiated())
                {
                    this.CompleteTransfers.RemoveAt(i--);
                }
            }
        }

        public RelayCommand<TransferViewModel> CancelDownloadCommand
        {
            get { return this._cancelDownloadCommand; }
            private set
            {
                if (this._cancelDownloadCommand != value)
                {
                    this._cancelDownloadCommand = value;
                    this.OnPropertyChanged("CancelDownloadCommand");
                }
            }
        }

        [Interceptor]
        protected virtual void ExecuteCancelDownloadCommand(TransferViewModel viewModel)
        {
            this.AppService.ReportingService.SendEvent(MeldaRix.Client.Core.Services.Analytics.EventAction.RemoveItemFromQueue());
            this.CancelTransfer(viewModel);
        }
        #endregion

        #region Properties
        protected BaseSyncService SyncService {
            get { return this._syncService; }
            set {
                if (this._syncService != value) {
                    this._syncService = value;
                    this.OnPropertyChanged("SyncService");
                }
            }
        }

        public bool IsActive {
            get { return this._isActive; }
            set {
                if (this._isActive != value) {
                    this._isActive = value;
                    this.OnPropertyChanged("IsActive");
                }
            }
        }

        public bool AllowTransferControl {
            get { return this._allowTransferControl; }
            set {
                if (this._allowTransferControl != value) {
                    this._allowTransferControl = value;
                    this.OnPropertyChanged("AllowTransferControl");
                }
            }
        }

        public bool HasFailedTransfers {
            // Enumerates a snapshot, so the check does not walk the live collection while handlers
            // may be changing it.
            get { return this.PendingTransfers.Snapshot().Any(i => i.HasFailedItem); }
        }
        #endregion

        [Interceptor]
        public void Load()
        {
            // AllowTransferControl is left unchanged when there is no connection service.
            if (AppService.ConnectionService != null) {
                this.AllowTransferControl = this.AppService.ConnectionService.UserAllowsForConnectionCapability(ConnectionCapability.Transfers, this.AppService.CurrentUser);
            }
            this.IsActive = !this.AppService.Settings.PauseTransfers;
            // Unregistering first means repeated Load calls, or a Load after the constructor,
            // leave a single registration per message type.
            this.UnregisterMessageListeners();
            this.RegisterMessageListeners();
        }

        #region Message handling
        public void RegisterMessageListeners()
        {
            MessengerInstance.Register<TransferStatusMessage>(this, HandleTransferProgressUpdate);
            MessengerInstance.Register<TransferCancelledMessage>(this, HandleTransferCancelled);
        }

        protected void UnregisterMessageListeners()
        {
            MessengerInstance.Unregister<TransferStatusMessage>(this);
            MessengerInstance.Unregister<TransferCancelledMessage>(this);
        }

        private TransferViewModel FindPendingModelForId(string id)
        {
            return this.PendingTransfers.FirstOrDefault(i => i.Id == id);
        }

        private TransferViewModel FindCompletedModelForId(string id)
        {
            return this.CompleteTransfers.FirstOrDefault(i => i.Id == id);
        }

        protected virtual void HandleTransferProgressUpdate(TransferStatusMessage message)
        {
            QueueItemCompleteMessage sendMessage = null;

            lock(this.queueLock) {
                // Grouped items share one model keyed by GroupId, shown with the group's item. An
                // ungrouped item uses its own id and item.
                Item item = message.SyncQueueItem.GroupItem ?? message.Item;
                var groupId = message.SyncQueueItem.GroupId ?? message.Id;
                var visible = message.SyncQueueItem.ShowInQueue;

                var model = this.FindPendingModelForId(groupId);

                // A model is created only when the update is TransferStarted. It joins the pending
                // list only if the queue item is marked to show in the queue.
                if (model == null &&  message.TransferStatus == Sync.TransferStatus.TransferStarted) {
                    model = ViewModelLocator.Current.GetTransferViewModel(groupId);
                    model.Load(item, message.TransferType, groupId);
                    if (visible) {
                        using (this.PendingTransfers.QueueUpEvents(GetDispatcher()))
                            this.PendingTransfers.Add(model);
                    }

                } else if (model == null) {
                    // A later update for an unknown visible group is ignored. An unknown hidden
                    // one gets a fresh model, which is never added to the pending list, so it can
                    // still be evaluated and completed below.
                    if (!visible) {
                        model = ViewModelLocator.Current.GetTransferViewModel(groupId);
                        model.Load(item, message.TransferType, groupId);
                    } else {
                        return;
                    }
                }

                // The child update is merged into the model before its overall TransferStatus is
                // read below.
                model.AddOrUpdateChild(message.Id, message);

                this.RaisePropertyChanged("HasFailedTransfers");

                bool remove = model.TransferStatus == Sync.TransferStatus.Complete
                            || model.TransferStatus == Sync.TransferStatus.Removed;

                // A failed sync download of a folder is also treated as finished and moved out of
                // the pending list.
                if ((model.Item is Folder) && model.TransferType.IsSyncDownload() && model.TransferStatus == Sync.TransferStatus.Failed)
                {
                    remove = true;
                }

                if (remove) {
                    using (this.PendingTransfers.QueueUpEvents(GetDispatcher()))
                        this.PendingTransfers.Remove(model);

                    // Finished visible models go to index 0, so the completed list shows the
                    // newest first. Hidden models are unregistered instead.
                    using (this.CompleteTransfers.QueueUpEvents(GetDispatcher()))
                        if (visible) {
                            this.CompleteTransfers.Insert(0, model);
                        } else {
                            ViewModelLocator.Current.Unregister<TransferViewModel>(model.Key);
                        }

                    // Completion notices go out only for user-initiated transfer types.
                    if (model.TransferType.IsUserInitiated()) {
                        sendMessage = new QueueItemCompleteMessage(model.GetChildren(), model.TransferStatus);
                    }
                }

            }

            // Sent after the lock is released, so receivers run without holding queueLock.
            if (sendMessage != null) {
                this.MessengerInstance.Send(sendMessage);
            }

        }

        private void HandleTransferCancelled(TransferCancelledMessage msg) {
            // The whole handling is marshalled to the UI thread before any list is touched.
            this.AppService.DispatcherService.CheckBeginInvokeOnUI(() => {

                QueueItemCompleteMessage sendMessage = null;

                lock (this.queueLock) {

                    // A cancel notice for a group still pending becomes a Removed completion
                    // notice; one already in the completed list is just removed without any
                    // notice. An ungrouped item is tracked under its own id, as in the progress handler.
                    var groupId = msg.SyncQueueItem.GroupId ?? msg.SyncQueueItem.Id;
                    var model = this.FindPendingModelForId(groupId);
                    if (model != null) {

                        this.PendingTransfers.Remove(model);
                        // The property is raised here because the pending list changed.
                        this.RaisePropertyChanged("HasFailedTransfers");

                        // send complete message
                        sendMessage = new QueueItemCompleteMessage(model.GetChildren(), TransferStatus.Removed);
                        // Unregisters the cancelled model directly, since it never enters
                        // CompleteTransfers and so never passes through that list's change
                        // handler.
                        ServiceLocator.Current.Unregister<TransferViewModel>(model.Key);

                    } else {
                        model = this.FindCompletedModelForId(groupId);
                        if (model != null) {

                            // remove from complete list
                            lock (this.CompleteTransfers) {
                                // Removing from CompleteTransfers also runs its change handler,
                                // which unregisters the same key. This happens before the explicit
                                // unregister call that follows.
                                this.CompleteTransfers.Remove(model);
                            }
                            ServiceLocator.Current.Unregister<TransferViewModel>(model.Key);
                        }
                    }

                }

                if (sendMessage != null) {
                    this.MessengerInstance.Send(sendMessage);
                }

            });
        }

        [Interceptor]
        protected void CancelTransfer(TransferViewModel transfer) {
            QueueItemCompleteMessage message = null;

            lock (this.queueLock) {
                // Membership is checked before removal, because only a transfer that was still
                // pending produces a Removed completion notice. Cancelling an entry from the
                // completed list just drops it.
                if (this.PendingTransfers.Contains(transfer)) {
                    message = new QueueItemCompleteMessage(transfer.GetChildren(), TransferStatus.Removed);
                }

                // The transfer is cancelled first, then removed from whichever list holds it.
                // Remove on the other list finds nothing.
                transfer.CancelTransfer();
                this.PendingTransfers.Remove(transfer);
                this.CompleteTransfers.Remove(transfer);
            }

            if (message != null) {
                this.MessengerInstance.Send(message);
            }

            // The view model is unregistered last, after any notice has been sent.
            ServiceLocator.Current.Unregister<TransferViewModel>(transfer.Key);
        }

        #endregion

    }
}
