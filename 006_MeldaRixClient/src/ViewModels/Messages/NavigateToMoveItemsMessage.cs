/*
 * Carries the item for navigating to the move-items view, read-only after construction.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class NavigateToMoveItemsMessage
	{
		private readonly Item item;

		public NavigateToMoveItemsMessage(Item item)
		{
			this.item = item;
		}

		public Item Item
		{
			get { return item; }
		}
	}
}
