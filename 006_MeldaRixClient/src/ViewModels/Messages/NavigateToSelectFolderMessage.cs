/*
 * Carries the item for navigating to folder selection, exposed through a read-only property.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class NavigateToSelectFolderMessage
	{
		private readonly Item item;

		public NavigateToSelectFolderMessage(Item item)
		{
			this.item = item;
		}

		public Item Item
		{
			get { return this.item; }
		}
	}
}
