/*
 * Carries an item before and after renaming.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class RenameCompleteMessage
    {
        public RenameCompleteMessage(Item oldItem, Item newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public Item OldItem { get; }

        /// <summary>
        /// Returns OldItem, so readers of Item get the pre-rename item.
        /// </summary>
        public Item Item => OldItem;

        public Item NewItem { get; }
    }
}
