/*
 * Requests a download of the items passed to ItemsMessageBase, with optional transfer metadata.
 * The progress handler and the source view model are held by weak references.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class DownloadItemsMessage : ItemsMessageBase
	{
		public WeakReference<EventHandler<TransferEventArgs>> DownloadProgressEventHandler;

		public DownloadItemsMessage(IEnumerable<Item> items) : base(items)
		{
		}

		public Dictionary<string, object> TransferMetadata { get; set; }
		public WeakReference<SFViewModelBase> Source { get; set; }
	}
}
