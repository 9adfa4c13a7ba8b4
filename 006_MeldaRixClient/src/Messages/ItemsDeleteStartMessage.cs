/*
 * Message holding the item view models a deletion is about to act on, stored as the given
 * reference.
 */
using System.Collections.Generic;

namespace MeldaRix.Client.Messages
{
    public class ItemsDeleteStartMessage
    {
        public IList<MeldaRix.Client.ViewModels.ItemViewModel> ItemsToBeDeleted { get; private set; }

        public ItemsDeleteStartMessage(IList<MeldaRix.Client.ViewModels.ItemViewModel> items)
        {
            this.ItemsToBeDeleted = items;
        }
    }
}
