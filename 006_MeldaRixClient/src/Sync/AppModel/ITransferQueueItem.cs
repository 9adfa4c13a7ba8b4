namespace MeldaRix.Client.Sync.AppModel
{
    using System;

    /// <summary>
    /// Stored record of one queued transfer, so the queue can be restored.
    /// </summary>
    public interface ITransferQueueItem
    {
      /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>
        /// The Id.
        /// </value>
        string Id { get; set; }

        /// <summary>
        /// Gets or sets the UserId.
        /// </summary>
        /// <value>
        /// The UserId.
        /// </value>
        string UserId { get; set; }

        /// <summary>
        /// Gets or sets the FileId.
        /// </summary>
        /// <value>
        /// The FileId.
        /// </value>
        string FileId { get; set; }

        /// <summary>
        /// Gets or sets the ParentUri.
        /// </summary>
        /// <value>
        /// The ParentUri.
        /// </value>
        string ParentUri { get; set; }

        /// <summary>
        /// Gets or sets the FileName.
        /// </summary>
        /// <value>
        /// The FileName.
        /// </value>
        string FileName { get; set; }

        /// <summary>
        /// Gets or sets the LocalFilePath.
        /// </summary>
        /// <value>
        /// The LocalFilePath.
        /// </value>
        string LocalFilePath { get; set; }

        /// <summary>
        /// Gets or sets the Details.
        /// </summary>
        /// <value>
        /// The Details.
        /// </value>
        string Details { get; set; }

        /// <summary>
        /// Gets or sets the Timestamp.
        /// </summary>
        /// <value>
        /// The Timestamp.
        /// </value>
        DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the DestinationUri.
        /// </summary>
        /// <value>
        /// The DestinationUri.
        /// </value>
        string DestinationUri { get; set; }

        /// <summary>
        /// Gets or sets the ItemType.
        /// </summary>
        /// <value>
        /// The ItemType.
        /// </value>
        TransferType ItemType { get; set; }

        /// <summary>
        /// Gets or sets the FileSize.
        /// </summary>
        /// <value>
        /// The FileSize.
        /// </value>
        long FileSize { get; set; }

        /// <summary>
        /// Gets or sets FailedAttempts.
        /// </summary>
        /// <value>
        /// The FailedAttempts.
        /// </value>
        int FailedAttempts { get; set; }

        /// <summary>
        /// Gets or sets the AnalyticsStorageZone.
        /// </summary>
        /// <value>
        /// The AnalyticsStorageZone.
        /// </value>
        string AnalyticsStorageZone { get; set; }

        /// <summary>
        /// ForceOverwrite and ForceUnique choose how a name clash at the destination is handled.
        /// </summary>
        bool ForceOverwrite { get; set; }

        bool ForceUnique { get; set; }

        /// <summary>
        /// Token stored with the transfer record.
        /// </summary>
        string AccessToken { get; set; }
    }
}
