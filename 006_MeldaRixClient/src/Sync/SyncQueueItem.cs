/*
 * Base type for every entry in the sync transfer queue, holding the user, client, status, progress
 * and error state shared by downloads and uploads, while subclasses decide grouping, failure
 * counting and equality. Static factories build the concrete entries: downloads and temporary
 * downloads take their id from the remote file URL, while uploads first build a platform transfer
 * record with a fresh GUID id and then wrap it. The internal CreateUpload overload also accepts an
 * existing transfer record, and for background items it switches upload types to their sync
 * variants.
 */
using System;
using System.ComponentModel;
using System.IO;
using NullGuardEx;
using PCLStorage;
using MeldaRix.Api.Client.Models;
using File = MeldaRix.Api.Client.Models.File;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Api.Client.Extensions;

namespace MeldaRix.Client.Sync
{
	public abstract partial class SyncQueueItem : IEquatable<SyncQueueItem>
	{
		[NotNull]
		public string Id { get; }

		public DateTimeOffset DateTimeAdded { get; set; }
		public ILocalUser User { get; set; }
		/// <summary>
		/// Held weakly so the queue item does not keep the progress subscriber alive once nothing
		/// else references it.
		/// </summary>
		public System.WeakReference<EventHandler<TransferEventArgs>> ProgressHandler { get; set; }
		public TransferType Type { get; set; }
		public TransferStatus Status { get; set; }
		public IMeldaRixDataClient Client { get; set; }
		public DateTimeOffset LastTry { get; set; }
		public bool IsPaused { get; set; }
		public TransferProgress? LastProgress { get; set; }
		public string ErrorMessage { get; set; }
		public ExceptionReason? ODataExceptionReason { get; set; }

		public bool ShowInQueue { get; set; }

		public abstract int FailedAttempts { get; set; }
		public abstract Item GroupItem { get; set; }
		public abstract string GroupId { get; set; }
		public abstract bool Equals(SyncQueueItem other);
		internal virtual string GetLogId() => $"{Type} Id \"{Id}\"";

		protected SyncQueueItem(string id)
		{
			Id = id;
		}

		[NotNull]
		public static DownloadSyncQueueItem CreateDownload(
			LocalFile localFile,
			File remoteFile,
			ILocalUser user,
			Item groupItem = null,
			string groupId = null,
			TransferType queueType = TransferType.Download)
		{
			// The id is the remote URL text, and an explicit queueType replaces the Download type
			// set by the constructor; null grouping arguments leave the fallbacks to RemoteFile
			// and Id in effect.
			return new DownloadSyncQueueItem(remoteFile.url.ToString())
			{
				LocalFile = localFile,
				RemoteFile = remoteFile,
				DateTimeAdded = DateTime.Now,
				User = user,
				Type = queueType,
				GroupItem = groupItem,
				GroupId = groupId
			};
		}

		[NotNull]
		public static TempDownloadQueueItem CreateTempDownload(
			[CheckNull] LocalFile file,
			Item groupItem,
			string groupId,
			[CheckNull] ILocalUser user,
		    [CheckNull] string localPath)
		{
		    if (file == null)
		    {
                throw new ArgumentNullException(nameof(file), "[NullGuardEx] file is null.");
            }

            if (user == null)
            {
                throw new ArgumentNullException(nameof(user), "[NullGuardEx] user is null.");
            }

            if (localPath == null)
            {
                throw new ArgumentNullException(nameof(localPath), "[NullGuardEx] localPath is null.");
            }

            // The same file object serves as both local and remote file, and LocalPath holds the
            // target path that equality also compares.
            return new TempDownloadQueueItem(file.url.ToString())
			{
				LocalFile = file,
				RemoteFile = file,
				GroupItem = groupItem,
				GroupId = groupId,
				LocalPath = localPath,
				DateTimeAdded = DateTime.Now,
				User = user,
				Type = TransferType.TempDownload
			};
		}

		[NotNull]
		public static UploadSyncQueueItem CreateUpload(
			ILocalUser user,
			LocalFile localFile,
			Folder destinationFolder,
			bool forceOverwrite = false,
			bool forceUnique = false,
			bool isExternal = false)
		{
			var transferQueueItem = CreateTransferQueueItemForUpload(
				user,
				localFile,
				destinationFolder,
				forceOverwrite,
				forceUnique,
				isExternal);

			// Passes false for background, so the type stays Upload or ExternalUpload.
			return CreateUpload(user, transferQueueItem, false);
		}

		[NotNull]
		internal static UploadSyncQueueItem CreateUpload(ILocalUser user, ITransferQueueItem transferQueueItem, bool isBackground)
		{
			var itemType = transferQueueItem.ItemType;
			// Background uploads become UploadSync or ExternalUploadSync; any other type is kept,
			// for example a record already typed UploadSync stays UploadSync.
			if (isBackground)
			{
				switch (itemType)
				{
					case TransferType.Upload:
						{
							itemType = TransferType.UploadSync;
							break;
						}
					case TransferType.ExternalUpload:
						{
							itemType = TransferType.ExternalUploadSync;
							break;
						}
				}
			}

			Constraint.NotNull(() => transferQueueItem.Id);
			var item = new UploadSyncQueueItem(transferQueueItem.Id, transferQueueItem)
			{
				DateTimeAdded = transferQueueItem.Timestamp,
				User = user,
				Type = itemType,
			};

			// Builds a local file for grouping from the record's name and parent URI, marked
			// Ignored; ParentUri must be an absolute URI string or the Uri constructor throws.
			item.GroupItem = new LocalFile
			{
				FileName = transferQueueItem.FileName,
				Name = transferQueueItem.FileName,
				SyncState = SyncState.Ignored,
				Parent = new LocalFolder() { url = new Uri(transferQueueItem.ParentUri) }
			};

			// Each upload forms its own group, keyed by its id.
			item.GroupId = item.Id;

			return item;
		}

		static ITransferQueueItem CreateTransferQueueItemForUpload(
			ILocalUser user,
			LocalFile localFile,
			Folder destinationFolder,
			bool forceOverwrite = false,
			bool forceUnique = false,
			bool isExternal = false)
		{
			var id = Guid.NewGuid().ToString();

			var transferQueueItem = Factory.CreateTransferQueueItem();
			transferQueueItem.Id = id;
			transferQueueItem.DestinationUri = destinationFolder.GetEndpointUri().ToString();
			transferQueueItem.Details = localFile.Description;
			transferQueueItem.FileName = localFile.FileName;
			transferQueueItem.ItemType = isExternal ? TransferType.ExternalUpload : TransferType.Upload;
			transferQueueItem.Timestamp = DateTimeOffset.Now;
			transferQueueItem.LocalFilePath = localFile.LocalFilePath;
			// An unknown local size is recorded as zero bytes.
			transferQueueItem.FileSize = localFile.FileSizeBytes ?? 0;
			transferQueueItem.UserId = user.Id;
			// ParentUri is the destination folder's object URI, later read back to build the group
			// item's parent.
			transferQueueItem.ParentUri = destinationFolder.GetObjectUri(false).ToString();
			transferQueueItem.AnalyticsStorageZone = EventAction.ZoneToAnalyticsName(destinationFolder.Zone);
			transferQueueItem.ForceOverwrite = forceOverwrite;
			transferQueueItem.ForceUnique = forceUnique;
			return transferQueueItem;
		}
	}
}
