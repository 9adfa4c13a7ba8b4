/*
 * Upload queue entry wrapping a platform transfer record, which also stores the failure count, and
 * able to remove the upload's persisted state file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PCLStorage;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Core;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Services;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Sync
{
	public class UploadSyncQueueItem : SyncQueueItem
	{
        public bool RequeueIfFailed { get; set; } = true;

		internal UploadSyncQueueItem([NotNull] string id, ITransferQueueItem transferQueueItem)
			: base(id)
		{
			this.TransferQueueItem = transferQueueItem;
		}

		public UploadedFile UploadedFile { get; set; }

		public override Item GroupItem { get; set; }

		public override string GroupId { get; set; }

		public override int FailedAttempts
		{
			get
			{
				return this.TransferQueueItem.FailedAttempts;
			}
			set
			{
				this.TransferQueueItem.FailedAttempts = value;
			}
		}

		public override bool Equals(SyncQueueItem other)
		{
			if (other == null || this.GetType() != other.GetType())
				return false;
			// Uploads compare by id alone, unlike downloads, which compare remote object URIs.
			return this.Id == other.Id;
		}

		public ITransferQueueItem TransferQueueItem { get; }

		/// <summary>
		/// Name of the per-upload state file in the pending upload folder; for example id "ab"
		/// gives "uploadstate_ab".
		/// </summary>
		public string UploadStateFileName => "uploadstate_" + this.Id;

		public async Task DeleteUploadStateAsync(IAppService appService)
		{
			try
			{
				// The folder is looked up for the app's current user; when none is returned there
				// is nothing to delete.
				IFolder folder = await appService.LocalStorageService.GetPendingUploadFolderForUserAsync(appService.CurrentUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				if (folder != null)
				{
					// Deleting only after an existence check avoids a missing-file error, and
					// IOExceptions from the lookup or delete are ignored so this cleanup does not
					// fail the caller on them.
					ExistenceCheckResult state = await folder.CheckExistsAsync(this.UploadStateFileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
					if (state == ExistenceCheckResult.FileExists)
					{
						IFile file = await folder.GetFileAsync(this.UploadStateFileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
						await file.DeleteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
					}
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// False for external uploads, plain or sync, and true for every other upload type.
		/// </summary>
		public bool CanDeleteLocalFile => this.TransferQueueItem.ItemType != TransferType.ExternalUpload && this.TransferQueueItem.ItemType != TransferType.ExternalUploadSync;

		internal override string GetLogId() => $"{this.Type} Id \"{this.Id}\"";
	}
}
