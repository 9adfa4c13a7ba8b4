/*
 * Carries the items to move and a parent folder view model; both can be set.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class MoveItemsStartMessage
	{
		public IList<Item> ItemsToMove { get; set; }
		public FolderViewModel Parent { get; set; }
	}
}
