/*
 * Operation message for removing synced items: it holds a read-only copy of the items and always
 * reports the SyncRemove operation.
 */
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Api.Client.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MeldaRix.Client.Sync.Messages
{
    public class RemoveSyncedItemsMessage : IOperationMessage
    {
        public readonly ReadOnlyCollection<Item> Items;

        public RemoveSyncedItemsMessage(IEnumerable<Item> items)
        {
            // There is no null guard, so a null sequence fails inside ToList.
            this.Items = new ReadOnlyCollection<Item>(items.ToList());
        }

        public MeldaRixOperation Operation { get { return MeldaRixOperation.SyncRemove; } }
    }
}
