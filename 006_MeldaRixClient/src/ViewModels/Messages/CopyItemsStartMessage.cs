/*
 * Carries the items to copy and a parent folder view model; both can be set.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class CopyItemsStartMessage
	{
		public IList<Item> ItemsToCopy { get; set; }
		public FolderViewModel Parent { get; set; }
	}

}
