/*
 * Carries the item whose favorite state is to be toggled.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Messages
{
    public class ToggleFavoriteMessage
    {
        public ToggleFavoriteMessage(Item item)
        {
            Item = item;
        }

        public Item Item { get; }
    }
}
