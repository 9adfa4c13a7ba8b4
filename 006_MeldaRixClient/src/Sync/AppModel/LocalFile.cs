/*
 * Extends a remote file record with its local sync state: last sync time, sync state and reason,
 * local and temporary paths, a cache flag and a hash of the local copy. Each setter ignores a
 * value equal to the current one and raises OnPropertyChanged only on a real change. HasLocalData
 * is computed from LocalFilePath, so the path setter also announces HasLocalData. SetLocalData
 * copies this state from another LocalFile through the setters. Equals compares the base fields
 * and the local state.
 */
using System;
using System.Diagnostics;
using AutoNotifier;
using Newtonsoft.Json;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.AppModel;

namespace MeldaRix.Client.Sync.AppModel
{
    [DebuggerDisplay("{GetType().Name}: Name = {Name}, Is Synced = {HasLocalData}, StreamID = {StreamID}")]
    public class LocalFile : AppFile, ILocalItem
    {
        private DateTimeOffset? _lastSyncDate;
        private SyncState _syncState;
        private string _localFilePath;
        private SyncReason _syncReason;
        private string _temporaryLocalFilePath;
        private bool _isCached;
        private string localFileHash;

        [AutoNotify]
        public DateTimeOffset? LastSyncDate
        {
            get { return _lastSyncDate; }
            set
            {
                // Lifted == on DateTimeOffset? treats two nulls as equal and compares instants,
                // not offsets. So 10:00+00:00 replacing 11:00+01:00 raises no notification.
                if (_lastSyncDate == value)
                    return;

                _lastSyncDate = value;
                OnPropertyChanged(nameof(LastSyncDate));
            }
        }

        [AutoNotify]
        public SyncState SyncState
        {
            get { return _syncState; }
            set
            {
                if (!_syncState.Equals(value))
                {
                    _syncState = value;
                    OnPropertyChanged(nameof(SyncState));
                }
            }
        }

        [AutoNotify]
        public string LocalFilePath
        {
            get { return _localFilePath; }
            set
            {
                if (_localFilePath == value)
                    return;
                _localFilePath = value;
                // The field is assigned first, so listeners reading HasLocalData here already see
                // the new path.
                OnPropertyChanged(nameof(HasLocalData));
                OnPropertyChanged(nameof(LocalFilePath));
            }
        }

        [AutoNotify]
        public SyncReason SyncReason
        {
            get { return _syncReason; }
            set
            {
                if (!_syncReason.Equals(value))
                {
                    _syncReason = value;
                    OnPropertyChanged(nameof(SyncReason));
                }
            }
        }

        [AutoNotify]
        public string TemporaryLocalFilePath
        {
            get { return _temporaryLocalFilePath; }
            set
            {
                if (_temporaryLocalFilePath == value)
                    return;
                _temporaryLocalFilePath = value;
                OnPropertyChanged(nameof(TemporaryLocalFilePath));
            }
        }

        /// <summary>
        /// IsCached has no AutoNotify attribute but still raises the notification itself.
        /// </summary>
        public bool IsCached
        {
            get { return _isCached; }
            set
            {
                if (_isCached == value)
                    return;
                _isCached = value;
                OnPropertyChanged(nameof(IsCached));
            }
        }

        /// <summary>
        /// Both null and the empty string count as having no local data; being derived, the value
        /// is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public bool HasLocalData => !string.IsNullOrEmpty(LocalFilePath);

        [AutoNotify]
        public string LocalFileHash
        {
            get { return this.localFileHash; }
            set
            {
                if (this.localFileHash == value)
                {
                    return;
                }
                this.localFileHash = value;
                this.OnPropertyChanged(nameof(LocalFileHash));
            }
        }

        /// <summary>
        /// Files are never kept cached by this rule, unlike folders and links whose Id or flags can
        /// return true.
        /// </summary>
        [JsonIgnore]
        public bool ShouldStayCached => false;

        /// <summary>
        /// A source that is not a LocalFile is ignored and this object stays unchanged. Going
        /// through the setters raises one notification for each field that differs.
        /// </summary>
        public void SetLocalData(ILocalItem local)
        {
            var file = local as LocalFile;

            if (file != null)
            {
                IsCached = file.IsCached;
                LastSyncDate = local.LastSyncDate;
                SyncState = local.SyncState;
                LocalFilePath = local.LocalFilePath;
                SyncReason = local.SyncReason;
                TemporaryLocalFilePath = local.TemporaryLocalFilePath;
                LocalFileHash = file.LocalFileHash;
            }
        }

        /// <summary>
        /// IsCached is not compared, so two files that differ only in their cache flag are equal.
        /// </summary>
        public override bool Equals(Item other)
        {
            var file = other as LocalFile;
            if (file == null)
            {
                return false;
            }

            if (base.Equals(other)
                && LastSyncDate == file.LastSyncDate
                && SyncState == file.SyncState
                && LocalFilePath == file.LocalFilePath
                && SyncReason == file.SyncReason
                && TemporaryLocalFilePath == file.TemporaryLocalFilePath
                && HasLocalData == file.HasLocalData
                && LocalFileHash == file.LocalFileHash)
            {
                return true;
            }

            return false;
        }
    }
}
