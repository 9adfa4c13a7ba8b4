/*
 * Performs single downloads and uploads for queue items under a SyncCancellationToken, and each
 * call reports a TransferStatus. It also lists the active transfer objects, each paired with its
 * queue item.
 */
namespace MeldaRix.Client.Sync
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using MeldaRix.Api.Client.Transfers;

	public interface ITransferer
	{
		event EventHandler<DownloadFinishedEventArgs> TransferFinished;

		/// <summary>
		/// Each tuple holds the TransfererBase doing the work and the SyncQueueItem it serves.
		/// </summary>
		IReadOnlyCollection<Tuple<TransfererBase, SyncQueueItem>> GetActiveTransferObjects();

		bool Pause { get; set; }

		Task<TransferStatus> DownloadAsync(DownloadSyncQueueItem downloadSyncQueueItem, SyncCancellationToken cancellationToken);

        Task<TransferStatus> UploadAsync(UploadSyncQueueItem uploadSyncQueueItem, SyncCancellationToken cancellationToken);
	}
}
