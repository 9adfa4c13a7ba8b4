/*
 * Adds local sync bookkeeping to an app item. This covers the last sync time, the sync state and
 * reason, the local and temporary file paths, and the cache flags.
 */
namespace MeldaRix.Client.Sync.AppModel
{
    using System;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Core.AppModel;

    /// <summary>
    /// Because it implements IEquatable&lt;Item&gt;, a local item can be compared directly against
    /// a remote Item model.
    /// </summary>
    public interface ILocalItem : IAppItem, AutoNotifier.IAutoNotifier, IEquatable<Item>, System.ComponentModel.INotifyPropertyChanged
    {
        DateTimeOffset? LastSyncDate { get; set; }

        SyncState SyncState { get; set; }

        string LocalFilePath { get; set; }

        SyncReason SyncReason { get; set; }

        string TemporaryLocalFilePath { get; set; }

        bool HasLocalData { get; }

        bool ShouldStayCached { get; }

        bool IsCached { get; set; }

        /// <summary>
        /// Takes another ILocalItem as its source, so local fields come from a second instance.
        /// </summary>
        void SetLocalData(ILocalItem local);
    }
}
