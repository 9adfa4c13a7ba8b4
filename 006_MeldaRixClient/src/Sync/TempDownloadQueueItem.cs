/*
 * Download entry for a temporary copy, which also remembers a local target path.
 */
using MeldaRix.Client.Core;
using MeldaRix.Api.Client.Extensions;

namespace MeldaRix.Client.Sync
{
	public class TempDownloadQueueItem : DownloadSyncQueueItem
	{
		internal TempDownloadQueueItem([NotNull] string id)
			: base(id)
		{
			this.Type = TransferType.TempDownload;
		}

		public override bool Equals(SyncQueueItem other)
		{
			if (other == null || this.GetType() != other.GetType())
				return false;
			// Both the local path and the remote object URI must match, so one remote file fetched
			// to two paths gives two entries.
			return this.LocalPath == ((TempDownloadQueueItem)other).LocalPath && this.RemoteFile.GetObjectUri(true) == ((DownloadSyncQueueItem)other).RemoteFile.GetObjectUri(true);
		}

		public string LocalPath { get; set; }
	}
}
