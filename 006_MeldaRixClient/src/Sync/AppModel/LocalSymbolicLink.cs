/*
 * Adds local sync state and a RemoteUri to a symbolic link, using the same change-only notifying
 * setters as files and folders. HasLocalData is always false, so a link never reports local
 * content. ShouldStayCached uses the same flag and Id rule as folders. SetLocalData copies state,
 * including RemoteUri, from another LocalSymbolicLink, and Equals includes RemoteUri in the
 * comparison.
 */
using System;
using System.Diagnostics;
using AutoNotifier;
using Newtonsoft.Json;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.AppModel;

namespace MeldaRix.Client.Sync.AppModel
{
    /// <summary>
    /// The debugger shows only the name and stream id, without the sync flag that files and folders
    /// show.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, StreamID = {StreamID}")]
    public class LocalSymbolicLink : AppSymbolicLink, ILocalItem
    {
        private DateTimeOffset? _lastSyncDate;
        private SyncState _syncState;
        private SyncReason _syncReason;
        private string _temporaryLocalFilePath;
        private string _localFilePath;
        private string _remoteUri;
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

        /// <summary>
        /// RemoteUri is kept alongside LocalFilePath and is copied and compared like the other
        /// local fields.
        /// </summary>
        [AutoNotify]
        public string RemoteUri
        {
            get { return _remoteUri; }
            set
            {
                if (_remoteUri != value)
                {
                    _remoteUri = value;
                    OnPropertyChanged(nameof(RemoteUri));
                }
            }
        }

        /// <summary>
        /// Like the other local items, this flag is notified by hand and has no AutoNotify
        /// attribute.
        /// </summary>
        public bool IsCached
        {
            get { return _isCached; }
            set
            {
                if (_isCached == value)
                {
                    return;
                }
                _isCached = value;
                OnPropertyChanged(nameof(IsCached));
            }
        }

        [JsonIgnore]
        public bool ShouldStayCached
        {
            // The rule matches LocalFolder: all-shared, top, or an Id of "top" or one starting
            // with "c-", ignoring case.
            get { return IsAllShared || IsTop || Id != null && (Id.Equals("top", StringComparison.OrdinalIgnoreCase) || Id.StartsWith("c-", StringComparison.OrdinalIgnoreCase)); }
        }
        [JsonIgnore]
        public bool HasLocalData => false;

        /// <summary>
        /// A source of any other type is ignored. The cache flag and RemoteUri come from the
        /// concrete link, while the remaining fields are read through the interface.
        /// </summary>
        public void SetLocalData(ILocalItem local)
        {
            var symbolicLink = local as LocalSymbolicLink;

            if (symbolicLink != null)
            {
                IsCached = symbolicLink.IsCached;
                LastSyncDate = local.LastSyncDate;
                SyncState = local.SyncState;
                LocalFilePath = local.LocalFilePath;
                SyncReason = local.SyncReason;
                TemporaryLocalFilePath = local.TemporaryLocalFilePath;
                RemoteUri = symbolicLink.RemoteUri;
            }
        }

        /// <summary>
        /// The HasLocalData term always matches between two links, so it never changes the result.
        /// </summary>
        public override bool Equals(Item other)
        {
            var symlink = other as LocalSymbolicLink;
            if (symlink == null)
            {
                return false;
            }

            if (base.Equals(other)
                && this.LastSyncDate == symlink.LastSyncDate
                && this.SyncState == symlink.SyncState
                && this.LocalFilePath == symlink.LocalFilePath
                && this.SyncReason == symlink.SyncReason
                && this.TemporaryLocalFilePath == symlink.TemporaryLocalFilePath
                && this.HasLocalData == symlink.HasLocalData
                && this.RemoteUri == symlink.RemoteUri)
            {
                return true;
            }

            return false;
        }
    }
}
