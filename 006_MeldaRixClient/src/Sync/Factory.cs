/*
 * Hands out ITransferQueueItem instances whose concrete class is private, so callers depend only
 * on the interface.
 */
using System;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Sync
{
    public static class Factory
    {
        /// <summary>
        /// Each call returns a new record with every property at its default: null strings, zero
        /// size and attempts, false flags, default Timestamp and ItemType.
        /// </summary>
        public static ITransferQueueItem CreateTransferQueueItem() => new TransferQueueItem();

        private class TransferQueueItem : ITransferQueueItem
        {
            /// <summary>
            /// Left null by the factory; a caller must set it before storing the record in
            /// TransferQueueService, whose dictionary is keyed by Id.
            /// </summary>
            public string Id { get; set; }
            public string UserId { get; set; }
            public string FileId { get; set; }
            public string ParentUri { get; set; }
            public string FileName { get; set; }
            public string LocalFilePath { get; set; }
            public string Details { get; set; }
            public DateTimeOffset Timestamp { get; set; }
            public string DestinationUri { get; set; }
            public TransferType ItemType { get; set; }
            public long FileSize { get; set; }
            public int FailedAttempts { get; set; }
            public string AnalyticsStorageZone { get; set; }
            public bool ForceOverwrite { get; set; }
            public bool ForceUnique { get; set; }
            public string AccessToken { get; set; }
        }
    }
}
