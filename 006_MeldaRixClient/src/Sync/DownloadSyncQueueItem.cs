/*
 * Queue entry pairing a remote file with its local counterpart for download; grouping falls back
 * to the file and id itself, and equality compares remote object URIs.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Client.Core;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Sync
{
	public class DownloadSyncQueueItem : SyncQueueItem
	{
		private Item groupItem;
		private string groupId;

		internal DownloadSyncQueueItem([NotNull] string id)
			: base(id)
		{
			this.Type = TransferType.Download;
		}

		public File RemoteFile { get; set; }
		public LocalFile LocalFile { get; set; }

		/// <summary>
		/// With no explicit group set, the download is grouped under its own remote file.
		/// </summary>
		public override Item GroupItem { get => this.groupItem ?? this.RemoteFile; set => this.groupItem = value; }

		public override string GroupId { get => this.groupId ?? this.Id; set => this.groupId = value; }

		public override int FailedAttempts { get; set; }

		public override bool Equals(SyncQueueItem other)
		{
			if (other == null || this.GetType() != other.GetType())
				return false;
			// Two downloads match when their remote files give the same object URI, whatever their
			// ids.
			return this.RemoteFile.GetObjectUri(true) == ((DownloadSyncQueueItem)other).RemoteFile.GetObjectUri(true);
		}

		internal override string GetLogId() => $"{this.Type} Id \"{this.Id}\"";
	}
}
