/*
 * Requests that items be sent. The items are passed to ItemsMessageBase, and a parent folder is
 * kept beside them, read-only after construction.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class SendItemsMessage : ItemsMessageBase
    {
        private readonly Folder parent;

        public SendItemsMessage(Folder parent, IEnumerable<Item> items) : base(items)
        {
            this.parent = parent;
        }

        public Folder Parent
        {
            get { return this.parent; }
        }
    }
}
