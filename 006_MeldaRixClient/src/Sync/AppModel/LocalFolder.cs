/*
 * Adds local sync state to a remote folder: sync time, state, reason, paths and a cache flag.
 * Unlike files, it tracks no hash. HasLocalData comes from SyncReason rather than from the path,
 * so the SyncReason setter is the one that announces it. ShouldStayCached keeps all-shared
 * folders, top folders and folders with certain Ids cached. SetLocalData skips sources that are
 * empty and also carries over IsAllShared and IsTop.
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
    public class LocalFolder : AppFolder, ILocalItem
    {
        private DateTimeOffset? _lastSyncDate;
        private SyncState _syncState;
        private SyncReason _syncReason;
        private string _temporaryLocalFilePath;
        private string _localFilePath;
        private bool _isCached;

        [AutoNotify]
        public DateTimeOffset? LastSyncDate
        {
            get { return _lastSyncDate; }
            set
            {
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
        public SyncReason SyncReason
        {
            get { return _syncReason; }
            set
            {
                if (!_syncReason.Equals(value))
                {
                    _syncReason = value;
                    // HasLocalData depends on SyncReason, so it is announced here; changing
                    // LocalFilePath does not affect it.
                    OnPropertyChanged(nameof(HasLocalData));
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
                if (_temporaryLocalFilePath != value)
                {
                    _temporaryLocalFilePath = value;
                    OnPropertyChanged(nameof(TemporaryLocalFilePath));
                }
            }
        }
        [AutoNotify]
        public string LocalFilePath
        {
            get { return _localFilePath; }
            set
            {
                if (_localFilePath != value)
                {
                    _localFilePath = value;
                    OnPropertyChanged(nameof(LocalFilePath));
                }
            }
        }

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

        [JsonIgnore]
        public bool HasLocalData => this.SyncReason != SyncReason.None;

        [JsonIgnore]
        public bool ShouldStayCached
        {
            // && binds tighter than ||, so the null check guards only the Id tests. For example,
            // Id "C-12" or "TOP" returns true because case is ignored, while a null Id falls back
            // to the two flags.
            get { return IsAllShared || IsTop || Id != null && (Id.Equals("top", StringComparison.OrdinalIgnoreCase) || Id.StartsWith("c-", StringComparison.OrdinalIgnoreCase)); }
        }

        public void SetLocalData(ILocalItem local)
        {
            var folder = local as LocalFolder;
            // A null source, a non-folder source, or a folder whose IsEmpty is true leaves the
            // current state as it is.
            if (folder == null || folder.IsEmpty)
            {
                return;
            }

            IsCached = folder.IsCached;
            LastSyncDate = local.LastSyncDate;
            SyncState = local.SyncState;
            LocalFilePath = local.LocalFilePath;
            SyncReason = local.SyncReason;
            TemporaryLocalFilePath = local.TemporaryLocalFilePath;
            // These flags are copied so that ShouldStayCached gives the same answer as it does for
            // the source.
            IsAllShared = folder.IsAllShared;
            IsTop = folder.IsTop;
        }

        /// <summary>
        /// IsCached is not part of the comparison. IsAllShared and IsTop count only as far as
        /// base.Equals covers them.
        /// </summary>
        public override bool Equals(Item other)
        {
            var folder = other as LocalFolder;
            if (folder == null)
            {
                return false;
            }

            if (base.Equals(other)
                && this.LastSyncDate == folder.LastSyncDate
                && this.SyncState == folder.SyncState
                && this.LocalFilePath == folder.LocalFilePath
                && this.SyncReason == folder.SyncReason
                && this.TemporaryLocalFilePath == folder.TemporaryLocalFilePath
                && this.HasLocalData == folder.HasLocalData)
            {
                return true;
            }

            return false;
        }
    }
}
