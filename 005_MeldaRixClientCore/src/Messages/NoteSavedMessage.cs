/*
 * Carries the item whose note was saved.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class NoteSavedMessage
    {
        public NoteSavedMessage(Item item)
        {
            Item = item;
        }

        public Item Item { get; }
    }
}
